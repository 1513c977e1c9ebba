public delegate void GameStateChangedHandler(GameState state);

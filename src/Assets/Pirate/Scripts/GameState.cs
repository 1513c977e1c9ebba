public enum GameState
{
	Starting,
	Racing,
	Running,
	Paused,
	Ending,
	Ended
}

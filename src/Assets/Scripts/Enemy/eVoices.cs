// The value (+0.5) is the "Voice" parameter of the event:/VoiceOver event.
public enum eVoices
{
	Three,
	Two,
	One,
	Go,
	Lap_Complete,
	Final_Lap,
	Wrong_Checkpoint,
	Gate_Won,
	Rival_Wins_The_Gate,
	Proceed_To_Another_Gate,
	Item_Found,
	Waoh,
	Awesome,
	Cool,
	Great,
	Game_Over,
	Congratulations,
	You_Win,
	Second,
	Third,
	Fourth,
	Fifth,
	Sixth
}

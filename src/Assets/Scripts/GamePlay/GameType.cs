public enum GameType
{
	Career,
	QUickRace
}

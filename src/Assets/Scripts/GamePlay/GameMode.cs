// The order is the one QuickRace cycles through and Career indexes its icons with.
public enum GameMode
{
	Freeride,
	Jam,
	Collector,
	Race,
	Knockout,
	ABRace
}

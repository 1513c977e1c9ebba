// Saved as an int and set from the options slider (1..4); the top one is the default.
public enum QualityGame
{
	QG_Low = 1,
	QG_Medium = 2,
	QG_High = 3,
	QG_Ultra = 4
}

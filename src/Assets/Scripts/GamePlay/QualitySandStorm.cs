public enum QualitySandStorm
{
	QSS_None,
	QSS_Full
}

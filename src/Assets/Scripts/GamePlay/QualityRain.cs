public enum QualityRain
{
	QR_None,
	QR_Simple,
	QR_NoRainInCar,
	QR_Full
}

public enum QualityShader
{
	QS_Simple,
	QS_RimsDisabled,
	QS_Full
}

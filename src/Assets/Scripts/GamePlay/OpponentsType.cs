public enum OpponentsType
{
	None,
	Same,
	Random
}

public enum DriverType
{
	Human,
	Computer
}

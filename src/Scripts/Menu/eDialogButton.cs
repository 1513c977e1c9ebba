public enum eDialogButton
{
	Ok,
	Cancel,
	Cancel_Ok
}

namespace aspNetEmailInternal
{
	/// <summary>
	/// Callback delegate that takes no arguments and returns no value.
	/// </summary>
	internal delegate void VoidCallback();
}

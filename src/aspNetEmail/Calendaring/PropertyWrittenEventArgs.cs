using System;

namespace aspNetEmail.Calendaring
{
	/// <summary>
	/// Declares no members beyond those of EventArgs.
	/// </summary>
	public class PropertyWrittenEventArgs : EventArgs
	{
	}
}

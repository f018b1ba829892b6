using System;

namespace aspNetEmail.Web.UI.WebControls
{
	/// <summary>
	/// Carries no data; handlers only learn that the event happened.
	/// </summary>
	public class BeforeProcessEventArgs : EventArgs
	{
	}
}

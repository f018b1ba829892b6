namespace aspNetEmail
{
	using System;

	using aspNetEmailInternal;

	public partial class EmailMessage
	{
		/// <summary>
		/// Sends the message over the SMTP connection.
		/// </summary>
		internal bool Send(bool connect, bool disconnect) { throw new NotImplementedException(); }
	}
}

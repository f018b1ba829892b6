using System;

namespace aspNetEmail
{
	/// <summary>
	/// The exception that is thrown if there is a problem connecting to the SMTP host.
	/// </summary>
	[Serializable]
	[System.CLSCompliant(true)]
	public class SMTPConnectionException : EmailException
	{
		/// <summary>
		/// Initialize a new instance of the SMTPConnectionException.
		/// </summary>
		public SMTPConnectionException()
		{
		
		}

		/// <summary>
		/// Initialize a new instance of the SMTPConnectionException with an error message.
		/// </summary>
		/// <param name="errorMessage">The error which describes this exception.</param>
		public SMTPConnectionException(string errorMessage) : base(errorMessage)
		{
		
		}
	}
}

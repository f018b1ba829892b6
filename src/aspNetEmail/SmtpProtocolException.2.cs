using System;

namespace aspNetEmail
{
	/// <summary>
	/// The exception that is thrown if there is a problem while communicating with 
	/// the SMTP host.
	/// </summary>
	[Serializable]
	[System.CLSCompliant(true)]
	public class SMTPProtocolException : EmailException
	{
		/// <summary>
		/// Initializes a new instance of the SMTPProtocolException.
		/// </summary>
		public SMTPProtocolException()
		{
		
		}

		/// <summary>
		/// Initializes a new instance of the SMTPProtocolException with an error message.
		/// </summary>
		/// <param name="errorMessage">The error message describing this exception.</param>
		public SMTPProtocolException(string errorMessage) : base(errorMessage)
		{
		
		}
	}
}

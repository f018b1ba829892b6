using System;

namespace aspNetEmail
{
	/// <summary>
	/// The exception that is thrown if the specified SMTP authentication type 
	/// is not recognized or understood by this library.
	/// </summary>
	[Serializable]
	[System.CLSCompliant(true)]
	public class SMTPAuthenticationNotSupported : EmailException
	{
		/// <summary>
		/// Initializes a new instance of SMTPAuthenticationNotSupported.
		/// </summary>
		public SMTPAuthenticationNotSupported()
		{
		
		}

		/// <summary>
		/// Initializes a new instance of SMTPAuthenticationNotSupported.
		/// </summary>
		/// <param name="errorMessage">The error message with test information.</param>
		public SMTPAuthenticationNotSupported(string errorMessage) : base(errorMessage)
		{
		
		}
	}
}

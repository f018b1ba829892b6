/*
 * Carries a reply read from the SMTP server to a handler, together with the socket, the session
 * state, expected and actual reply code strings and a Cancel flag. Every value has a public
 * setter, so a handler can alter any of them.
 */
#region Using namespaces

using System;
using System.Net.Sockets;

#endregion 

namespace aspNetEmail
{
	[CLSCompliant(true), Serializable()]
	public class SmtpServerResponseEventArgs : EventArgs
	{
		#region Public properties

		public bool Cancel
		{
			get
			{
				return cancel;
			}
			set
			{
				cancel = value;
			}
		}

		public string ActualReplyCode
		{
			get
			{
				return this.actualReplyCode;
			}
			set
			{
				this.actualReplyCode = value;
			}
		}

		public string ExpectedReplyCode
		{
			get
			{
				return this.expectedReplyCode;
			}
			set
			{
				this.expectedReplyCode = value;
			}
		}

		public string Response
		{
			get
			{
				return this.response;
			}
			set
			{
				this.response = value;
			}
		}

		public SmtpState SmtpState
		{
			get
			{
				return this.smtpState;
			}
			set
			{
				this.smtpState = value;
			}
		}

		public Socket Socket
		{
			get
			{
				return this.socket;
			}
			set
			{
				this.socket = value;
			}
		}

		#endregion

		#region Private variables

		private bool cancel = false;

		private string actualReplyCode;

		private string expectedReplyCode;

		private string response;

		/// <summary>
		/// Has no initializer, so the parameterless constructor leaves this at the enum's zero
		/// value.
		/// </summary>
		private SmtpState smtpState;

		private Socket socket;

		#endregion

		#region Constructors

		public SmtpServerResponseEventArgs()
		{
		}

		/// <summary>
		/// Takes only the socket, response and state; both reply codes stay null and Cancel stays
		/// false until set through their properties.
		/// </summary>
		public SmtpServerResponseEventArgs(
			Socket socket,
			string response,
			SmtpState smtpState)
		{
			this.socket = socket;

			this.response = response;

			this.smtpState = smtpState;
		}
		#endregion
	}
}

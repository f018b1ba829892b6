/*
 * Bundles the text about to go out on an SMTP socket with the socket and the session state. A
 * handler can rewrite the text, replace the socket or set Cancel before the text is sent.
 */
#region Using namespaces

using System;
using System.Net.Sockets;

#endregion

namespace aspNetEmail
{
	[CLSCompliant(true), Serializable()]
	public class BeforeSmtpSendEventArgs : EventArgs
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
				this.cancel = value;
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

		/// <summary>
		/// Read-only: the state can be set only through the constructor, unlike the other three
		/// values.
		/// </summary>
		public SmtpState SmtpState
		{
			get
			{
				return this.smtpState;
			}
		}

		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
			}
		}

		#endregion

		#region Private variables

		private bool cancel = false;

		private Socket socket;

		/// <summary>
		/// Unknown is only a field default; the sole constructor always overwrites it.
		/// </summary>
		private SmtpState smtpState = SmtpState.Unknown;

		private string text;

		#endregion

		#region Constructors

		public BeforeSmtpSendEventArgs(
			bool cancel, 
			Socket socket, 
			string text, 
			SmtpState smtpState)
		{
			this.cancel = cancel;

			this.socket = socket;

			this.smtpState = smtpState;

			this.text = text;
		}

		#endregion
	}
}

/*
 * Carries the assembled email contents to a handler before sending. The handler can read or
 * replace the text, and it can stop the send through a flag that starts out true.
 */
#region Using namespaces

using System;

#endregion

namespace aspNetEmail
{
	[CLSCompliant(true), Serializable()]
	public class BeforeEmailSendEventArgs : EventArgs
	{
		#region Public properties

		public string EmailContents
		{
			get
			{
				return this.emailContents;
			}
			set
			{
				this.emailContents = value;
			}
		}

		public bool Send
		{
			get
			{
				return this.send;
			}
			set
			{
				this.send = value;
			}
		}

		#endregion

		#region Private variables

		private string emailContents;

		/// <summary>
		/// Defaults to true, so a handler that leaves this untouched lets the send go ahead.
		/// </summary>
		private bool send = true;

		#endregion

		#region Constructors

		public BeforeEmailSendEventArgs()
		{
		}

		/// <summary>
		/// Internal, so only library code can prefill the contents; Send keeps its default of true.
		/// </summary>
		internal BeforeEmailSendEventArgs(string emailContents)
		{
			this.emailContents = emailContents;
		}

		#endregion
	}
}

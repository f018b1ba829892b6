/*
 * Hands a WebRequest to a handler, which can change its settings or substitute another WebRequest
 * through the setter.
 */
#region Using namespaces

using System;
using System.Net;

#endregion

namespace aspNetEmail
{
	[CLSCompliant(true), Serializable()]
	public class BeforeWebRequestEventArgs : EventArgs
	{
		#region Public properties

		public WebRequest WebRequest
		{
			get
			{
				return this.webRequest;
			}
			set
			{
				this.webRequest = value;
			}
		}

		#endregion

		#region Private variables

		private WebRequest webRequest;

		#endregion

		#region Constructors

		public BeforeWebRequestEventArgs()
		{
		}

		/// <summary>
		/// Keeps the reference, so property changes a handler makes act on the same object the
		/// caller holds.
		/// </summary>
		public BeforeWebRequestEventArgs(WebRequest request)
		{
			this.webRequest = request;
		}

		#endregion
	}
}

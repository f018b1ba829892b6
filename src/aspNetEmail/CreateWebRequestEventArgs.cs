/*
 * Gathers the settings a web request is built from: URL, method, timeout, referrer, user agent,
 * redirect handling, cookies, credentials and proxy, plus a Cancel flag. A handler can read and
 * change any of them. The internal constructor fills six of them from the caller. Cookies,
 * credentials and proxy start null and are left for a handler to provide.
 */
#region Using namespaces

using System;
using System.Net;

#endregion

namespace aspNetEmail
{
	[CLSCompliant(true), Serializable()]
	public class CreateWebRequestEventArgs : EventArgs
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

		public CookieContainer Cookies
		{
			get
			{
				return this.cookies;
			}
			set
			{
				this.cookies = value;
			}
		}

		public ICredentials Credentials
		{
			get
			{
				return this.credentials;
			}
			set
			{
				this.credentials = value;
			}
		}

		public bool FollowHttpRedirects
		{
			get
			{
				return this.followHttpRedirects;
			}
			set
			{
				this.followHttpRedirects = value;
			}
		}

		public string Method
		{
			get
			{
				return this.method;
			}
			set
			{
				this.method = value;
			}
		}

		public IWebProxy Proxy
		{
			get
			{
				return this.proxy;
			}
			set
			{
				this.proxy = value;
			}
		}

		public string Referrer
		{
			get
			{
				return this.referrer;
			}
			set
			{
				this.referrer = value;
			}
		}

		public int TimeOut
		{
			get
			{
				return timeOut;
			}
			set
			{
				this.timeOut = value;
			}
		}

		public string Url
		{
			get
			{
				return this.url;
			}
			set
			{
				this.url = value;
			}
		}

		public string UserAgent
		{
			get
			{
				return this.userAgent;
			}
			set
			{
				this.userAgent = value;
			}
		}

		#endregion

		#region Private variables

		private bool cancel = false;

		/// <summary>
		/// -1 is kept only when the parameterless constructor is used; the internal constructor
		/// overwrites it with the value passed.
		/// </summary>
		private int timeOut = -1;

		private CookieContainer cookies;

		private ICredentials credentials;

		/// <summary>
		/// False unless set, so a default-constructed instance does not ask for redirects to be
		/// followed.
		/// </summary>
		private bool followHttpRedirects;

		private string method;

		private IWebProxy proxy;

		private string referrer;

		private string url;

		private string userAgent;

		#endregion

		#region Constructors

		public CreateWebRequestEventArgs()
		{
		}

		/// <summary>
		/// Assigns through the property setters rather than the fields; those setters only store
		/// the value, so the result is the same. Cancel stays false and the three reference
		/// settings stay null.
		/// </summary>
		internal CreateWebRequestEventArgs(
			int timeOut,
			string method,
			string referrer,
			string url,
			string userAgent,
			bool followHttpRedirects)
		{
			this.TimeOut = timeOut;

			this.Method = method;

			this.Referrer = referrer;

			this.Url = url;

			this.UserAgent = userAgent;

			this.FollowHttpRedirects = followHttpRedirects;
		}

		#endregion
	}
}

using System;
using System.Net;
using System.Text.RegularExpressions;

namespace aspNetEmail
{
    /// <summary>Provides support for connecting to an SMTP server using a proxy server.</summary>
	[Serializable]
	[CLSCompliant(true)]
	public class SmtpProxy
	{
		/// <summary>
		/// Changed to UsernamePassword whenever Username or Password is assigned a non-null value.
		/// </summary>
		private SmtpProxyAuthentication _Authentication = SmtpProxyAuthentication.None;
		/// <summary>
		/// Set only through Enabled or indirectly by assigning Type; nothing here ties it to Server
		/// being set.
		/// </summary>
		private bool _Enabled = false;
		private string _Password = String.Empty;
		/// <summary>
		/// 1080 is the customary SOCKS port; ToEndPoint rejects values below 1.
		/// </summary>
		private int _Port = 1080;
		private string _Server = null;
		private SmtpProxyType _Type = SmtpProxyType.None;
		private string _Username = String.Empty;
		private bool _UseRemoteDns = false;
		
		
        /// <summary>Initializes a new instance of the SmtpProxy class.</summary>
		public SmtpProxy()
		{
		}

		/// <summary>Initializes a new instance of the SmtpProxy class.</summary>
		/// <param name="server">IP address or host name of the proxy server.</param>
		public SmtpProxy(string server)
		{
			_Server = server;
		}

		/// <summary>Initializes a new instance of the SmtpProxy class.</summary>
		/// <param name="server">IP address or host name of the proxy server.</param>
		/// <param name="port">Port number of the proxy server.</param>
		public SmtpProxy(string server, int port)
		{
			_Server = server;
			_Port = port;
		}


		/// <summary>Method of authentication to the proxy server</summary>
		public SmtpProxyAuthentication Authentication
		{
			set { _Authentication = value; }
			get { return _Authentication; }
		}

		
		/// <summary>
		/// Get or sets whether or not to use a proxy server. Setting the 
		/// <code>proxy.Type</code> will automatically set this to true.</summary>
		public bool Enabled
		{
			set { _Enabled = value; }
			get { return _Enabled; }
		}

		
		/// <summary>Password to use to connect to proxy server.</summary>
		public string Password
		{
			// A non-null value switches Authentication to UsernamePassword. Null stores an empty
			// string and leaves Authentication as it was.
			set
			{
				// If not null, set authentication to password. Otherwise, leave authentication alone.
				if (value != null) _Authentication = SmtpProxyAuthentication.UsernamePassword;

				if (value != null) _Password = value;
				else _Password = String.Empty;
			}
			// The setter never stores null, so this check only matters for a field changed by
			// other means.
			get
			{
				if (_Password != null) return _Password; else return String.Empty;
			}
		}

		
		/// <summary>The port the proxy server is running on.</summary>
		public int Port
		{
			set { _Port = value; }
			get { return _Port; }
		}
		
		
		/// <summary>Host name or IP address of the proxy server</summary>
		public string Server
		{
			set { _Server = value; }
			get { return _Server; }
		}

		
		/// <summary>Type of SOCKS proxy.</summary>
		public SmtpProxyType Type
		{
			// Assigning None turns Enabled off and any other type turns it on, so set Enabled
			// after Type to override it.
			set
			{
				_Type = value;

                // Set the enabled property on if the user has set the type.
                _Enabled = (_Type != SmtpProxyType.None) ? true : false;
			}
			get { return _Type; }
		}

		
		/// <summary>Get the username for the proxy server</summary>
		public string Username
		{
			// Same rule as Password: a non-null value forces UsernamePassword authentication, and
			// null becomes an empty string.
			set
			{
				// If not null, set authentication to password. Otherwise, leave authentication alone.
				if (value != null) _Authentication = SmtpProxyAuthentication.UsernamePassword;

				if (value != null) _Username = value;
				else _Username = String.Empty;
			}
			get
			{
				if (_Username != null) return _Username; else return String.Empty;
			}
		}


		/// <summary>Resolve host names using the proxy server.</summary>
		public bool UseRemoteDns
		{
			set { _UseRemoteDns = value; }
			get { return _UseRemoteDns; }
		}


		/// <summary>Retrieves an IP address from a server name or IP address.</summary>
		/// <returns>IP address of the server or host</returns>
		private IPAddress ProxyIPAddress(string nameOrAddress)
		{
			// Stays null only if the resolve branch neither assigns nor throws; both failure paths
			// throw instead.
			IPAddress ip = null;

			// Literal addresses are parsed directly so no DNS lookup is made for them.
			if (IsValidIP(nameOrAddress))
			{
				/* Input is an IP address. Convert it. */
				ip = IPAddress.Parse(nameOrAddress);
			}
			else
			{
				/* Input is not an IP Address. Try to resulve it as a host name. */
				try
				{
				    // Only the first resolved address is used; any lookup failure, including an
				    // empty list, is rethrown as SmtpConnectionException with the original
				    // exception text.
				    ip = Dns.Resolve(nameOrAddress).AddressList[0];
				}
				catch(Exception e)
				{
					string error = aspNetEmailInternal.StringDecoder.Decode("ᒼᓎᓛᓟᓎᓛᒉᓄ") + nameOrAddress + aspNetEmailInternal.StringDecoder.Decode("ᓆᒉᓏᓊᓒᓕᓎᓍᒉᒭᒷᒼᒉᓛᓎᓜᓘᓕᓞᓝᓒᓘᓗᒗᑶᑳ");
					throw new SmtpConnectionException(error + aspNetEmailInternal.StringDecoder.Decode("ᓄᒉ") + e.ToString() + aspNetEmailInternal.StringDecoder.Decode("ᒉᓆ"));
				}
			}

			return ip;
		}


		/// <summary>Verifies that a string contains a valid IPv4 address.</summary>
		/// <param name="ipAddress">String to verify.</param>
		/// <returns>True is string is a valid IP address. False otherwise.</returns>
		private bool IsValidIP(string ipAddress)
		{
		    // Throws ArgumentNullException on a null input; ToEndPoint checks for null and empty
		    // before reaching here.
		    return Regex.IsMatch(ipAddress, aspNetEmailInternal.StringDecoder.Decode("ᓇᒑᒛᒞᓄᒙᒖᒞᓆᓥᒛᓄᒙᒖᒝᓆᓄᒙᒖᒢᓆᓥᓄᒙᒖᒚᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒛᓦᓥᓄᒚᒖᒢᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒚᓦᓥᓄᒚᒖᒢᓆᒒᓅᒗᒑᒛᒞᓄᒙᒖᒞᓆᓥᒛᓄᒙᒖᒝᓆᓄᒙᒖᒢᓆᓥᓄᒙᒖᒚᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒛᓦᓥᓄᒚᒖᒢᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒚᓦᓥᓄᒚᒖᒢᓆᓥᒙᒒᓅᒗᒑᒛᒞᓄᒙᒖᒞᓆᓥᒛᓄᒙᒖᒝᓆᓄᒙᒖᒢᓆᓥᓄᒙᒖᒚᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒛᓦᓥᓄᒚᒖᒢᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒚᓦᓥᓄᒚᒖᒢᓆᓥᒙᒒᓅᒗᒑᒛᒞᓄᒙᒖᒞᓆᓥᒛᓄᒙᒖᒝᓆᓄᒙᒖᒢᓆᓥᓄᒙᒖᒚᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒛᓦᓥᓄᒚᒖᒢᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒚᓦᓥᓄᒙᒖᒢᓆᒒᒍ"));
		}


		/// <summary>Represents an SMTP proxy as a System.Net.IPEndPoint iinstance.</summary>
		/// <returns>System.Net.IPEndPoint instance that represents the proxy object.</returns>
		private IPEndPoint ToEndPoint()
		{
			/* No proxy server. */
			if (Type == SmtpProxyType.None) return null;

			/* Make sure the Server name has been set. */
			if (_Server == null || _Server.Length == 0)
				throw new ArgumentNullException(aspNetEmailInternal.StringDecoder.Decode("ᒼᓎᓛᓟᓎᓛ"), aspNetEmailInternal.StringDecoder.Decode("ᒽᓑᓎᒉᓙᓛᓘᓡᓢᒉᒐᒼᓎᓛᓟᓎᓛᒐᒉᓙᓛᓘᓙᓎᓛᓝᓢᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));

			/* Make sure the port number has been set. */
			if (_Port < 1) throw new ArgumentOutOfRangeException(aspNetEmailInternal.StringDecoder.Decode("ᒹᓘᓛᓝ"), aspNetEmailInternal.StringDecoder.Decode("ᒽᓑᓎᒉᓙᓛᓘᓡᓢᒉᒐᒹᓘᓛᓝᒐᒉᓙᓛᓘᓙᓎᓛᓝᓢᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓣᓎᓛᓘᒉᓘᓛᒉᓕᓎᓜᓜᒗ"));

			/* Resolve host name or IP address. */
			IPAddress ip = ProxyIPAddress(_Server);

			/* Combine IPAddress and port number to get new endpoint. */
			return new IPEndPoint(ip, _Port);
		}


		/// <summary>Internal method. Creates an internal proxy socket configured from this proxy object.</summary>
		/// <returns>An internal SMTP proxy socket.</returns>
		internal aspNetEmailInternal.ProxySocket CreateSocket(EmailMessage e)
		{
			// Always IPv4 TCP, matching IsValidIP, which recognises only IPv4 literals.
			aspNetEmailInternal.ProxySocket proxy = new aspNetEmailInternal.ProxySocket(
				System.Net.Sockets.AddressFamily.InterNetwork,		/* AddressFamily.			*/
				System.Net.Sockets.SocketType.Stream,				/* Socket type.				*/
				System.Net.Sockets.ProtocolType.Tcp);				/* Protocol type.			*/
			proxy.ProxyAuthentication = Authentication;
			proxy.UseProxy = Enabled;
			proxy.ProxyUserName = Password;
			// ToEndPoint returns null when Type is None, and throws for a missing server or a port
			// below 1.
			proxy.ProxyEndPoint = ToEndPoint();
			proxy.ProxyType = Type;
			proxy.SendHostNameToProxy = UseRemoteDns;
			proxy.ProxyUserId = Username;

			/* Add the email message object. */
			proxy.LogMessage = e;

			return proxy;
		}
	}
}

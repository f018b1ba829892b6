using System.Net;
using System.Net.Sockets;

namespace aspNetEmailInternal
{
	/// <summary>Provides support for handling Transmission Control Protocol (TCP) network services.</summary>
	internal interface ISocketTransport
	{
		/// <summary>Represents a network socket.</summary>
		Socket Socket
		{
			// The underlying socket, exposed for callers that need it directly.
			get;
		}
		
		/// <summary>Associates a Socket with a local endpoint.</summary>
		void Bind(IPEndPoint localEP);
		
		/// <summary>Closes the Socket connection and releases all associated resources.</summary>
		void Close();
		
		/// <summary>Establishes a connection to an SMTP server over a TCP port.</summary>
		void Connect(string server, int port);

		/// <summary>Establishes a connection to a remote host.</summary>
		void Connect(IPEndPoint remoteEP);

		/// <summary>Host name of the proxy to connect to. Set to null if you are not using a proxy server.</summary>
		string ProxyRemoteHost
		{
			// Null means no proxy.
			set;
			get;
		}
		
		/// <summary>Port of the proxy to connect to. Set to 0 if you are not using a proxy server.</summary>
		int ProxyRemotePort
		{
			// Zero means no proxy.
			set;
			get;
		}
		
		/// <summary>Determines whether the specified Socket is running in secure mode (regardless of authentication)</summary>
		bool IsSecure();
		
		/// <summary>Initialize the socket for data communications.</summary>
		void InitSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, string serverName);

		/// <summary>Starts Transport Layer Security.</summary>
		void StartTLS();
		
		/// <summary>Sends data to a connected Socket.</summary>
		int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags);

		/// <summary>Receives data from a connected Socket.</summary>
		int Receive(byte[] buffer, int size, SocketFlags socketFlags);
		
		/// <summary>Sets the specified Socket option to the specified value.</summary>
		void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionValue);

		/// <summary>Wrapper to fire OnBeforeSocketSend event from NetSock.</summary>
		void FireBeforeSocketSend(byte[] data, int offset, int size);
	}
}

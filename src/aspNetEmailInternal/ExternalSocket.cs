using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;

using aspNetEmail;

namespace aspNetEmailInternal
{
	/// <summary>
	/// The TLS transport behind LoadSslSocket: a TCP socket whose stream StartTLS wraps in an
	/// SslStream. A handle that is a RemoteCertificateValidationCallback judges the server's
	/// certificate; with any other handle the system's rules apply.
	/// </summary>
	internal class ExternalSocket : ISocketTransport
	{
		private object handle;
		private EmailMessage owner;
		/// <summary>
		/// The socket is null until InitSocket runs, so Bind, Connect and Close must come after it.
		/// </summary>
		private Socket socket;
		/// <summary>
		/// The stream is null until Connect runs. After StartTLS it is the SslStream, so Send and
		/// Receive go through TLS.
		/// </summary>
		private Stream stream;
		private string serverName;
		private string proxyRemoteHost;
		private int proxyRemotePort;

		internal ExternalSocket(object handle, EmailMessage owner)
		{
			this.handle = handle;
			this.owner = owner;
		}

		public Socket Socket { get { return socket; } }
		public string ProxyRemoteHost { get { return proxyRemoteHost; } set { proxyRemoteHost = value; } }
		public int ProxyRemotePort { get { return proxyRemotePort; } set { proxyRemotePort = value; } }

		public void Bind(IPEndPoint localEP)
		{
			socket.Bind(localEP);
		}

		public void Close()
		{
			// The stream is null when no connection was made; the socket is closed in either case.
			if (stream != null)
				stream.Close();
			socket.Close();
		}

		public void Connect(string server, int port)
		{
			Connect(new IPEndPoint(DnsResolver.Resolve(server, owner), port));
		}

		public void Connect(IPEndPoint remoteEP)
		{
			socket.Connect(remoteEP);
			stream = new NetworkStream(socket);
		}

		public bool IsSecure()
		{
			return stream is SslStream;
		}

		public void InitSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, string serverName)
		{
			socket = new Socket(addressFamily, socketType, protocolType);
			this.serverName = serverName;
		}

		public void StartTLS()
		{
			// With false, closing the SslStream also closes the NetworkStream under it. A handle
			// of any other type gives null here, which leaves validation to the system.
			SslStream ssl = new SslStream(stream, false, handle as RemoteCertificateValidationCallback);
			// serverName from InitSocket is the name the certificate is checked against; a failed
			// handshake throws and leaves the stream unchanged.
			ssl.AuthenticateAsClient(serverName);
			stream = ssl;
		}

		public int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
		{
			// The owner sees the plain bytes before they are written, even when TLS is active.
			FireBeforeSocketSend(buffer, offset, size);
			stream.Write(buffer, offset, size);
			// Write either sends every byte or throws, so the full size is reported.
			return size;
		}

		public int Receive(byte[] buffer, int size, SocketFlags socketFlags)
		{
			// socketFlags is ignored. A read may return fewer bytes than size, and 0 at the end of
			// the stream.
			return stream.Read(buffer, 0, size);
		}

		public void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionValue)
		{
			socket.SetSocketOption(optionLevel, optionName, optionValue);
		}

		public void FireBeforeSocketSend(byte[] data, int offset, int size)
		{
			owner.RaiseBeforeSocketSend(data, offset, size);
		}
	}
}

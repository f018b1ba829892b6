using System;
using System.Net;
using System.Net.Sockets;

using aspNetEmail;

namespace aspNetEmailInternal
{
	internal class ExternalSocket : ISocketTransport
	{
		internal ExternalSocket(object handle, EmailMessage owner) { throw new NotImplementedException(); }
		public Socket Socket { get { throw new NotImplementedException(); } }
		public void Bind(IPEndPoint localEP) { throw new NotImplementedException(); }
		public void Close() { throw new NotImplementedException(); }
		public void Connect(string server, int port) { throw new NotImplementedException(); }
		public void Connect(IPEndPoint remoteEP) { throw new NotImplementedException(); }
		public string ProxyRemoteHost { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public int ProxyRemotePort { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public bool IsSecure() { throw new NotImplementedException(); }
		public void InitSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, string serverName) { throw new NotImplementedException(); }
		public void StartTLS() { throw new NotImplementedException(); }
		public int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags) { throw new NotImplementedException(); }
		public int Receive(byte[] buffer, int size, SocketFlags socketFlags) { throw new NotImplementedException(); }
		public void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionValue) { throw new NotImplementedException(); }
		public void FireBeforeSocketSend(byte[] data, int offset, int size) { throw new NotImplementedException(); }
	}
}

/*
 * Wraps one System.Net socket so SMTP traffic can either connect straight to a server or tunnel
 * through a SOCKS4/4a or SOCKS5 proxy, and passes send, receive and option calls through to that
 * socket. Callers set the proxy properties first, then connect either synchronously through
 * ConnectThroughProxy or asynchronously through BeginConnect and EndConnect. Both paths share the
 * socksStep counter. The Build methods produce the next handshake message and the expected reply
 * length, and the Check methods validate each reply; for SOCKS5 login a Check method can move the
 * step back. The asynchronous path chains OnProxyConnected, OnProxySent and OnProxyReceived,
 * stores any failure for EndConnect to rethrow, and hands the caller an AsyncConnectResult to wait
 * on.
 */
namespace aspNetEmailInternal
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Net;
    using System.Net.Sockets;

    using aspNetEmail;

    /// <summary>
    /// Handshake progress lives in instance fields rather than per call, so one instance runs at
    /// most one connect or handshake at a time.
    /// </summary>
    internal class ProxySocket : ISocketTransport
    {
        /// <summary>
        /// Handshake position: 0 before any request. BuildSocks5Request raises it to 1 for the
        /// method greeting and to 2 for the login or CONNECT request, and any higher value ends the
        /// exchange.
        /// </summary>
        private int socksStep = 0;
        private System.AsyncCallback connectCallback;
        private object connectState;
        /// <summary>
        /// Number of reply bytes the asynchronous path must read next, taken from the Build
        /// methods' return value.
        /// </summary>
        private int responseLength;
        private byte[] responseBuffer;
        /// <summary>
        /// pendingOperation records which socket call pendingResult came from (0 connect, 1 send, 2
        /// receive), so EndConnect can call the matching End method.
        /// </summary>
        private System.IAsyncResult pendingResult;
        private int pendingOperation;
        private bool useProxy = false;
        private string proxyUserName = string.Empty;
        /// <summary>
        /// Handle given to asynchronous callers when a proxy is used; it is completed when the
        /// handshake finishes or fails.
        /// </summary>
        private AsyncConnectResult asyncResult;
        private Socket socket;
        private EndPoint proxyEndPoint;
        private EmailMessage logMessage;
        private SmtpProxyType proxyType = SmtpProxyType.None;
        private SmtpProxyAuthentication proxyAuthentication = SmtpProxyAuthentication.None;
        private int proxyRemotePort;
        private string proxyRemoteHost = string.Empty;
        private EndPoint remoteEndPoint;
        private string proxyUserId = string.Empty;
        private bool sendHostNameToProxy = false;
        /// <summary>
        /// Failure caught inside an asynchronous callback, held here until EndConnect rethrows it.
        /// </summary>
        private Exception connectError;

        public bool UseProxy
        {
            get { return useProxy; }
            set { useProxy = value; }
        }
        public string ProxyUserName
        {
            // A null value reads back as empty, so the encoding and length arithmetic in the
            // SOCKS5 login need no null checks.
            get { return proxyUserName == null ? string.Empty : proxyUserName; }
            set { proxyUserName = value; }
        }
        public EndPoint ProxyEndPoint
        {
            get { return proxyEndPoint; }
            set { proxyEndPoint = value; }
        }
        public EmailMessage LogMessage
        {
            get { return logMessage; }
            set { logMessage = value; }
        }
        public SmtpProxyType ProxyType
        {
            get { return proxyType; }
            set { proxyType = value; }
        }
        public SmtpProxyAuthentication ProxyAuthentication
        {
            get { return proxyAuthentication; }
            set { proxyAuthentication = value; }
        }
        public string ProxyRemoteHost
        {
            get { return proxyRemoteHost; }
            set { proxyRemoteHost = value; }
        }
        public int ProxyRemotePort
        {
            get { return proxyRemotePort; }
            set { proxyRemotePort = value; }
        }
        public EndPoint RemoteEndPoint
        {
            get { return remoteEndPoint; }
        }
        public string ProxyUserId
        {
            // Same null-to-empty rule; BuildSocks4Request sizes its buffer from this Length, so a
            // null here would otherwise throw.
            get { return proxyUserId == null ? string.Empty : proxyUserId; }
            set { proxyUserId = value; }
        }
        public bool SendHostNameToProxy
        {
            get { return sendHostNameToProxy; }
            set { sendHostNameToProxy = value; }
        }
        public Socket Socket
        {
            get { return socket; }
        }

        /// <summary>
        /// Creates the underlying socket at once, so Bind, SetSocketOption and the connect calls
        /// can follow without further setup.
        /// </summary>
        public ProxySocket(System.Net.Sockets.AddressFamily addressFamily, System.Net.Sockets.SocketType socketType, System.Net.Sockets.ProtocolType protocolType)
        {
            this.InitSocket(addressFamily, socketType, protocolType, String.Empty);
        }

        public void Bind(System.Net.IPEndPoint localEP)
        {
            socket.Bind(localEP);
        }

        /// <summary>
        /// Shuts down and releases the socket only while it is connected; afterwards socket is
        /// null, so Send and Receive return -1.
        /// </summary>
        public void Close()
        {
            if(socket != null)
            {
                if(socket.Connected)
                {
                    socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                    socket.Close();
                    socket = null;
                }
            }
        }

        /// <summary>
        /// Host-name form: the name and port become the proxy target, and ConnectThroughProxy
        /// receives no endpoint.
        /// </summary>
        public void Connect(string remoteServer, int remotePort)
        {
            this.ProxyRemoteHost = remoteServer;
            this.ProxyRemotePort = remotePort;
            this.ConnectThroughProxy(null, remoteServer, remotePort);
        }

        /// <summary>
        /// Endpoint form: the host is null and the port is -1, so any SOCKS request takes its
        /// address and port from RemoteEndPoint.
        /// </summary>
        public void ConnectToEndPoint(System.Net.EndPoint endPoint)
        {
            this.ConnectThroughProxy(endPoint, null, -1);
        }

        /// <summary>
        /// Connects either through the configured proxy, running the whole handshake synchronously,
        /// or straight to the target. It throws SmtpProxyException when the proxy cannot be reached
        /// or it rejects the request.
        /// </summary>
        public void ConnectThroughProxy(System.Net.EndPoint endPoint, string remoteServer, int remotePort)
        {
            this.ProxyRemoteHost = remoteServer;
            this.ProxyRemotePort = remotePort;

            // Restarting at step 0 makes the Build methods begin with their first message even if
            // this instance connected before.
            this.socksStep = 0;

            this.remoteEndPoint = endPoint;

            // The proxy path needs all three conditions: proxying switched on, a proxy type chosen
            // and a TCP socket. Otherwise the socket connects directly.
            if(this.UseProxy == true && this.ProxyType != SmtpProxyType.None && this.socket.ProtocolType == ProtocolType.Tcp)
            {
                this.WriteLog(StringDecoder.Decode("ᒬᓘᓗᓗᓎᓌᓝᓒᓗᓐᒉᓝᓘᒉᓙᓛᓘᓡᓢᒉᓎᓗᓍᓙᓘᓒᓗᓝᒉ") + this.ProxyEndPoint.ToString());

                try
                {
                    this.socket.Connect(this.ProxyEndPoint);
                }catch(Exception ex)
                {
                    // Wraps the socket failure and includes the proxy endpoint text, so the error
                    // shows which proxy setting was used.
                    throw new SmtpProxyException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓌᓘᓗᓝᓊᓌᓝᒉᓙᓛᓘᓡᓢᒉᓜᓎᓛᓟᓎᓛᒗᒉᒹᓕᓎᓊᓜᓎᒉᓌᓑᓎᓌᓔᒉᓝᓑᓎᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒗᒹᓛᓘᓡᓢᒉᒼᓎᓛᓟᓎᓛᒉᓊᓗᓍᒉᒹᓘᓛᓝᒉᓙᓛᓘᓙᓎᓛᓝᓒᓎᓜᒉᓄ") + this.ProxyEndPoint.ToString() + StringDecoder.Decode("ᓆᒗ"), ex);
                }

                int proxyIterations;
                byte[] proxyMessage = null;

                if(this.ProxyType == SmtpProxyType.Socks4)
                {
                    this.WriteLog(StringDecoder.Decode("ᒬᓘᓗᓗᓎᓌᓝᓎᓍᒉᓝᓘᒉᒼᓘᓌᓔᓜᒝᒉᓙᓛᓘᓡᓢ"));

                    // SOCKS4 takes a single round trip: one request and an 8-byte reply.
                    proxyIterations = this.BuildSocks4Request(ref proxyMessage);
                    this.CheckSocks4Response(this.SendAndReceive(proxyMessage, proxyIterations));
                }
                else if(this.ProxyType == SmtpProxyType.Socks5)
                {
                    this.WriteLog(StringDecoder.Decode("ᒬᓘᓗᓗᓎᓌᓝᓎᓍᒉᓝᓘᒉᒼᓘᓌᓔᓜᒞᒉᓙᓛᓘᓡᓢ"));

                    // Each Build call returns the expected reply length, and 0 ends the loop.
                    // Without login the lengths run 2, 10, 0. With login they run 2, 2, 10, 0,
                    // because the login check resets the step so the CONNECT request is built
                    // next.
                    proxyIterations = this.BuildSocks5Request(ref proxyMessage);
                    while(proxyIterations > 0)
                    {
                        this.CheckSocks5Response(this.SendAndReceive(proxyMessage, proxyIterations));
                        proxyIterations = this.BuildSocks5Request(ref proxyMessage);
                    }
                }
            }
            else
            {
                this.WriteLog(StringDecoder.Decode("ᒷᓘᒉᓙᓛᓘᓡᓢᒉᓞᓜᓎᓍᒗ"));

                // With no endpoint supplied, the host name is resolved here, and the port passed
                // in is paired with the address.
                if(endPoint == null)
                {
                    IPAddress remoteAddress = DnsResolver.Resolve(remoteServer.Trim(), this.LogMessage);
                    endPoint = new IPEndPoint(remoteAddress, remotePort);
                }
                this.socket.Connect(endPoint);
            }
        }

        public void Connect(System.Net.IPEndPoint remoteEP)
        {
            this.ConnectToEndPoint(remoteEP);
        }

        /// <summary>
        /// Starts an asynchronous connect. With a proxy, the returned handle completes only after
        /// the whole SOCKS handshake; without one, it is the socket's own result.
        /// </summary>
        public System.IAsyncResult BeginConnect(System.Net.EndPoint remoteEP, System.AsyncCallback callback, object state)
        {
            this.socksStep = 0;

            this.remoteEndPoint = remoteEP;

            // Clears the leftover operation marker and error so EndConnect reflects only this
            // attempt.
            this.pendingOperation = 0;
            this.connectError = null;

            if(this.UseProxy == true && this.ProxyType != SmtpProxyType.None && this.socket.ProtocolType == ProtocolType.Tcp)
            {
                this.asyncResult = new AsyncConnectResult();
                this.asyncResult.Begin(state);

                this.connectCallback = callback;
                this.connectState = state;

                // The caller's callback is held back; OnProxyConnected starts the handshake, and
                // the callback fires only once the handshake ends.
                this.pendingResult = this.socket.BeginConnect(this.ProxyEndPoint, new System.AsyncCallback(this.OnProxyConnected), null);
                return this.asyncResult;
            }
            else
            {
                this.pendingResult = this.socket.BeginConnect(remoteEP, callback, state);
                return this.pendingResult;
            }
        }

        public void EndConnect(System.IAsyncResult result)
        {
            // The direct case simply ends the socket's own connect with the result the caller got
            // from BeginConnect.
            if(this.UseProxy == false || this.ProxyType == SmtpProxyType.None)
            {
                this.socket.EndConnect(result);
                return;
            }
            else
            {
                // The error is cleared before it is thrown, so it is raised only once.
                if(this.connectError != null)
                {
                    Exception error = this.connectError;
                    this.connectError = null;
                    this.pendingOperation = 0;
                    throw error;
                }
                if(this.pendingOperation == 0)
                {
                    // Otherwise the recorded socket operation is ended using the stored result,
                    // not the AsyncConnectResult the caller passes in.
                    this.socket.EndConnect(this.pendingResult);
                }
                else if(this.pendingOperation == 1)
                {
                    this.socket.EndSend(this.pendingResult);
                }
                else if(this.pendingOperation == 2)
                {
                    this.socket.EndReceive(this.pendingResult);
                }
                this.pendingOperation = 0;
            }
        }

        /// <summary>
        /// Replaces any existing socket with a new one; serverName is not used here.
        /// </summary>
        public void InitSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, string serverName)
        {
            this.socket = new Socket(addressFamily, socketType, protocolType);
        }

        /// <summary>
        /// Reports false; this transport adds no encryption layer of its own.
        /// </summary>
        public bool IsSecure()
        {
            return false;
        }

        /// <summary>
        /// Returns -1 when no socket exists, for example after Close; otherwise it returns the
        /// socket's byte count.
        /// </summary>
        public int Receive(byte[] buffer, int size, SocketFlags socketFlags)
        {
            int bytesReturned = -1;
            if(this.socket != null)
            {
                bytesReturned = this.socket.Receive(buffer, size, socketFlags);
            }
            return bytesReturned;
        }

        public int Send(byte[] buffer)
        {
            // A null buffer is sent as size 0 instead of throwing on Length.
            return this.Send(buffer, 0,(buffer == null? 0 : buffer.Length),  SocketFlags.None);
        }

        public int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            int bytesReturned = -1;
            if(this.socket != null)
            {
                // Gives the log message a chance to observe outgoing bytes. The SOCKS handshake
                // calls the socket directly and does not raise this event.
                this.FireBeforeSocketSend(buffer, offset, size);
                bytesReturned = this.socket.Send(buffer, offset, size, socketFlags);
            }
            return bytesReturned;
        }

        public void FireBeforeSocketSend(byte[] data, int offset, int size)
        {
            if(this.LogMessage != null)
            {
                this.LogMessage.RaiseBeforeSocketSend(data, offset, size);
            }
        }

        public void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionValue)
        {
            if(this.socket != null)
            {
                this.socket.SetSocketOption(optionLevel, optionName, optionValue);
            }
        }

        /// <summary>
        /// Any exception from Shutdown is swallowed, so callers can shut down an already broken
        /// connection without handling errors.
        /// </summary>
        public void Shutdown(SocketShutdown how)
        {
            try
            {
                if(this.socket != null)
                {
                    this.socket.Shutdown(how);
                }
            }catch{
            }
        }

        public void StartTLS()
        { }

        /// <summary>
        /// Builds the single SOCKS4 CONNECT request and returns the 8-byte reply length. It builds
        /// only at step 0 and returns 0 for any other step.
        /// </summary>
        private int BuildSocks4Request(ref byte[] message)
        {
            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();

            if(this.socksStep == 0)
            {
                // 8 header bytes plus the user id and its terminating zero. With host names sent,
                // the host and its own zero are added: a 4-character id and 16-character host give
                // 9 + 4 + 1 + 16 = 30 bytes.
                int proxyMessageLength = this.ProxyUserId.Length + 9;
                if(this.SendHostNameToProxy == true)
                {
                    proxyMessageLength += 1;
                    if(this.ProxyRemoteHost != null)
                    {
                        proxyMessageLength += this.ProxyRemoteHost.Length;
                    }
                }

                byte[] proxyMessage = new byte[proxyMessageLength];

                //VN
                proxyMessage[0] = 4;

                //OP
                proxyMessage[1] = 1;

                // SOCKS4a form: the proxy resolves the host name itself, so no local DNS lookup
                // takes place.
                if(this.SendHostNameToProxy == true)
                {
                    // Port
                    if(this.RemoteEndPoint != null)
                    {
                        // Port in network order: 1080 becomes 1080 / 256 = 4 and 1080 % 256 = 56.
                        proxyMessage[2] = (byte)((((IPEndPoint)this.RemoteEndPoint).Port / 256) & 0xFF);
                        proxyMessage[3] = (byte)((((IPEndPoint)this.RemoteEndPoint).Port % 256) & 0xFF);
                    }
                    else
                    {
                        proxyMessage[2] = (byte)((this.ProxyRemotePort / 256) & 0xFF);
                        proxyMessage[3] = (byte)((this.ProxyRemotePort % 256) & 0xFF);
                    }

                    //IP
                    proxyMessage[4] = 0;
                    proxyMessage[5] = 0;
                    proxyMessage[6] = 0;
                    proxyMessage[7] = 1;
                }
                else
                {
                    // Plain SOCKS4 needs a numeric address, so the host is turned into
                    // RemoteEndPoint first.
                    this.ResolveRemoteEndPoint();

                    // Port
                    proxyMessage[2] = (byte)((((IPEndPoint)this.RemoteEndPoint).Port / 256) & 0xFF);
                    proxyMessage[3] = (byte)((((IPEndPoint)this.RemoteEndPoint).Port % 256) & 0xFF);

                    //IP
                    proxyMessage[4] = (byte)((((IPEndPoint)this.RemoteEndPoint).Address.Address / 1) % 256);
                    // Bytes 4 to 7 take successive low-order bytes of IPAddress.Address, starting
                    // with the lowest at byte 4.
                    proxyMessage[5] = (byte)((((IPEndPoint)this.RemoteEndPoint).Address.Address / 256) % 256);
                    proxyMessage[6] = (byte)((((IPEndPoint)this.RemoteEndPoint).Address.Address / 65536) % 256);
                    proxyMessage[7] = (byte)((((IPEndPoint)this.RemoteEndPoint).Address.Address / 16777216) % 256);
                }

                //UserName
                byte[] userNameBytes = enc.GetBytes(this.ProxyUserId);
                userNameBytes.CopyTo(proxyMessage, 8);

                // Zero terminator after the user id; with an empty id it falls at byte 8.
                proxyMessage[this.ProxyUserId.Length + 8] = 0;

                //HostName
                if(this.SendHostNameToProxy == true && this.ProxyRemoteHost != null && this.ProxyRemoteHost.Length > 0)
                {
                    // Host bytes start just after the user id's terminator and get their own zero
                    // at the end.
                    Array.Copy(enc.GetBytes(this.ProxyRemoteHost), 0, proxyMessage, this.ProxyUserId.Length + 9, this.ProxyRemoteHost.Length);
                    proxyMessage[this.ProxyUserId.Length + 9 + this.ProxyRemoteHost.Length] = 0;
                }

                message = proxyMessage;

                this.LogBytes(proxyMessage, StringDecoder.Decode("ᒭᓊᓝᓊᒉᓌᓘᓗᓗᓎᓌᓝᓒᓗᓐᒉᓝᓘᒉᓙᓛᓘᓡᓢᒉᓜᓎᓛᓟᓎᓛᒉ"));

                return 8;
            }
            return 0;
        }

        /// <summary>
        /// Reply byte 0 must be 0, and byte 1 must be 90, the SOCKS4 code for a granted request.
        /// Any other value throws SmtpProxyException.
        /// </summary>
        private void CheckSocks4Response(byte[] response)
        {
            if(response[0] != 0)
            {
                throw new SmtpProxyException(StringDecoder.Decode("ᒾᓗᓔᓗᓘᓠᓗᒉᒹᓛᓘᓡᓢᒉᒮᓛᓛᓘᓛ"));
            }

            if(response[1] != 90)
            {
                throw new SmtpProxyException(StringDecoder.Decode("ᒽᓑᓎᒉᒹᓛᓘᓡᓢᒉᓛᓎᓚᓞᓎᓜᓝᒉᓠᓊᓜᒉᓛᓎᓓᓎᓌᓝᓎᓍᒉᓘᓛᒉᓏᓊᓒᓕᓎᓍ"));
            }
        }

        /// <summary>
        /// Advances socksStep and returns the next SOCKS5 message and its reply length: greeting at
        /// step 1, login or CONNECT at step 2, and null with 0 after that.
        /// </summary>
        private int BuildSocks5Request(ref byte[] message)
        {
            ASCIIEncoding enc = new ASCIIEncoding();
            this.socksStep = this.socksStep + 1;

            byte[] proxyMessage;
            if(this.socksStep == 1)
            {
                if(this.ProxyAuthentication == SmtpProxyAuthentication.UsernamePassword)
                {
                    proxyMessage = new byte[4];
                }
                else
                {
                    proxyMessage = new byte[3];
                }

                // VER
                proxyMessage[0] = 5;

                // NMETHODS
                proxyMessage[1] = (byte)(proxyMessage.Length - 2);

                // METHODS
                proxyMessage[2] = 0;
                // NMETHODS above equals length minus 2, so it offers 1 method (0, none) or 2 when
                // method 2, username/password, is added.
                if(this.ProxyAuthentication == SmtpProxyAuthentication.UsernamePassword)
                {
                    proxyMessage[3] = 2;
                }

                this.LogBytes(proxyMessage, StringDecoder.Decode("ᒭᓊᓝᓊᒉᓌᓘᓗᓗᓎᓌᓝᓒᓗᓐᒉᓝᓘᒉᓙᓛᓘᓡᓢᒉᓜᓎᓛᓟᓎᓛᒉ"));

                message = proxyMessage;
                // The method-selection reply is 2 bytes: version and chosen method.
                return 2;
            }
            else if(this.socksStep == 2)
            {
                if(this.ProxyAuthentication == SmtpProxyAuthentication.None)
                {
                    if(this.SendHostNameToProxy == true)
                    {
                        // Domain form: VER, CMD, RSV, ATYP, length byte, host, 2 port bytes; a
                        // 16-character host gives 23 bytes.
                        proxyMessage = new byte[7 + this.ProxyRemoteHost.Length];
                    }
                    else
                    {
                        proxyMessage = new byte[10];
                    }

                    //VER
                    proxyMessage[0] = 5;

                    //CMD
                    proxyMessage[1] = 1;

                    //RSV
                    proxyMessage[2] = 0;

                    //ATYPE
                    if(this.SendHostNameToProxy == true)
                    {
                        proxyMessage[3] = 3;
                        // The host length must fit in one byte, because the cast keeps only its
                        // low 8 bits.
                        proxyMessage[4] = (byte)this.ProxyRemoteHost.Length;
                        Array.Copy(enc.GetBytes(this.ProxyRemoteHost), 0, proxyMessage, 5, this.ProxyRemoteHost.Length);

                        // The port comes from RemoteEndPoint when one was given, else from
                        // ProxyRemotePort.
                        int remotePort = this.RemoteEndPoint != null ? ((IPEndPoint)this.RemoteEndPoint).Port : this.ProxyRemotePort;
                        proxyMessage[proxyMessage.Length - 2] = (byte)((remotePort / 256) & 0xFF);
                        proxyMessage[proxyMessage.Length - 1] = (byte)((remotePort % 256) & 0xFF);
                    }
                    else
                    {
                        // IPv4 form needs a resolved address: 4 header bytes, 4 address bytes and
                        // 2 port bytes make 10.
                        this.ResolveRemoteEndPoint();
                        proxyMessage[3] = 1;
                        proxyMessage[4] = (byte)((((IPEndPoint)this.RemoteEndPoint).Address.Address / 1) % 256);
                        proxyMessage[5] = (byte)((((IPEndPoint)this.RemoteEndPoint).Address.Address / 256) % 256);
                        proxyMessage[6] = (byte)((((IPEndPoint)this.RemoteEndPoint).Address.Address / 65536) % 256);
                        proxyMessage[7] = (byte)((((IPEndPoint)this.RemoteEndPoint).Address.Address / 16777216) % 256);

                        proxyMessage[proxyMessage.Length - 2] = (byte)((((IPEndPoint)this.RemoteEndPoint).Port / 256) & 0xFF);
                        proxyMessage[proxyMessage.Length - 1] = (byte)((((IPEndPoint)this.RemoteEndPoint).Port % 256) & 0xFF);
                    }

                    message = proxyMessage;
                    this.LogBytes(proxyMessage, StringDecoder.Decode("ᒭᓊᓝᓊᒉᓌᓘᓗᓗᓎᓌᓝᓒᓗᓐᒉᓝᓘᒉᓙᓛᓘᓡᓢᒉᓜᓎᓛᓟᓎᓛᒉ"));
                    // The CONNECT reply is read as 10 bytes, the size of a reply carrying an IPv4
                    // bound address.
                    return 10;
                }
                else
                {
                    // RFC 1929 login: version 1, then the user name and the password, each after
                    // its length byte. SmtpProxy hands the password over as ProxyUserName.
                    byte[] user = enc.GetBytes(this.ProxyUserId);
                    byte[] password = enc.GetBytes(this.ProxyUserName);
                    proxyMessage = new byte[3 + user.Length + password.Length];
                    proxyMessage[0] = 1;
                    proxyMessage[1] = (byte)user.Length;
                    user.CopyTo(proxyMessage, 2);
                    proxyMessage[2 + user.Length] = (byte)password.Length;
                    password.CopyTo(proxyMessage, 3 + user.Length);
                    message = proxyMessage;
                    // The login reply is 2 bytes: the version and the status.
                    return 2;
                }
            }
            else
            {
                // Steps past 2 end the handshake; callers stop when they see 0.
                message = null;
                return 0;
            }
        }

        /// <summary>
        /// Checks the reply to the message built at the current socksStep and throws
        /// SmtpProxyException on rejection.
        /// </summary>
        private void CheckSocks5Response(byte[] response)
        {
            if(this.socksStep == 1)
            {
                // 0xFF means the proxy accepted none of the offered methods.
                if(response[1] == 0xFF)
                {
                    //server doesn't support authentication
                    throw new SmtpProxyException(StringDecoder.Decode("ᒽᓑᓎᒉᓜᓎᓕᓎᓌᓝᓎᓍᒉᓊᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒉᓖᓎᓝᓑᓘᓍᒉᓠᓊᓜᒉᓗᓘᓝᒉᓊᓌᓌᓎᓙᓝᓎᓍ"));
                }
                else if(response[1] != 0 && response[1] != 2)
                {
                    //unsupported auth
                    throw new SmtpProxyException(StringDecoder.Decode("ᒾᓗᓔᓗᓘᓠᓗᒉᒹᓛᓘᓡᓢᒉᒮᓛᓛᓘᓛ"));
                }

                // The method byte, already limited to 0 or 2, becomes the mode that step 2
                // branches on.
                this.ProxyAuthentication = (SmtpProxyAuthentication)response[1];
            }
            else if(this.socksStep == 2)
            {
                if(this.ProxyAuthentication == SmtpProxyAuthentication.None)
                {
                    // Byte 0 must be SOCKS version 5, and byte 1 must be 0 (success).
                    if(response[0] != 5)
                    {
                        throw new SmtpProxyException(StringDecoder.Decode("ᒾᓗᓔᓗᓘᓠᓗᒉᒹᓛᓘᓡᓢᒉᒮᓛᓛᓘᓛ"));
                    }

                    if(response[1] != 0)
                    {
                        throw new SmtpProxyException(StringDecoder.Decode("ᒽᓑᓎᒉᒹᓛᓘᓡᓢᒉᓛᓎᓚᓞᓎᓜᓝᒉᓠᓊᓜᒉᓛᓎᓓᓎᓌᓝᓎᓍᒉᓘᓛᒉᓏᓊᓒᓕᓎᓍ"));
                    }
                }
                else
                {
                    // Status 0 accepts the login; step 2 then runs again as the CONNECT request.
                    if(response[1] != 0)
                    {
                        throw new SmtpProxyException(StringDecoder.Decode("ᒽᓑᓎᒉᒹᓛᓘᓡᓢᒉᓛᓎᓚᓞᓎᓜᓝᒉᓠᓊᓜᒉᓛᓎᓓᓎᓌᓝᓎᓍᒉᓘᓛᒉᓏᓊᓒᓕᓎᓍ"));
                    }
                    this.ProxyAuthentication = SmtpProxyAuthentication.None;
                    // Clearing the mode and stepping back to 1 makes the next Build call run step
                    // 2 again as the CONNECT request instead of another login.
                    this.socksStep = 1;
                }
            }
        }

        /// <summary>
        /// Sends the request, then reads until expectedLength bytes have arrived or the socket
        /// returns 0. If the connection closes early, the remaining bytes stay zero, which the
        /// Check methods then see as reply bytes.
        /// </summary>
        private byte[] SendAndReceive(byte[] request, int expectedLength)
        {
            byte[] tempData = new byte[expectedLength];
            int totalSent = 0;
            int sent;

            byte[] buff = new byte[expectedLength];
            // Calls the socket directly, so handshake bytes do not go through
            // FireBeforeSocketSend.
            this.socket.Send(request);

            while(totalSent < expectedLength)
            {
                sent = this.socket.Receive(tempData);

                if(sent > 0)
                {
                    Array.Copy(tempData, 0, buff, totalSent, sent);
                    totalSent += sent;
                }
                else
                {
                    break;
                }
            }

            return buff;
        }

        /// <summary>
        /// Fills RemoteEndPoint only when it is unset: an IP literal is parsed without DNS, and a
        /// name is resolved only when host names are not sent to the proxy.
        /// </summary>
        private void ResolveRemoteEndPoint()
        {
            if(this.RemoteEndPoint == null)
            {
                if(DnsResolver.IsIPAddress(this.ProxyRemoteHost))
                {
                    IPAddress ip = IPAddress.Parse(this.ProxyRemoteHost);
                    this.remoteEndPoint = new IPEndPoint(ip, this.ProxyRemotePort);
                    return;
                }
                else if(this.SendHostNameToProxy == false)
                {
                    try
                    {
                        IPAddress ip = DnsResolver.Resolve(this.ProxyRemoteHost, this.LogMessage);
                        this.remoteEndPoint = new IPEndPoint(ip, this.ProxyRemotePort);
                    }catch(Exception exc)
                    {
                        // DNS failure is wrapped so callers see a proxy error and keep the
                        // original as the inner exception.
                        throw new SmtpProxyException(
                            String.Format(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓛᓎᓜᓘᓟᓎᒉᓝᓑᓎᒉᓛᓎᓖᓘᓝᓎᒉᓑᓘᓜᓝᒉᓊᓝᒉᓤᒙᓦᒗᒉᒽᓛᓢᒉᓜᓎᓝᓝᓒᓗᓐᒉᒹᓛᓘᓡᓢᒗᒾᓜᓎᒻᓎᓖᓘᓝᓎᒭᓗᓜᒉᒦᒉᓝᓛᓞᓎᒗ"), this.ProxyRemoteHost
                            ),exc
                            );
                    }
                }
            }
        }

        /// <summary>
        /// First asynchronous step: once the proxy connection completes, it builds the first
        /// request and starts sending it.
        /// </summary>
        private void OnProxyConnected(System.IAsyncResult result)
        {
            if(result.IsCompleted)
            {
                // Marks a send as the pending operation before BeginSend, so EndConnect knows
                // which End call matches.
                this.pendingOperation = 1;
                byte[] proxyMessage = null;

                if(this.ProxyType == SmtpProxyType.Socks4)
                {
                    this.responseLength = this.BuildSocks4Request(ref proxyMessage);
                }
                else
                {
                    this.responseLength = this.BuildSocks5Request(ref proxyMessage);
                }

                try
                {
                    this.pendingResult = this.socket.BeginSend(proxyMessage, 0, proxyMessage.Length, System.Net.Sockets.SocketFlags.None, new System.AsyncCallback(this.OnProxySent), null);
                }catch(Exception ex){
                    // On failure the error is stored, the socket closed and the caller's callback
                    // run, so EndConnect rethrows the error.
                    this.connectError = ex;
                    this.socket.Close();
                    this.asyncResult.Complete();
                    this.connectCallback(this.asyncResult);
                }
            }
        }

        /// <summary>
        /// After a send, it reads exactly the reply length the Build method returned.
        /// </summary>
        private void OnProxySent(System.IAsyncResult result)
        {
            if(result.IsCompleted)
            {
                this.pendingOperation = 2;
                try
                {
                    // A fresh buffer for each reply, so bytes from an earlier reply cannot be
                    // mistaken for this one.
                    this.responseBuffer = new byte[this.responseLength];
                    this.pendingResult = this.socket.BeginReceive(this.responseBuffer, 0, this.responseLength, System.Net.Sockets.SocketFlags.None, new System.AsyncCallback(this.OnProxyReceived), null);
                }catch(Exception ex){
                    this.connectError = ex;
                    this.socket.Close();
                    this.asyncResult.Complete();
                    this.connectCallback(this.asyncResult);
                }
            }
        }

        /// <summary>
        /// Validates the reply. SOCKS4 finishes at once; SOCKS5 either sends its next message or
        /// finishes when the Build method returns 0.
        /// </summary>
        private void OnProxyReceived(System.IAsyncResult result)
        {
            if(result.IsCompleted)
            {
                this.pendingOperation = 1;

                try
                {
                    if(this.ProxyType == SmtpProxyType.Socks4)
                    {
                        this.CheckSocks4Response(this.responseBuffer);
                        this.asyncResult.Complete();
                        this.connectCallback(this.asyncResult);
                    }
                    else
                    {
                        byte[] proxyMessage = null;
                        this.CheckSocks5Response(this.responseBuffer);
                        // The same step sequence as the synchronous loop, with each round trip
                        // driven by callbacks.
                        this.responseLength = this.BuildSocks5Request(ref proxyMessage);
                        if(this.responseLength > 0)
                        {
                            this.pendingResult = this.socket.BeginSend(proxyMessage, 0, proxyMessage.Length, System.Net.Sockets.SocketFlags.None, new System.AsyncCallback(this.OnProxySent), null);
                        }
                        else
                        {
                            this.asyncResult.Complete();
                            this.connectCallback(this.asyncResult);
                        }
                    }
                }catch(Exception ex){
                    this.connectError = ex;
                    this.socket.Close();
                    this.asyncResult.Complete();
                    this.connectCallback(this.asyncResult);
                }
            }
        }

        /// <summary>
        /// Writes nothing when the line is null or no log message is set.
        /// </summary>
        private void WriteLog(string line)
        {
            if(line==null)
                return;
            
            if(this.logMessage != null)
            {
                this.logMessage.WriteLineToLog(line);
            }
        }

        /// <summary>
        /// Logs a header followed by each byte in decimal, each followed by a decoded separator. It
        /// does nothing unless a log message exists and logs to a path or to memory.
        /// </summary>
        private void LogBytes(byte[] data, string header)
        {
            if(this.logMessage == null)
                return;

            if(this.logMessage.LogPath == null&&!this.logMessage.LogInMemory)
			    return;
                
            if(data == null)
                return;

            if(data.Length == 0)
                return;

            StringBuilder strBuilder = new StringBuilder();

            if(header != null)
            {
                strBuilder.Append(header);
            }

            foreach(byte aByte in data)
            {
                strBuilder.Append(aByte);
                strBuilder.Append(StringDecoder.Decode("ᒉ"));
            }

            this.WriteLog(strBuilder.ToString());
        }
    }

    internal class AsyncConnectResult : IAsyncResult
    {
        /// <summary>
        /// Starts as completed, so a handle never passed to Begin reports done, and its wait handle
        /// starts signalled.
        /// </summary>
        internal bool isCompleted = true;
        private object asyncState;
        private System.Threading.ManualResetEvent waitHandle;

        public bool IsCompleted { get { return isCompleted; } }
        public bool CompletedSynchronously { get { return false; } }
        public object AsyncState { get { return asyncState; } }
        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get
            {
                // Created lazily and started in the current completion state, so a caller that
                // asks after Complete does not block.
                if(this.waitHandle == null)
                {
                    this.waitHandle = new System.Threading.ManualResetEvent(this.isCompleted);
                }
                return this.waitHandle;
            }
        }

        /// <summary>
        /// Marks the operation as running and resets an existing wait handle, so waiters block
        /// until Complete.
        /// </summary>
        internal void Begin(object state)
        {
            this.asyncState = state;
            this.isCompleted = false;

            if(this.waitHandle != null)
            {
                this.waitHandle.Reset();
            }
        }

        /// <summary>
        /// Marks the operation as done and signals any wait handle already created.
        /// </summary>
        internal void Complete()
        {
            this.isCompleted = true;

            if(this.waitHandle != null)
            {
                this.waitHandle.Set();
            }
        }
    }
}

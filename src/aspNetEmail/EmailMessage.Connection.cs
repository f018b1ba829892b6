/*
 * Opens the SMTP session for an EmailMessage. ConnectToServer closes any old connection and may
 * run POP-before-SMTP. It then splits the recipients field into a list of hosts and tries each in
 * turn through TryConnectHost. TryConnectHost opens the socket with OpenSocket, picks the active
 * encoding and reads the greeting. It then either says HELO, or runs EHLO, STARTTLS and
 * authentication, where SendEhlo hands the reply to ParseEhloResponse. These methods share the
 * connection, connected, lastResponse and disposed2 fields. SendQuit ends the session, and
 * CreateQueueFileBase builds a unique name from a GUID or from baseEfnValue.
 */
#region Using Directives

using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Schema;
using System.Xml.Serialization;

using aspNetEmailInternal;

#endregion Using

namespace aspNetEmail
{
	#region EmailMessage class

	public partial class EmailMessage : IDisposable
	{
		#region Send  method

		/// <summary>
		/// Connects to the first reachable mail server in the list of servers. When POP-before-SMTP
		/// is set to execute automatically, it is run before the connection is attempted.
		/// </summary>
		/// <exception cref="SmtpConnectionException">No mail server could be connected to.</exception>
		private void ConnectToServer()
		{
			WriteLog(StringDecoder.Decode("ᒸᓙᓎᓗᓒᓗᓐᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᒉᓌᓘᓗᓗᓎᓌᓝᓒᓘᓗᒗᑶᑳ"));
			try
			{
				// Any connection left from an earlier send is closed first. A failure here is only
				// logged, so a broken old connection does not stop a new one from being made.
				CloseConnection();
			}
			catch (System.Exception ex)
			{
				WriteLog(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓌᓕᓘᓜᓒᓗᓐᒉᓊᓗᓢᒉᓙᓛᓎᓟᓒᓘᓞᓜᓕᓢᒉᓘᓙᓎᓗᓎᓍᒉᓌᓘᓗᓗᓎᓌᓝᓒᓘᓗᓜᓄ") + ex.Message + StringDecoder.Decode("ᓆᑶᑳ"));
			}
			WriteLog(StringDecoder.Decode("ᒬᓑᓎᓌᓔᓒᓗᓐᒉᓏᓘᓛᒉᒹᓘᓙᒫᓎᓏᓘᓛᓎᒼᓖᓝᓙᒗᑶᑳ"));
			// POP-before-SMTP runs only when an object is set and AutoExecute is true. The object
			// is given this message before Execute, and the SMTP attempt waits until Execute
			// returns.
			if (popBeforeSmtp != null)
			{
				if (popBeforeSmtp.AutoExecute)
				{
					popBeforeSmtp.EmailMessage = this;
					WriteLog(StringDecoder.Decode("ᒹᓘᓙᒫᓎᓏᓘᓛᓎᒼᓖᓝᓙᒉᓘᓋᓓᓎᓌᓝᒉᓏᓘᓞᓗᓍᒗᒉᒪᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᒹᒸᒹᒜᒉᓎᓡᓎᓌᓞᓝᓒᓘᓗᒗᒗᑶᑳ"));
					popBeforeSmtp.Execute();
				}
				else
				{
					WriteLog(StringDecoder.Decode("ᒹᓘᓙᒫᓎᓏᓘᓛᓎᒼᓖᓝᓙᒗᒪᓞᓝᓘᒮᓡᓎᓌᓞᓝᓎᒉᓒᓜᒉᓏᓊᓕᓜᓎᒗᒉᒷᓘᒉᓌᓘᓗᓗᓎᓌᓝᓒᓘᓗᒉᓝᓘᒉᓝᓑᓎᒉᒹᒸᒹᒜᒉᓜᓎᓛᓟᓎᓛᒉᓠᓊᓜᒉᓊᓝᓝᓎᓖᓙᓝᓎᓍᒗ"));
				}
			}
			// connectedToServer becomes true only when a host returns true. errors gathers the
			// ToString text of each general failure so it can go into the final exception message.
			var connectedToServer = false;
			var errors = string.Empty;
			if (recipients != null && recipients.Length > 0)
			{
				// Here recipients holds the server list. After the replacement it is split on ';',
				// so "a; b" gives "a" and " b". Each entry is trimmed only when passed to
				// TryConnectHost, so the log line shows it untrimmed.
				recipients = recipients.Replace(StringDecoder.Decode("ᒕ"), StringDecoder.Decode("ᒤ"));
				var servers = recipients.Split(new char[] { ';' });
				int count = servers.Length;
				for (int i = 0; i < count; i++)
				{
					WriteLog(StringDecoder.Decode("ᒪᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᓌᓘᓗᓗᓎᓌᓝᓒᓘᓗᒉᓝᓘᒉ") + servers[i] + StringDecoder.Decode("ᒗᑶᑳ"));
					try
					{
						// A false return means the handshake was cancelled, so the loop tries the
						// next host. An SmtpProtocolException goes to HandleError, and if that
						// returns, the loop also moves on.
						if (TryConnectHost(servers[i].Trim()))
						{
							connectedToServer = true;
							break;
						}
						else
						{
							continue;
						}
					}
					catch (SmtpProtocolException ex)
					{
						HandleError(string.Empty, ex);
					}
					catch (System.Exception ex)
					{
						errors += ex.ToString();
						continue;
					}
				}
			}
			else
			{
				// An empty or null list leaves the flag false, so the exception below is thrown
				// with the message for a missing server.
				connectedToServer = false;
			}
			if (!connectedToServer)
			{
				string message = StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓌᓘᓗᓗᓎᓌᓝᒉᓝᓘᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᒑᓜᒒᒗᒉᒹᓕᓎᓊᓜᓎᒉᓜᓙᓎᓌᓒᓏᓢᒉᓊᒉᓟᓊᓕᓒᓍᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᒕᒉᓜᓎᓛᓟᓎᓛᒉᓙᓛᓘᓙᓎᓛᓝᓒᓎᓜᒕᒉᓘᓛᒉᓌᓑᓎᓌᓔᒉᓢᓘᓞᓛᒉᓗᓎᓝᓠᓘᓛᓔᒉᓌᓘᓗᓗᓎᓌᓝᓒᓘᓗᒗᒉ");
				// A blank server list replaces the general message. Otherwise any gathered
				// exception text is added to it.
				if (recipients == null || recipients.Trim().Length == 0)
				{
					message = StringDecoder.Decode("ᒪᒉᒼᒶᒽᒹᒉᓜᓎᓛᓟᓎᓛᒉᓠᓊᓜᒉᓗᓘᓝᒉᓜᓙᓎᓌᓒᓏᓒᓎᓍᒗ");
				}
				else if (errors != null && errors.Length > 0)
				{
					message = message + StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓠᓊᓜᒉᓊᓕᓜᓘᒉᓛᓎᓌᓘᓛᓍᓎᓍᒣᒉ") + errors;
				}
				throw new SmtpConnectionException(message);
			}
			// connected is set here only after some host succeeded.
			connected = true;
		}

		/// <summary>
		/// Connect to the remote SMTP host using the specified port.
		/// </summary>
		private void OpenSocket(string pRemoteHost)
		{
			// An external socket handle is used only together with RequiresAuthentication. In
			// every other case the proxy makes the socket and is told the target host and Port.
			// The SmtpProxy is created once and kept in proxyValue for later calls.
			if (RequiresAuthentication && externalSocketHandle != null)
			{
				connection = new ExternalSocket(externalSocketHandle, this);
			}
			else
			{
				if (proxyValue == null)
				{
					proxyValue = new SmtpProxy();
				}
				connection = proxyValue.CreateSocket(this);
				connection.ProxyRemoteHost = pRemoteHost;
				connection.ProxyRemotePort = Port;
			}

			// The socket is an IPv4 TCP stream. timeOutSeconds is applied as both the receive and
			// the send timeout before any connect.
			connection.InitSocket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp, pRemoteHost);
			connection.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveTimeout, timeOutSeconds);
			connection.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.SendTimeout, timeOutSeconds);
			// Binding to localEndPoint has to happen before Connect, so outgoing traffic leaves
			// from that local address.
			if (localEndPoint != null)
			{
				WriteLog(StringDecoder.Decode("ᒾᓜᓒᓗᓐᒉᒵᓘᓌᓊᓕᒮᓗᓍᒹᓘᓒᓗᓝᒉ") + localEndPoint.ToString() + StringDecoder.Decode("ᑶᑳ"));
				connection.Bind(localEndPoint);
			}
			connection.Connect(pRemoteHost, portNumber);
		}

		/// <summary>
		/// Returns true only when the socket opened, the greeting was accepted and the handshake
		/// finished without a cancel. A cancel returns false so that ConnectToServer moves on to the next
		/// server. Connect failures are rethrown with the host and port in the message.
		/// </summary>
		private bool TryConnectHost(string pRemoteHost)
		{
			try
			{
				// The host is stored before anything else, so additionalHeaders2 holds the last
				// host tried even when the attempt fails.
				additionalHeaders2 = pRemoteHost;
				try
				{
					WriteLog(StringDecoder.Decode("ᒬᓘᓗᓗᓎᓌᓝᓒᓗᓐᒉᓝᓘᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᒉᓄ") + pRemoteHost + StringDecoder.Decode("ᓆᒉᒗᑶᑳ"));
					OpenSocket(pRemoteHost);
					WriteLog(StringDecoder.Decode("ᒬᓘᓗᓗᓎᓌᓝᓎᓍᒉᓝᓘᒉ") + pRemoteHost + StringDecoder.Decode("ᒉᓠᓒᓝᓑᒉᓊᒉᓝᓒᓖᓎᓘᓞᓝᒉᓘᓏᒉ") + timeOutSeconds.ToString() + StringDecoder.Decode("ᓖᓜᒗᑶᑳ"));
					WriteLog(StringDecoder.Decode("ᒻᓎᓖᓘᓝᓎᒉᓙᓘᓛᓝᒣᒉ") + Port.ToString() + StringDecoder.Decode("ᑶᑳ"));
				}
				catch (System.Exception ex)
				{
					// A socket failure clears connected and is rethrown with the host and
					// portNumber. The original exception is kept as the inner exception.
					WriteLog(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓌᓘᓗᓗᓎᓌᓝᒉᓝᓘᒉ") + pRemoteHost + StringDecoder.Decode("ᒕᒉᓘᓛᒉᓌᓘᓗᓗᓎᓌᓝᓒᓘᓗᒉᓛᓎᓏᓞᓜᓎᓍᒗᑶᑳ"));
					connected = false;

					throw new System.Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓝᓘᒉᓌᓘᓗᓗᓎᓌᓝᒉᓝᓘᒉ") + pRemoteHost + StringDecoder.Decode("ᒉᓊᓝᒉᓙᓘᓛᓝᒉ") + portNumber.ToString() + StringDecoder.Decode("ᒗᒉ") + ex.Message, ex);
				}


				// encodingOverride always wins. Otherwise only the Bit8, Binary and XToken body
				// encodings choose one, in this order: encoding, then charsetName, then UTF-8 with
				// no byte-order mark that does not throw on invalid bytes. Any other body encoding
				// leaves activeEncoding as it was.
				if (encodingOverride != null)
					activeEncoding = encodingOverride;
				else if (bodyEncoding == MailEncoding.Bit8 || bodyEncoding == MailEncoding.Binary || bodyEncoding == MailEncoding.XToken)
				{
					if (encoding != null)
					{
						activeEncoding = encoding;
					}
					else if (charsetName != null)
					{
						activeEncoding = System.Text.Encoding.GetEncoding(charsetName);
					}
					else
					{
						activeEncoding = new System.Text.UTF8Encoding(false, false);
					}
				}

				// With implicit TLS the channel is secured before the greeting is read. The
				// explicit path instead sends STARTTLS after the first EHLO.
				if (RequiresAuthentication && implicitTls)
				{
					connection.StartTLS();
				}

				bool cancelled = false;
				// The greeting is checked first. A cancel skips the whole handshake and makes the
				// method return false.
				ValidateServerReply(ShortCodes.Code03, StringDecoder.Decode("ᓒᓗᓟᓊᓕᓒᓍᒉᓠᓎᓕᓌᓘᓖᓎᒉᓛᓎᓜᓙᓘᓗᓜᓎ"), SmtpState.Init, out cancelled);
				if (!cancelled)
				{
					//just need ehlo if there are any smtp extensions we are needing or if we
					//need authentication
					if (RequiresExtendedSmtp())
					{
						bool supported = SendEhlo();
						// After STARTTLS succeeds, EHLO is sent again, so supported reflects the
						// capabilities the server announces over the secured channel.
						if (RequiresAuthentication && !implicitTls)
						{
							SendCommand(StringDecoder.Decode("ᒼᒽᒪᒻᒽᒽᒵᒼ"), true, true, SmtpState.StartTLS);
							ValidateServerReply(ShortCodes.Code04, StringDecoder.Decode("ᒽᓑᓒᓜᒉᓜᓎᓛᓟᓎᓛᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓜᓞᓙᓙᓘᓛᓝᒉᒼᒼᒵᒘᒽᒵᒼ"), SmtpState.StartTLS, out cancelled);
							if (!cancelled)
							{
								connection.StartTLS();
								supported = SendEhlo();
							}
						}

						// Because && binds tighter than ||, authentication runs when
						// ClientCertificate is set and Authentication is not None, or when NTLM is
						// chosen with an Ntlm.Username. In both cases nothing may have been
						// cancelled.
						if (!cancelled && (ClientCertificate != null && Authentication != aspNetEmail.SmtpAuthentication.None || Authentication == aspNetEmail.SmtpAuthentication.Ntlm && Ntlm.Username != null))
						{
							// If EHLO failed, no authentication is tried and
							// SmtpAuthenticationNotSupportedException is thrown.
							if (supported)
							{
								if (Authentication == aspNetEmail.SmtpAuthentication.AuthLogin)
								{
									// The login exchange takes three steps. It sends the command,
									// then ClientCertificate, then passwordValue, each value as
									// ASCII bytes in Base64. Every reply is checked, and the
									// exchange stops at the first cancel.
									SendCommand(StringDecoder.Decode("ᒪᒾᒽᒱᒉᒵᒸᒰᒲᒷ"), true, true, SmtpState.AuthLogin);
									ValidateServerReply(ShortCodes.Code09, StringDecoder.Decode("ᒽᓑᓎᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓜᓞᓙᓙᓘᓛᓝᒉᓊᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒉᓌᓘᓍᓎᒉᒜᒜᒝᒗᒉᓂᓘᓞᒉᓖᓊᓢᒉᓠᓊᓗᓝᒉᓝᓘᒉᓌᓑᓊᓗᓐᓎᒉᓝᓑᓎᒉᒼᓖᓝᓙᒪᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒉᓟᓊᓕᓞᓎᒗ"), SmtpState.AuthLogin, out cancelled);
									if (!cancelled)
									{
										SendCommand(Convert.ToBase64String(ToAsciiBytes(ClientCertificate)), true, true, SmtpState.AuthLoginUsername);
										ValidateServerReply(ShortCodes.Code09, StringDecoder.Decode("ᒪᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒉᓏᓊᓒᓕᓎᓍᒕᒉᒲᓗᓟᓊᓕᓒᓍᒉᓞᓜᓎᓛᓗᓊᓖᓎᒗ"), SmtpState.AuthLoginUsername, out cancelled);
										if (!cancelled)
										{
											SendCommand(Convert.ToBase64String(ToAsciiBytes(passwordValue)), true, true, SmtpState.AuthLoginPassword);
											ValidateServerReply(ShortCodes.Code06, StringDecoder.Decode("ᒪᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒉᓏᓊᓒᓕᓎᓍᒗᒉᒬᓑᓎᓌᓔᒉᓢᓘᓞᓛᒉᓞᓜᓎᓛᓗᓊᓖᓎᒉᓊᓗᓍᒘᓘᓛᒉᓙᓊᓜᓜᓠᓘᓛᓍᒗ"), SmtpState.AuthLoginPassword, out cancelled);
										}
									}
								}
								else if (Authentication == aspNetEmail.SmtpAuthentication.CramMD5)
								{
									SendCommand(StringDecoder.Decode("ᒪᒾᒽᒱᒉᒬᒻᒪᒶᒖᒶᒭᒞ"), true, true, SmtpState.AuthCramMD5Hash);
									// The text returned by this check is the server challenge.
									// ComputeDigest combines it with ClientCertificate and
									// passwordValue, and the result is sent as the next line.
									string challenge = ValidateServerReply(ShortCodes.Code09, StringDecoder.Decode("ᒬᒻᒪᒶᒖᒶᒭᒞᒉᒪᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒉᓒᓜᒉᓗᓘᓝᒉᓜᓞᓙᓙᓘᓛᓝᓎᓍᒗᒉᒶᓒᓜᓜᓒᓗᓐᒉᓛᓎᓙᓕᓢᒉᓌᓘᓍᓎᒉᒜᒜᒝᒗᒉᓂᓘᓞᒉᓖᓊᓢᒉᓠᓊᓗᓝᒉᓝᓘᒉᓌᓑᓊᓗᓐᓎᒉᓝᓑᓎᒉᒼᓖᓝᓙᒪᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒉᓟᓊᓕᓞᓎᒗ"), SmtpState.AuthCramMD5, out cancelled);
									if (!cancelled)
									{
										string digest = ComputeDigest(challenge, ClientCertificate, passwordValue);
										SendCommand(digest, true, true, SmtpState.AuthCramMD5Hash);
										ValidateServerReply(ShortCodes.Code06, StringDecoder.Decode("ᒽᓑᓎᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓜᓞᓙᓙᓘᓛᓝᒉᓊᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒉᓌᓘᓍᓎᒉᒛᒜᒞᒉᓏᓘᓛᒉᒬᓛᓊᓖᒖᒶᒭᒞᒉᓊᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒗᒉᓂᓘᓞᒉᓖᓊᓢᒉᓠᓊᓗᓝᒉᓝᓘᒉᓌᓑᓊᓗᓐᓎᒉᓝᓑᓎᒉᒼᓖᓝᓙᒪᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒉᓟᓊᓕᓞᓎᒗ"), SmtpState.AuthCramMD5Hash, out cancelled);
									}
								}
								else if (Authentication == aspNetEmail.SmtpAuthentication.Ntlm)
								{
									// NTLM takes two round trips. The negotiate bytes go out in
									// Base64 after the command, and the reply is parsed by
									// NtlmChallenge. Its challenge plus the user, password, domain
									// and host build the response bytes that are sent back. Hex
									// dumps are written only when LogDebugStatements is on and
									// logging is active.
									byte[] negotiateBytes = Ntlm.BuildMessage();
									if (LogDebugStatements && IsLoggingActive())
									{
										string negotiateDump = StringDecoder.Decode("ᒷᒽᒵᒶᒉᒷᓎᓐᓘᓝᓒᓝᓊᓝᓎᒉᒹᓊᓌᓔᓎᓝᑶᑳ") + ByteFormatter.HexDump(negotiateBytes) + StringDecoder.Decode("ᑶᑳ");
										WriteLog(negotiateDump);
									}

									string negotiateText = Convert.ToBase64String(negotiateBytes);
									SendCommand(StringDecoder.Decode("ᒪᒾᒽᒱᒉᒷᒽᒵᒶᒉ") + negotiateText, true, true, SmtpState.NtlmRequest);
									string reply = ValidateServerReply(ShortCodes.Code09, StringDecoder.Decode("ᒪᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒉᓏᓊᓒᓕᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᒷᒽᒵᒶᒉᓗᓎᓐᓘᓝᓒᓊᓝᓒᓘᓗᒗ"), SmtpState.NtlmNegotiate, out cancelled);
									if (!cancelled)
									{
										NtlmChallenge challengeMessage = new NtlmChallenge(reply);
										if (LogDebugStatements && IsLoggingActive())
										{
											string challengeDump = StringDecoder.Decode("ᒷᒽᒵᒶᒉᒬᓑᓊᓕᓕᓎᓗᓐᓎᒉᒹᓊᓌᓔᓎᓝᑶᑳ") + ByteFormatter.HexDump(challengeMessage.Message) + StringDecoder.Decode("ᑶᑳ");
											WriteLog(challengeDump);
										}

										NtlmAuthenticateMessageBuilder builder = new NtlmAuthenticateMessageBuilder();
										builder.SetUser(Ntlm.Username);
										builder.SetPassword(Ntlm.Password);
										builder.SetDomain(Ntlm.Domain);
										builder.SetHost(Ntlm.Hostname);
										builder.SetChallenge(challengeMessage.Challenge);
										byte[] responseBytes = builder.GetBytes();
										if (LogDebugStatements && IsLoggingActive())
										{
											string responseDump = StringDecoder.Decode("ᒷᒽᒵᒶᒉᒻᓎᓜᓙᓘᓗᓜᓎᒉᒹᓊᓌᓔᓎᓝᑶᑳ") + ByteFormatter.HexDump(responseBytes) + StringDecoder.Decode("ᑶᑳ");
											WriteLog(responseDump);
										}

										string responseText = Convert.ToBase64String(responseBytes);
										SendCommand(responseText, true, true, SmtpState.NtlmRequest);
										reply = ValidateServerReply(ShortCodes.Code06, StringDecoder.Decode("ᒪᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒉᓏᓊᓒᓕᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᒷᒽᒵᒶᒉᓛᓎᓜᓙᓘᓗᓜᓎᒗ"), SmtpState.NtlmNegotiate, out cancelled);
									}
								}
								else if (Authentication == aspNetEmail.SmtpAuthentication.OAuth)
								{
									// OAuthString is appended to the command exactly as given,
									// with no encoding here.
									SendCommand(StringDecoder.Decode("ᒪᒾᒽᒱᒉᓁᒸᒪᒾᒽᒱᒉ") + OAuthString, true, true, SmtpState.OAuth);
									ValidateServerReply(ShortCodes.Code06, StringDecoder.Decode("ᒮᓒᓝᓑᓎᓛᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓜᓞᓙᓙᓘᓛᓝᒉᓝᓑᓎᒉᒸᒪᓞᓝᓑᒉᓖᓎᓌᓑᓊᓗᓒᓜᓖᒕᒉᓘᓛᒉᓝᓑᓎᒉᒸᒪᓞᓝᓑᒉᓌᓘᓖᓖᓊᓗᓍᒉᓜᓝᓛᓒᓗᓐᒉᓒᓜᒉᓒᓗᓌᓘᓛᓛᓎᓌᓝᒗ"), SmtpState.OAuth, out cancelled);
								}
								else
								{
									// Any other Authentication value comes here. The output of
									// EncodeCredentials is appended to the command.
									string credentials = EncodeCredentials(ClientCertificate, passwordValue);
									SendCommand(StringDecoder.Decode("ᒪᒾᒽᒱᒉᒹᒵᒪᒲᒷᒉ") + credentials, true, true, SmtpState.AuthPlain);
									ValidateServerReply(ShortCodes.Code06, StringDecoder.Decode("ᒽᓑᓎᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓜᓞᓙᓙᓘᓛᓝᒉᓊᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒉᓌᓘᓍᓎᒉᒛᒜᒞᒗᒉᓂᓘᓞᒉᓖᓊᓢᒉᓠᓊᓗᓝᒉᓝᓘᒉᓌᓑᓊᓗᓐᓎᒉᓝᓑᓎᒉᒼᓖᓝᓙᒪᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒉᓟᓊᓕᓞᓎᒗ"), SmtpState.AuthPlain, out cancelled);
								}
							}
							else
							{
								throw new SmtpAuthenticationNotSupportedException(StringDecoder.Decode("ᒽᓑᓎᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓜᓞᓙᓙᓘᓛᓝᒉᓊᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒗ"));
							}
						}
					}
					else
					{
						// Without extended SMTP only HELO is sent, and its reply is kept in
						// lastResponse.
						SendCommand(StringDecoder.Decode("ᒱᒮᒵᒸᒉ") + HostName, true, true, SmtpState.Helo);
						lastResponse = ValidateServerReply(ShortCodes.Code07, StringDecoder.Decode("ᓒᓗᓟᓊᓕᓒᓍᒉᓘᓔᒉᓛᓎᓜᓙᓘᓗᓜᓎᒣ"), SmtpState.Helo, out cancelled);
					}
				}

				if (cancelled)
				{
					WriteLog(StringDecoder.Decode("ᒼᓖᓝᓙᒉᓜᓎᓛᓟᓎᓛᒉᓌᓑᓎᓌᓔᒉᓌᓊᓗᓌᓎᓕᓕᓎᓍᒉᓋᓢᒉᓞᓜᓎᓛᒗᑶᑳ"));
					connected = false;
				}
				else
				{
					connected = true;
				}

				return connected;
			}
			catch (System.Exception ex)
			{
				// On any failure connection is cleared before the exception goes up, so a
				// half-open connection is not reused.
				connection = null;
				throw ex;
			}

		}

		/// <summary>
		/// Generates a unique identifier from a new GUID, or from the base value followed by the
		/// current date and time when a base value has been set.
		/// </summary>
		private string CreateQueueFileBase()
		{
			// The default name is the GUID text with one string removed and a fixed suffix added.
			string tMessageBoundary = System.Guid.NewGuid().ToString().Replace(StringDecoder.Decode("ᒖ"), string.Empty) + StringDecoder.Decode("ᓈᓤᒙᓦ");

			if (baseEfnValue != null && baseEfnValue.Trim().Length > 0)
			{
				System.DateTime dt = System.DateTime.Now;
				// The date and time parts are joined without zero padding, so Month 3 and Day 7
				// add "37", not "0307". The parts can therefore differ in length.
				string sdt = dt.Year.ToString() + dt.Month.ToString() + dt.Day.ToString() + dt.Hour.ToString() + dt.Minute.ToString() + dt.Second.ToString() + dt.Millisecond.ToString();
				tMessageBoundary = baseEfnValue + sdt + StringDecoder.Decode("ᓈᓤᒙᓦ");
			}
			return tMessageBoundary;
		}

		/// <summary>
		/// Terminates connection with the server.
		/// </summary>
		private void SendQuit()
		{
			// QUIT is skipped when authentication is required and the connection is secure.
			if (RequiresAuthentication && connection.IsSecure())
			{
				return;
			}
			TraceLine(StringDecoder.Decode("ᒪᓋᓘᓞᓝᒉᓝᓘᒉᒺᒾᒲᒽᒉᒼᒶᒽᒹᒉᒼᓎᓜᓜᓒᓘᓗᒗ"));
			SendCommand(StringDecoder.Decode("ᒺᒾᒲᒽ"), true, true, SmtpState.Quit);
			TraceLine(StringDecoder.Decode("ᒭᓘᓗᓎᒉᓒᓜᓜᓞᓒᓗᓐᒉᒺᒾᒲᒽᒗᒉᒪᓋᓘᓞᓝᒉᓝᓘᒉᓛᓎᓊᓍᒉᓛᓎᓜᓙᓘᓗᓜᓎᒗ"));
			bool cancelled = false;
			// The reply to QUIT is checked, but the cancel flag is not used afterwards.
			ValidateServerReply(ShortCodes.Code05, StringDecoder.Decode("ᓎᓛᓛᓘᓛᒉᓚᓞᓒᓝᓝᓒᓗᓐᒣᒉ"), SmtpState.Quit, out cancelled);
			TraceLine(StringDecoder.Decode("ᒭᓘᓗᓎᒉᓛᓎᓊᓍᓒᓗᓐᒉᒺᒾᒲᒽᒉᓛᓎᓜᓙᓘᓗᓜᓎᒗ"));
		}

		/// <summary>
		/// Sends an <b>EHLO</b> command to the SMTP server. A return of true is returned if the server
		/// supports the ESMTP <b>EHLO</b> command. <b>EHLO</b> is offered by newer mail servers
		/// and represents an extension to the original SMTP spec.
		/// </summary>
		/// <returns>
		/// <b>True</b> if the server supports the <b>EHLO</b> command<br>
		/// <b>False</b> if the server does not support several SMTP and Message extensions
		/// </returns>
		private bool SendEhlo()
		{
			// SendCommand is outside the try, so its failures reach the caller. Only failures
			// while checking the reply turn into a false return, and only if HandleError returns.
			SendCommand(StringDecoder.Decode("ᒮᒱᒵᒸᒉ") + HostName, true, true, SmtpState.Ehlo);
			bool supported = true;
			try
			{
				bool cancelled = false;
				lastResponse = ValidateServerReply(ShortCodes.Code07, StringDecoder.Decode("ᒽᓑᓎᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓜᓞᓙᓙᓘᓛᓝᒉᓎᓡᓝᓎᓗᓍᓎᓍᒉᒼᒶᒽᒹᒉᒑᒮᒼᒶᒽᒹᒒᒉ"), SmtpState.Ehlo, out cancelled);
				ParseEhloResponse(lastResponse);
			}
			catch (SmtpProtocolException ex)
			{
				supported = false;
				// A protocol error is wrapped in SmtpAuthenticationNotSupportedException, whose
				// message carries the full original exception text. Any other EmailException goes
				// to HandleError as it is.
				SmtpAuthenticationNotSupportedException notSupported = new SmtpAuthenticationNotSupportedException(StringDecoder.Decode("ᓂᓘᓞᓛᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓜᓞᓙᓙᓘᓛᓝᒉᓎᓡᓝᓎᓗᓍᓎᓍᒉᓜᓖᓝᓙᒗᒉᓄ") + ex.ToString() + StringDecoder.Decode("ᓆ"));
				HandleError(string.Empty, notSupported);
			}
			catch (EmailException ex)
			{
				supported = false;
				HandleError(string.Empty, ex);
			}

			return supported;
		}


		/// <summary>
		/// Splits the EHLO reply into lines and checks them for one keyword. Each line longer than
		/// 4 characters loses its first 4, so "250-SIZE" becomes "SIZE". Shorter lines are kept
		/// whole.
		/// </summary>
		private void ParseEhloResponse(string s)
		{
			if (s == null) return;

			ArrayList responses = new ArrayList();
			StringReader reader = new StringReader(s);

			string str = reader.ReadLine();

			while (str != null)
			{
				if (str.Length > 4)
					str = str.Substring(4);

				responses.Add(str);

				str = reader.ReadLine();
			}

			foreach (string response in (string[])responses.ToArray(typeof(string)))
			{
				str = response;
				// The keyword match ignores case. disposed2 is only ever set to true here, so a
				// true value from an earlier call stays.
				if (String.Compare(str, StringDecoder.Decode("ᓍᓜᓗ"), true) == 0)
				{
					disposed2 = true;
					break;
				}
			}

			// When the keyword was not found, a notice is logged and the send goes on.
			if (!disposed2)
			{
				WriteLog(StringDecoder.Decode("ᒼᓎᓛᓟᓎᓛᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓜᓞᓙᓙᓘᓛᓝᒉᓝᓑᓎᒉᒭᒼᒷᒉᓎᓡᓝᓎᓗᓜᓒᓘᓗᒗᒉᒉᒽᓑᓎᒉᒭᓎᓕᓒᓟᓎᓛᓢᒷᓘᓝᓒᓏᓒᓌᓊᓝᓒᓘᓗᒉᓙᓛᓘᓙᓎᓛᓝᓢᒉᓠᓒᓕᓕᒉᓋᓎᒉᓒᓐᓗᓘᓛᓎᓍᒗᑶᑳ"));
			}
		}
		#endregion
	}
	#endregion
}

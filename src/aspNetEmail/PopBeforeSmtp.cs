using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;

using aspNetEmailInternal;

namespace aspNetEmail
{
	/// <summary>
	/// Logs in to a POP3 server before the SMTP connection opens, so that the server lets the
	/// sender's address relay.
	/// </summary>
	[Serializable]
	public class PopBeforeSmtp
	{
		private EmailMessage emailMessage;
		private bool autoExecute = true;
		private string server;
		private int port = 110;
		private string username;
		private string password;

		/// <summary>Initializes a new instance of the PopBeforeSmtp class.</summary>
		public PopBeforeSmtp()
		{
		}

		/// <summary>The message that logs the POP3 conversation and handles its errors.</summary>
		[XmlIgnore]
		public EmailMessage EmailMessage
		{
			get { return emailMessage; }
			set { emailMessage = value; }
		}

		/// <summary>Whether sending the message runs Execute first. The default is true.</summary>
		public bool AutoExecute
		{
			get { return autoExecute; }
			set { autoExecute = value; }
		}

		/// <summary>Host name or IP address of the POP3 server.</summary>
		public string Server
		{
			get { return server; }
			set { server = value; }
		}

		/// <summary>The POP3 port. The default is 110.</summary>
		public int Port
		{
			get { return port; }
			set { port = value; }
		}

		/// <summary>The POP3 user name.</summary>
		public string Username
		{
			get { return username; }
			set { username = value; }
		}

		/// <summary>The POP3 password.</summary>
		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		/// <summary>
		/// Logs in with USER and PASS, then quits. Returns false when the server cannot be reached
		/// or refuses a step; the error goes to the message's error handling.
		/// </summary>
		public bool Execute()
		{
			try
			{
				using (TcpClient client = new TcpClient())
				{
					client.ReceiveTimeout = emailMessage.TimeOut;
					client.Connect(DnsResolver.Resolve(server, emailMessage), port);
					StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
					Command(client, reader, null, null);
					Command(client, reader, "USER " + username, null);
					Command(client, reader, "PASS " + password, "PASS ****");
					Command(client, reader, StringDecoder.Decode("ᒺᒾᒲᒽ"), null);
				}
				return true;
			}
			catch (Exception ex)
			{
				emailMessage.HandleError(string.Empty, ex);
				return false;
			}
		}

		/// <summary>
		/// Sends the line (none for the greeting), logged as logLine when that is set, and reads
		/// the reply, which must start with +OK.
		/// </summary>
		private void Command(TcpClient client, StreamReader reader, string line, string logLine)
		{
			string shown = logLine != null ? logLine : line;
			if (line != null)
			{
				emailMessage.WriteLineToLog(shown);
				byte[] bytes = Encoding.ASCII.GetBytes(line + StringDecoder.Decode("ᑶᑳ"));
				client.GetStream().Write(bytes, 0, bytes.Length);
			}
			string reply = reader.ReadLine();
			emailMessage.WriteLineToLog(reply);
			if (reply == null || !reply.StartsWith("+OK"))
			{
				throw new EmailException("The POP3 server refused " + (shown != null ? shown : "the connection") + ": " + reply);
			}
		}
	}
}

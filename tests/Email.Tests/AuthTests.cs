using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

using aspNetEmail;
using Xunit;

namespace Email.Tests
{
	/// <summary>
	/// A server process for the tests on a free 127.0.0.1 port, killed on Dispose. Files from
	/// stubs/ (Config) and arguments get {DIR} (its temp folder) and {PORT} filled in.
	/// </summary>
	public sealed class StubServer : IDisposable
	{
		/// <summary>
		/// A fresh GUID-named folder per server, so the five servers of AuthHosts and parallel runs
		/// never share files.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "stubserver-" + Guid.NewGuid().ToString("N"));
		public readonly int Port;
		private Process process;

		public StubServer()
		{
			Directory.CreateDirectory(Folder);
			// Binding to port 0 lets the system pick a free loopback port; the listener is stopped
			// at once so the server process can bind that port itself.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}

		public string Fill(string text)
		{
			// Replaces every occurrence of both tokens; text with neither comes back unchanged.
			return text.Replace("{DIR}", Folder).Replace("{PORT}", Port.ToString());
		}

		public void Config(string name)
		{
			// The template is read from stubs/ under the repository root and written filled, under
			// the same name, into this server's folder.
			File.WriteAllText(Path.Combine(Folder, name), Fill(File.ReadAllText(Path.Combine(SmtpHost.RepoRoot(), "stubs", name))));
		}

		/// <summary>Runs a command to its end.</summary>
		public void Run(string program, string arguments)
		{
			// Standard error is redirected and read to its end before WaitForExit, so a child that
			// writes a lot of it cannot block on a full pipe while we wait. The output itself is
			// discarded.
			Process run = Process.Start(new ProcessStartInfo(program, Fill(arguments)) { UseShellExecute = false, RedirectStandardError = true });
			run.StandardError.ReadToEnd();
			run.WaitForExit();
		}

		/// <summary>Starts the server and waits until its port takes connections.</summary>
		public void Start(string program, string arguments)
		{
			process = Process.Start(new ProcessStartInfo(program, Fill(arguments)) { UseShellExecute = false });
			// Polls every 50 ms for up to 15 seconds.
			for (DateTime end = DateTime.Now.AddSeconds(15); ; Thread.Sleep(50))
			{
				try
				{
					// A completed connect means the server is listening; the probe connection is
					// closed straight away.
					using (TcpClient client = new TcpClient()) client.Connect(IPAddress.Loopback, Port);
					return;
				}
				catch (SocketException) when (DateTime.Now < end && !process.HasExited) { }
			}
		}

		public void Dispose()
		{
			// Kill throws InvalidOperationException when the process has already exited.
			// WaitForExit is bounded to 5 seconds so Dispose cannot hang.
			try { process?.Kill(); process?.WaitForExit(5000); } catch (InvalidOperationException) { }
			// The folder is deleted only after the process is gone, since the server may still
			// hold files in it.
			Directory.Delete(Folder, true);
		}
	}

	/// <summary>
	/// The hosts of the AUTH tests: a self-signed certificate made with openssl; dovecot (POP3,
	/// popuser/popsecret); dante (SOCKS4 and 5); microsocks (SOCKS5, proxyuser/proxysecret); and
	/// OpenSSH's ssh -D (SOCKS4a, which dante lacks).
	/// </summary>
	public sealed class AuthHosts : IDisposable
	{
		/// <summary>
		/// Tls never starts a process. It only provides a folder for the certificate and key.
		/// </summary>
		public readonly StubServer Tls = new StubServer(), Pop3 = new StubServer(), Socks = new StubServer(), SocksLogin = new StubServer(), Socks4a = new StubServer();
		public readonly X509Certificate2 Certificate;
		public string Cert { get { return Path.Combine(Tls.Folder, "cert.pem"); } }
		public string Key { get { return Path.Combine(Tls.Folder, "key.pem"); } }

		public AuthHosts()
		{
			// -nodes writes the key unencrypted, so the SMTP host can load it without a
			// passphrase.
			Tls.Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -keyout {DIR}/key.pem -out {DIR}/cert.pem");
			// Kept so the validation callbacks can compare hashes with the certificate the server
			// presents.
			Certificate = new X509Certificate2(Cert);

			Pop3.Config("dovecot.conf");
			// The one POP3 login the tests use, written into the server's folder.
			File.WriteAllText(Path.Combine(Pop3.Folder, "users"), "popuser:popsecret\n");
			Directory.CreateDirectory(Path.Combine(Pop3.Folder, "mail"));
			// Mode 1777 lets any user create files in the mail folder, so dovecot's mail processes
			// can write there whatever account they run under.
			Pop3.Run("chmod", "1777 {DIR}/mail");
			Pop3.Start("/usr/sbin/dovecot", "-F -c {DIR}/dovecot.conf");

			Socks.Config("danted.conf");
			Socks.Start("/usr/sbin/danted", "-f {DIR}/danted.conf -p {DIR}/danted.pid");

			// microsocks takes its address, port and login on the command line; it needs no config
			// file.
			SocksLogin.Start("microsocks", "-i 127.0.0.1 -p {PORT} -u proxyuser -P proxysecret");

			Socks4a.Config("sshd_config");
			// Fresh host and client keys are made in the temp folder for every run.
			Socks4a.Run("ssh-keygen", "-q -t ed25519 -N \"\" -f {DIR}/host_key");
			Socks4a.Run("ssh-keygen", "-q -t ed25519 -N \"\" -f {DIR}/client_key");
			// sshd refuses to start when /run/sshd does not exist.
			Directory.CreateDirectory("/run/sshd");
			// ProxyCommand runs sshd -i on ssh's own stdin and stdout, so no sshd listens on a
			// port. -D opens the SOCKS listener on {PORT}, which Start polls. -F /dev/null keeps
			// the user's ssh config out. The login is made as the current user.
			Socks4a.Start("ssh", "-F /dev/null -N -D 127.0.0.1:{PORT} -i {DIR}/client_key -o StrictHostKeyChecking=no -o UserKnownHostsFile=/dev/null -o LogLevel=ERROR -o \"ProxyCommand=/usr/sbin/sshd -i -f {DIR}/sshd_config\" " + Environment.UserName + "@localhost");
		}

		public void Dispose()
		{
			foreach (StubServer server in new[] { Tls, Pop3, Socks, SocksLogin, Socks4a }) server.Dispose();
		}
	}

	public class AuthTests : IClassFixture<AuthHosts>
	{
		private readonly AuthHosts hosts;

		public AuthTests(AuthHosts hosts)
		{
			this.hosts = hosts;
			Licence.Load();
		}

		private static EmailMessage NewMessage(string server)
		{
			EmailMessage msg = new EmailMessage(server);
			msg.FromAddress = "from@example.test";
			msg.To = "to@example.test";
			msg.Subject = "Hello";
			msg.Body = "Body";
			return msg;
		}

		private static EmailMessage LoginMessage(SmtpHost host, SmtpAuthentication mechanism, string password)
		{
			EmailMessage msg = NewMessage(host.Server);
			msg.SmtpAuthentication = mechanism;
			msg.Username = "user";
			msg.Password = password;
			msg.Ntlm.Domain = "DOMAIN";
			// A SASL XOAUTH2 initial response: "user=…", ^A, "auth=Bearer <token>", then two ^A,
			// base64-encoded.
			msg.OAuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes("user=user\u0001auth=Bearer " + password + "\u0001\u0001"));
			return msg;
		}

		[Theory]
		[InlineData(SmtpAuthentication.AuthLogin, "LOGIN", "s3cret-word")]
		[InlineData(SmtpAuthentication.AuthPlain, "PLAIN", "s3cret-word")]
		[InlineData(SmtpAuthentication.CramMD5, "CRAM-MD5", "s3cret-word")]
		[InlineData(SmtpAuthentication.Ntlm, "NTLM", "s3cret-word")]
		// Seven characters or fewer leave the second half of the LM key empty.
		[InlineData(SmtpAuthentication.Ntlm, "NTLM", "short")]
		[InlineData(SmtpAuthentication.OAuth, "XOAUTH", "token-value")]
		public void LogsInWithEachMechanismAndAWrongPasswordIsRefused(SmtpAuthentication mechanism, string name, string password)
		{
			// The host knows only this password, so the same password with "x" appended must be
			// refused.
			using (SmtpHost host = SmtpHost.Start("--auth", "user", password))
			{
				Assert.True(LoginMessage(host, mechanism, password).Send());
				Assert.Equal(name, host.Messages().Single().Auth);

				// 535 is the SMTP reply for failed authentication; the refused attempt must not
				// add a message.
				SmtpProtocolException refused = Assert.Throws<SmtpProtocolException>(() => LoginMessage(host, mechanism, password + "x").Send());
				Assert.Equal("535", refused.ActualReplyCode);
				Assert.Single(host.Messages());
			}
		}
	
		[Theory]
		[InlineData(false, "--starttls")]
		[InlineData(true, "--tls")]
		public void SendsOverTlsWhenTheCertificatePolicyAcceptsTheServer(bool implicitTls, string option)
		{
			using (SmtpHost host = SmtpHost.Start(option, hosts.Cert, hosts.Key, "--auth", "user", "s3cret-word"))
			{
				EmailMessage msg = LoginMessage(host, SmtpAuthentication.AuthLogin, "s3cret-word");
				// --tls pairs with the overload given true, --starttls with the single-argument
				// one.
				Action<EmailMessage, object> load = (m, handle) => { if (implicitTls) m.LoadSslSocket(handle, true); else m.LoadSslSocket(handle); };
				// The certificate is self-signed, so chain errors are ignored. Only the
				// certificate openssl made is accepted, matched by hash.
				load(msg, new RemoteCertificateValidationCallback((sender, certificate, chain, errors) => certificate.GetCertHashString() == hosts.Certificate.GetCertHashString()));
				Assert.True(msg.Send());
				Received r = host.Messages().Single();
				Assert.True(r.Tls);
				Assert.Equal("LOGIN", r.Auth);

				// Without a login the message still goes over TLS.
				msg = NewMessage(host.Server);
				msg.SmtpAuthentication = SmtpAuthentication.None;
				load(msg, new RemoteCertificateValidationCallback((sender, certificate, chain, errors) => true));
				Assert.True(msg.Send());
				Assert.True(host.Messages().Last().Tls);

				// A policy that refuses the certificate stops the send before any credentials go out.
				msg = LoginMessage(host, SmtpAuthentication.AuthLogin, "s3cret-word");
				load(msg, new RemoteCertificateValidationCallback((sender, certificate, chain, errors) => false));
				Assert.Throws<SmtpConnectionException>(() => msg.Send());
				// Only the two earlier sends arrived.
				Assert.Equal(2, host.Messages().Length);
			}
		}
	
		[Fact]
		public void PopBeforeSmtpLogsInAndQuitsBeforeTheSmtpConnectionOpens()
		{
			using (SmtpHost host = SmtpHost.Start())
			{
				EmailMessage msg = NewMessage(host.Server);
				msg.Logging = true;
				msg.PopBeforeSmtp = new PopBeforeSmtp { Server = "127.0.0.1", Port = hosts.Pop3.Port, Username = "popuser", Password = "popsecret" };
				Assert.True(msg.Send());
				Assert.Single(host.Messages());
				string log = msg.Log.ToString();
				// The POP3 login and logout must both come before the SMTP greeting.
				int loggedIn = log.IndexOf("+OK Logged in"), loggedOut = log.IndexOf("+OK Logging out"), greeting = log.IndexOf("220 smtp.test");
				Assert.True(0 <= loggedIn && loggedIn < loggedOut && loggedOut < greeting, log);
				Assert.DoesNotContain("popsecret", log);

				// A refused login is reported, and the SMTP connection is not opened.
				msg = NewMessage(host.Server);
				msg.PopBeforeSmtp = new PopBeforeSmtp { Server = "127.0.0.1", Port = hosts.Pop3.Port, Username = "popuser", Password = "wrong" };
				EmailException refused = Assert.Throws<EmailException>(() => msg.Send());
				Assert.Contains("-ERR", refused.Message);
				Assert.Single(host.Messages());
			}
		}

		[Theory]
		[InlineData(SmtpProxyType.Socks4, false, "127.0.0.1")]
		[InlineData(SmtpProxyType.Socks4, true, "localhost")]
		[InlineData(SmtpProxyType.Socks5, false, "127.0.0.1")]
		[InlineData(SmtpProxyType.Socks5, true, "localhost")]
		public void SendsThroughASocksProxy(SmtpProxyType type, bool remoteDns, string smtpHost)
		{
			// SOCKS4a (SOCKS4 with the host name left to the proxy) goes through ssh -D, the rest
			// through dante.
			StubServer proxy = type == SmtpProxyType.Socks4 && remoteDns ? hosts.Socks4a : hosts.Socks;
			using (SmtpHost host = SmtpHost.Start())
			{
				// The host is given as name:port so the proxy has to reach the stub's own port.
				EmailMessage msg = NewMessage(smtpHost + ":" + host.Port);
				msg.Logging = true;
				msg.Proxy = new SmtpProxy("127.0.0.1", proxy.Port) { Type = type, UseRemoteDns = remoteDns };
				Assert.True(msg.Send());
				Assert.Single(host.Messages());
				// The proxy requests are logged as decimal bytes: the host name is in them only
				// when the proxy resolves it.
				Assert.Equal(remoteDns, msg.Log.ToString().Contains(string.Join(" ", Encoding.ASCII.GetBytes(smtpHost))));
			}
		}

		[Fact]
		public void SendsThroughASocks5ProxyWithALoginAndAWrongPasswordIsRefused()
		{
			using (SmtpHost host = SmtpHost.Start())
			{
				EmailMessage msg = NewMessage(host.Server);
				msg.Proxy = new SmtpProxy("127.0.0.1", hosts.SocksLogin.Port) { Type = SmtpProxyType.Socks5, Username = "proxyuser", Password = "proxysecret" };
				Assert.True(msg.Send());
				Assert.Single(host.Messages());

				msg = NewMessage(host.Server);
				msg.Proxy = new SmtpProxy("127.0.0.1", hosts.SocksLogin.Port) { Type = SmtpProxyType.Socks5, Username = "proxyuser", Password = "wrong" };
				// A wrong proxy password fails at connection time, and nothing is delivered.
				Assert.Throws<SmtpConnectionException>(() => msg.Send());
				Assert.Single(host.Messages());
			}
		}
	
		[Fact]
		public void AMessageWithLoginAndPopBeforeSmtpSettingsSerializesAsXml()
		{
			EmailMessage msg = NewMessage("127.0.0.1");
			msg.Username = "user";
			msg.Password = "s3cret-word";
			msg.PopBeforeSmtp = new PopBeforeSmtp { Server = "pop.example.test", Port = 1110, Username = "popuser", Password = "popsecret", AutoExecute = false };
			MemoryStream xml = new MemoryStream();
			msg.Serialize(xml);
			xml.Position = 0;
			EmailMessage copy = EmailMessage.DeSerialize(xml);
			// The message's Password comes back through Ntlm.Password after the round trip.
			Assert.Equal("s3cret-word", copy.Ntlm.Password);
			PopBeforeSmtp pop = copy.PopBeforeSmtp;
			// The last item checks that the POP settings point back to the deserialized message.
			Assert.Equal(new object[] { "pop.example.test", 1110, "popuser", "popsecret", false, copy }, new object[] { pop.Server, pop.Port, pop.Username, pop.Password, pop.AutoExecute, pop.EmailMessage });
		}
	}
}

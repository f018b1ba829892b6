using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web.Script.Serialization;

namespace Email.Tests
{
	/// <summary>
	/// A test SMTP server: stubs/smtp_server.py (Debian's /usr/bin/python3 with aiosmtpd) on a free
	/// 127.0.0.1 port, killed on Dispose. Use it as an xunit IClassFixture&lt;SmtpHost&gt; (plain
	/// server) or as `using (var host = SmtpHost.Start("--dsn"))` with launcher options:
	///   "--dsn"                      advertise DSN and accept RET/ENVID/NOTIFY/ORCPT
	///   "--xact", "NAME=VALUE", ...  advertise X-ACT, answer XACT, add "250-2.6.0 NAME=VALUE" lines
	///                                to the final DATA reply
	///   "--refuse", "addr"           answer RCPT TO for addr with 550 (repeatable)
	///   "--drop", "addr"             close the connection on RCPT TO for addr (repeatable)
	///   "--auth", "user", "password" offer AUTH LOGIN, PLAIN, CRAM-MD5, NTLM and XOAUTH for this
	///                                user and password (the XOAUTH token is the password)
	///   "--starttls", "cert", "key"  offer STARTTLS with this PEM certificate and key
	///   "--tls", "cert", "key"       speak TLS from the first byte
	/// Members: Port, Server ("127.0.0.1:port"), Messages() (every message received so far, in
	/// order), Clear() (forget them).
	/// </summary>
	public sealed class SmtpHost : IDisposable
	{
		private readonly Process process;
		private readonly string folder = Path.Combine(Path.GetTempPath(), "smtphost-" + Guid.NewGuid().ToString("N"));

		public int Port { get; }
		public string Server { get { return "127.0.0.1:" + Port; } }

		public SmtpHost() : this(0, new string[0]) { }

		/// <summary>A server started with launcher options, e.g. SmtpHost.Start("--dsn").</summary>
		public static SmtpHost Start(params string[] options) { return new SmtpHost(0, options); }

		/// <summary>A server on a fixed port, e.g. 25 for a send that always uses it.</summary>
		public static SmtpHost StartOnPort(int port, params string[] options) { return new SmtpHost(port, options); }

		private SmtpHost(int port, string[] options)
		{
			Directory.CreateDirectory(folder);
			TcpListener probe = new TcpListener(IPAddress.Loopback, port);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string args = Path.Combine(RepoRoot(), "stubs", "smtp_server.py") + " --port " + Port + " --out " + folder + " " + string.Join(" ", options.Select(o => "\"" + o + "\""));
			process = Process.Start(new ProcessStartInfo("/usr/bin/python3", args) { UseShellExecute = false });
			for (DateTime end = DateTime.Now.AddSeconds(15); ; Thread.Sleep(50))
			{
				try
				{
					using (TcpClient client = new TcpClient()) client.Connect(IPAddress.Loopback, Port);
					return;
				}
				catch (SocketException) when (DateTime.Now < end && !process.HasExited) { }
			}
		}

		/// <summary>Every message received so far, in the order they arrived.</summary>
		public Received[] Messages()
		{
			JavaScriptSerializer json = new JavaScriptSerializer();
			return Directory.GetFiles(folder, "*.json").OrderBy(f => f).Select(f =>
			{
				Received r = json.Deserialize<Received>(File.ReadAllText(f));
				r.Raw = File.ReadAllText(Path.ChangeExtension(f, ".eml"));
				return r;
			}).ToArray();
		}

		public void Clear()
		{
			foreach (string f in Directory.GetFiles(folder)) File.Delete(f);
		}

		public void Dispose()
		{
			try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
			process.Dispose();
			Directory.Delete(folder, true);
		}

		internal static string RepoRoot()
		{
			string dir = new Uri(typeof(SmtpHost).Assembly.CodeBase).LocalPath;
			while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
			return dir;
		}
	}

	/// <summary>One received message: the envelope as sent, headers with encoded words decoded,
	/// the decoded leaf parts, and the raw DATA text.</summary>
	public sealed class Received
	{
		public string MailFrom { get; set; }
		public List<string> MailOptions { get; set; }
		public List<string> RcptTos { get; set; }
		public List<List<string>> RcptOptions { get; set; }
		/// <summary>The AUTH mechanism that succeeded in the session, or null.</summary>
		public string Auth { get; set; }
		/// <summary>Whether the session was encrypted.</summary>
		public bool Tls { get; set; }
		public List<Header> Headers { get; set; }
		public List<Part> Parts { get; set; }
		public string Raw { get; set; }

		/// <summary>The decoded value of the first header with this name, or null.</summary>
		public string HeaderValue(string name)
		{
			return Headers.Where(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).FirstOrDefault();
		}

		/// <summary>The first leaf part of this type (e.g. "text/plain"), or null.</summary>
		public Part FirstPart(string type)
		{
			return Parts.FirstOrDefault(p => p.Type == type);
		}
	}

	public sealed class Header
	{
		public string Name { get; set; }
		public string Value { get; set; }
	}

	/// <summary>A leaf MIME part; text parts carry decoded text, others base64 data.</summary>
	public sealed class Part
	{
		public string Type { get; set; }
		public string Charset { get; set; }
		public string Encoding { get; set; }
		public string FileName { get; set; }
		public string Text { get; set; }
		public string Data { get; set; }
	}
}

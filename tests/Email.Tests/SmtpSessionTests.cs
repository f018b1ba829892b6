using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

using aspNetEmail;
using aspNetEmailInternal;
using Xunit;

namespace Email.Tests
{
	public class SmtpSessionTests : IClassFixture<SmtpHost>
	{
		private readonly SmtpHost host;

		public SmtpSessionTests(SmtpHost host)
		{
			this.host = host;
			// xunit builds a new instance for each test but shares the fixture, so clearing here
			// gives each test an empty mailbox.
			host.Clear();
			Licence.Load();
		}

		private EmailMessage NewMessage(string server)
		{
			EmailMessage msg = new EmailMessage(server);
			msg.FromAddress = "from@example.test";
			msg.To = "to@example.test";
			msg.Subject = "Hello";
			msg.Body = "body";
			// Failures then return false instead of throwing.
			msg.ThrowException = false;
			return msg;
		}

		[Fact]
		public void TwoMessagesOnOneConnection()
		{
			EmailMessage msg = NewMessage(host.Server);
			msg.Connect();
			Assert.True(msg.IsConnected);
			Assert.True(msg.Noop());
			Assert.True(msg.Send());
			msg.Subject = "Second";
			Assert.True(msg.Send());
			Assert.True(msg.IsConnected);
			Assert.True(msg.Reconnect());
			msg.Disconnect();
			Assert.False(msg.IsConnected);
			// Both messages went over the one connection, in the order they were sent.
			Assert.Equal(new[] { "Hello", "Second" }, host.Messages().Select(m => m.HeaderValue("Subject")));
		}

		[Fact]
		public void ServerListFallsOverToTheNext()
		{
			// Nothing listens on 127.0.0.2, so the first server refuses the connection.
			EmailMessage msg = NewMessage("127.0.0.2;127.0.0.1");
			msg.Port = host.Port;
			Assert.True(msg.Send());
			Assert.Single(host.Messages());
		}

		[Fact]
		public void DeliveryNotificationParametersGoOnMailAndRcpt()
		{
			// Hosts started with options are separate from the class fixture and are stopped at
			// the end of the block.
			using (SmtpHost dsn = SmtpHost.Start("--dsn", "--xact", "ACCOUNT=42"))
			{
				EmailMessage msg = NewMessage(dsn.Server);
				msg.DeliveryNotification = new DeliveryNotification();
				msg.DeliveryNotification.Condition = DeliveryNotificationCondition.Failure | DeliveryNotificationCondition.Delay;
				msg.DeliveryNotification.ReturnFullMessage = true;
				msg.DeliveryNotification.EnvelopeId = "env-1";
				msg.DeliveryNotification.IncludeORcpt = true;
				msg.XAccounting = new XAccounting();
				Assert.True(msg.Send());
				Received r = dsn.Messages().Single();
				Assert.Contains("RET=FULL", r.MailOptions);
				Assert.Contains("ENVID=env-1", r.MailOptions);
				// NOTIFY lists DELAY before FAILURE.
				Assert.Contains("NOTIFY=DELAY,FAILURE", r.RcptOptions[0]);
				Assert.Contains("ORCPT=rfc822;to@example.test", r.RcptOptions[0]);
				// The value comes from the "2.6.0 ACCOUNT=42" line of the final DATA reply, and
				// the lookup by "account" still finds it.
				Assert.Equal("42", msg.XAccounting.Find("account").Value);
			}
			// A server that does not offer DSN gets no DSN parameters.
			EmailMessage plain = NewMessage(host.Server);
			plain.DeliveryNotification = new DeliveryNotification();
			plain.DeliveryNotification.Condition = DeliveryNotificationCondition.Failure;
			Assert.True(plain.Send());
			// Single holds because the constructor cleared this host and the first message went to
			// the other host.
			Received p = host.Messages().Single();
			Assert.Empty(p.MailOptions);
			Assert.Empty(p.RcptOptions[0]);
		}

		[Fact]
		public void LogAndEventsCarryTheConversation()
		{
			EmailMessage msg = NewMessage(host.Server);
			string logPath = Path.GetTempFileName();
			List<string> seen = new List<string>();
			msg.Logging = true;
			msg.LogPath = logPath;
			msg.LogInMemory = true;
			msg.LogEvent += (s, e) => seen.Add("log");
			msg.SmtpServerResponse += (s, e) => seen.Add("response " + e.SmtpState);
			msg.BeforeEmailSend += (s, e) => seen.Add("email");
			msg.BeforeSmtpSend += (s, e) => seen.Add("smtp");
			msg.BeforeSocketSend += (s, e) => seen.Add("socket");
			Assert.True(msg.Send());
			Assert.Contains("MAIL FROM:<from@example.test>", msg.GetLog());
			Assert.Contains("RCPT TO:<to@example.test>", File.ReadAllText(logPath));
			foreach (string e in new[] { "log", "response DataEnd", "email", "smtp", "socket" }) Assert.Contains(e, seen);

			string error = null;
			EmailMessage bad = NewMessage(host.Server);
			bad.Error += (s, e) => error = e.Exception.Message;
			// An empty To makes the send fail, and the Error event receives the exception.
			bad.To = "";
			Assert.False(bad.Send());
			Assert.NotNull(error);
			File.Delete(logPath);
		}

		[Fact]
		public void AsynchronousSends()
		{
			EmailMessage msg = NewMessage(host.Server);
			IAsyncResult ar = msg.BeginSend(null, null);
			Assert.True(msg.EndSend(ar));
			EmailMessage.FireandForget(NewMessage(host.Server));
			// FireandForget returns before delivery, so this waits up to 5 s (100 × 50 ms) for the
			// second message.
			for (int i = 0; i < 100 && host.Messages().Length < 2; i++) Thread.Sleep(50);
			Assert.Equal(2, host.Messages().Length);
		}

		[Fact]
		public void ServerClosingTheConnectionFailsTheSend()
		{
			using (SmtpHost drop = SmtpHost.Start("--drop", "to@example.test"))
			{
				EmailMessage msg = NewMessage(drop.Server);
				Assert.False(msg.Send());
				Assert.NotNull(msg.LastException());
				msg.ThrowException = true;
				// The same failure is thrown once ThrowException is set.
				Assert.ThrowsAny<Exception>(() => msg.Send());
			}
		}

		/// <summary>
		/// Mono reads the configuration file once; a new desktop configuration system reads it again
		/// (System.Web may have put its own in place).
		/// </summary>
		private static void ReloadConfiguration()
		{
			FieldInfo system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
			// true allows the type's non-public constructor to be used.
			system.SetValue(null, Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true));
		}

		[Fact]
		public void SettingsComeFromAppSettings()
		{
			// The prefix is read from the library itself so that the written keys match what
			// LoadFromConfig looks up.
			string prefix = (string)typeof(EmailMessage).GetField("configKeyPrefix", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			// The keys are the library's own names, built at run time the way LoadFromConfig builds
			// them, and written into this test host's configuration file for the test's duration.
			string[,] settings = {
				{ StringDecoder.Decode("ᓜᓎᓛᓟᓎᓛ"), host.Server },
				{ StringDecoder.Decode("ᓏᓛᓘᓖᓊᓍᓍᓛᓎᓜᓜ"), "config@example.test" },
				{ StringDecoder.Decode("ᓝᓘ"), "to@example.test" },
				{ StringDecoder.Decode("ᓜᓞᓋᓓᓎᓌᓝ"), "From config" },
				{ StringDecoder.Decode("ᓊᓝᓝᓊᓌᓑᓖᓎᓗᓝᓙᓊᓝᓑ"), typeof(EmailMessage).Assembly.Location } };
			XElement appSettings = new XElement("appSettings");
			for (int i = 0; i < settings.GetLength(0); i++)
				appSettings.Add(new XElement("add", new XAttribute("key", prefix + settings[i, 0]), new XAttribute("value", settings[i, 1])));
			// The host's configuration file is replaced outright and then deleted. The finally
			// block reloads so later tests do not see these settings.
			string file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			new XElement("configuration", appSettings).Save(file);
			ReloadConfiguration();
			try
			{
				EmailMessage msg = new EmailMessage();
				msg.LoadFromConfig();
				Assert.Equal("config@example.test", msg.FromAddress);
				Assert.Single(msg.Attachments);
				// This constructor form loads the settings and sends at once; the received message
				// shows the configured values were used.
				new EmailMessage(true, true);
				Received r = host.Messages().Single();
				Assert.Equal("From config", r.HeaderValue("Subject"));
				Assert.Equal("config@example.test", r.MailFrom);
			}
			finally
			{
				File.Delete(file);
				ReloadConfiguration();
			}
		}

		[Fact]
		public void SerializationGivesBackAnEqualMessage()
		{
			EmailMessage msg = NewMessage(host.Server);
			msg.AddCc("cc@example.test");
			msg.AddHeader("X-Custom", "value");
			MemoryStream stream = new MemoryStream();
			msg.Serialize(stream);
			stream.Position = 0;
			EmailMessage copy = EmailMessage.DeSerialize(stream);
			// Each rendering makes a new Message-ID.
			Func<EmailMessage, string> text = m => Regex.Replace(m.ToString(), "Message-ID: .*", "");
			Assert.Equal(text(msg), text(copy));

			stream = new MemoryStream();
			// The BinaryFormatter overloads must round-trip to the same text.
			msg.Serialize(stream, new BinaryFormatter());
			stream.Position = 0;
			Assert.Equal(text(msg), text(EmailMessage.DeSerialize(stream, new BinaryFormatter())));
		}

		[Fact]
		public void PriorityXHeadersEightBitAndRawForms()
		{
			EmailMessage msg = NewMessage(host.Server);
			msg.Priority = MailPriority.High;
			msg.Importance = MailPriority.High;
			msg.AddXHeader("Trace", "t1");
			msg.CharSet = "utf-8";
			msg.ContentTransferEncoding = MailEncoding.Bit8;
			msg.Body = "Grüße";
			MemoryStream stream = new MemoryStream();
			msg.SaveToStream(stream);
			// SaveToStream writes as many bytes as ToByteArray returns.
			Assert.Equal(msg.ToByteArray().Length, stream.ToArray().Length);
			Assert.True(msg.Send());
			Received r = host.Messages().Single();
			Assert.NotNull(r.HeaderValue("X-Priority"));
			Assert.NotNull(r.HeaderValue("Importance"));
			Assert.Equal("t1", r.HeaderValue("X-Trace"));
			// An 8bit body goes over as is, with no transfer encoding applied.
			Assert.Equal("8bit", r.Parts.Single().Encoding);
			Assert.Equal("Grüße", r.Parts.Single().Text.TrimEnd());
		}

		[Fact]
		public void EncodingAndAddressChecks()
		{
			Assert.Equal("aGk=", new EmailMessage().Base64Encode("hi"));
			// Trim drops any line ending added after the encoded text.
			Assert.Equal("a=3Db", EmailMessage.Encode("a=b", "us-ascii", MailEncoding.QuotedPrintable).Trim());
			Assert.Equal("aGk=", EmailMessage.Encode("hi", "us-ascii", MailEncoding.Base64).Trim());
			EmailMessage msg = new EmailMessage();
			Assert.True(msg.IsValidEmail("a.b@example.test"));
			Assert.False(msg.IsValidEmail("not an address"));
			msg.ThrowException = false;
			msg.To = "notanaddress";
			Assert.Empty(msg.CcAddresses);
			msg.ValidateAddress = false;
			msg.To = "notanaddress";
			Assert.Single(msg.CcAddresses);
		}
	}
}

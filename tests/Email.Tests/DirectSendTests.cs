using System;
using System.Diagnostics;
using System.Net;
using System.Threading;

using aspNetEmail;
using Xunit;

namespace Email.Tests
{
	/// <summary>
	/// Debian's dnsmasq on 127.0.0.1 port 53 (the port the library's DNS client uses) with MX
	/// records for one.test, and the SMTP host on port 25, the port DirectSend's own messages use.
	/// </summary>
	public sealed class DnsHost : IDisposable
	{
		private readonly Process process;

		public DnsHost()
		{
			process = Process.Start(new ProcessStartInfo("/usr/sbin/dnsmasq",
				"--no-daemon --conf-file=/dev/null --user=root --port=53 --listen-address=127.0.0.1 --bind-interfaces --no-resolv --no-hosts " +
				"--mx-host=one.test,mx-b.test,20 --mx-host=one.test,localhost,10") { UseShellExecute = false });
			Thread.Sleep(500);
		}

		public void Dispose()
		{
			try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
			process.Dispose();
		}
	}

	public class DirectSendTests : IClassFixture<DnsHost>
	{
		public DirectSendTests()
		{
			Licence.Load();
			DirectSend.DnsServers = new IPAddress[] { IPAddress.Loopback };
		}

		[Fact]
		public void MxRecordsComeInPreferenceOrder()
		{
			Assert.Equal("localhost;mx-b.test", DirectSend.GetMXRecords("one.test"));
			Assert.Equal("", DirectSend.GetMXRecords("localhost"));
			Assert.Equal(new[] { "127.0.0.1" }, DirectSend.GetDefaultDnsServers(new EmailMessage()));
		}

		[Fact]
		public void SendsThroughTheMxHostOrTheDomainItself()
		{
			using (SmtpHost smtp = SmtpHost.StartOnPort(25))
			{
				Assert.True(DirectSend.Send("from@sender.test", "to@one.test", "via mx", "body", MailFormat.Text));

				EmailMessage msg = new EmailMessage();
				msg.ValidateAddress = false;
				msg.FromAddress = "from@sender.test";
				// The first recipient's domain picks the server; the others ride along to it.
				msg.To = "someone@localhost, other@one.test";
				msg.Subject = "no mx";
				msg.Body = "body";
				Assert.True(new DirectSend { EmailMessage = msg }.Send());

				Received[] got = smtp.Messages();
				Assert.Equal(new[] { "to@one.test" }, got[0].RcptTos);
				Assert.Equal("via mx", got[0].HeaderValue("Subject"));
				Assert.Equal(new[] { "someone@localhost", "other@one.test" }, got[1].RcptTos);
			}
		}

		[Fact]
		public void FailedLookupAndMissingRegistryAreReported()
		{
			DirectSend.DnsServers = new IPAddress[] { IPAddress.Parse("127.0.0.2") };
			EmailMessage msg = new EmailMessage();
			msg.ThrowException = false;
			msg.ValidateAddress = false;
			msg.FromAddress = "from@sender.test";
			// The fallback server is the domain itself, here this machine, where port 25 is closed.
			msg.To = "to@localhost";
			Assert.False(DirectSend.Send(msg, 500));
			Assert.NotNull(msg.LastException());

			DirectSend.DnsServers = null;
			Exception e = Assert.ThrowsAny<Exception>(() => DirectSend.GetDefaultDnsServers());
			Assert.IsNotType<NullReferenceException>(e);
		}
	}
}

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

using aspNetEmail;
using aspNetEmail.Aws;
using Xunit;

namespace Email.Tests
{
	/// <summary>
	/// Starts stubs/ses_server.py (moto's SES backend behind http.server, checking the signature
	/// against Secret) on a free 127.0.0.1 port and kills it after the tests.
	/// </summary>
	public sealed class SesHost : IDisposable
	{
		/// <summary>
		/// Key is arbitrary, but Secret is passed to the stub on start, so only requests signed
		/// with it are accepted.
		/// </summary>
		internal const string Key = "AKIDTESTKEY000000000", Secret = "s3cr3t-test-key";
		internal readonly string Url;
		private readonly Process process;

		public SesHost()
		{
			string dir = AppContext.BaseDirectory;
			// Walks up from the test output directory until it reaches the folder that holds
			// stubs/ses_server.py.
			while (!File.Exists(Path.Combine(dir, "stubs", "ses_server.py")))
			{
				dir = Path.GetDirectoryName(dir);
			}
			ProcessStartInfo psi = new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "ses_server.py") + "\" " + Secret);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			process = Process.Start(psi);
			// The first line the script writes must be the bound port and nothing else, or
			// int.Parse throws; ReadLine blocks until that line arrives, so Url is usable once the
			// constructor returns.
			Url = "http://127.0.0.1:" + int.Parse(process.StandardOutput.ReadLine()) + "/";
		}

		internal string LastRawMessage()
		{
			using (WebClient wc = new WebClient())
			{
				// The stub's "raw" path returns the raw text of the last message it was sent.
				return wc.DownloadString(Url + "raw");
			}
		}

		public void Dispose()
		{
			// WaitForExit after Kill so the process is gone before the fixture is released.
			process.Kill();
			process.WaitForExit();
		}
	}

	public class SesTests : IClassFixture<SesHost>
	{
		private readonly SesHost host;

		public SesTests(SesHost host)
		{
			this.host = host;
		}

		/// <summary>
		/// Both the action endpoint and the time URL point at the stub. The secret parameter lets a
		/// test sign with a key the stub does not know.
		/// </summary>
		private Ses Client(EmailMessage message, string secret = SesHost.Secret)
		{
			Licence.Load();
			Ses ses = new Ses(message, SesHost.Key, secret);
			ses.SesEndPointUrl = host.Url;
			ses.AwsTimeUrl = host.Url + "time";
			return ses;
		}

		private static void Succeeded(SesResponse res, string action)
		{
			Assert.Null(res.Exception);
			Assert.Null(res.ErrorString);
			// A successful call must answer with the action's own Response element and carry a
			// request id.
			Assert.Contains("<" + action + "Response", res.ResultString);
			Assert.NotEqual(string.Empty, res.RequestId());
		}

		private static int Number(string xml, string element)
		{
			// Takes the first matching element only. Parsing as a double with the invariant
			// culture accepts values written like "2.0", which becomes 2. A missing element gives
			// an empty group, and the parse throws.
			return (int)double.Parse(Regex.Match(xml, "<" + element + ">([0-9.]+)<").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
		}

		[Fact]
		public void VerifyListAndDeleteAddresses()
		{
			Ses ses = Client(null);
			// The address is given with spaces around it but is listed without them.
			Succeeded(ses.VerifyEmailAddress(" listed@example.test "), "VerifyEmailAddress");

			SesResponse list = ses.ListVerifiedEmailAddresses();
			Succeeded(list, "ListVerifiedEmailAddresses");
			Assert.Contains("<member>listed@example.test</member>", list.ResultString);

			Succeeded(ses.DeleteVerifiedEmailAddress("listed@example.test"), "DeleteVerifiedEmailAddress");
			// GET sends the parameters in the query string instead of the body.
			ses.HttpMethod = AwsHttpMethod.GET;
			list = ses.ListVerifiedEmailAddresses();
			Succeeded(list, "ListVerifiedEmailAddresses");
			Assert.DoesNotContain("listed@example.test", list.ResultString);
		}

		[Fact]
		public void SendSendsTheMessageText()
		{
			Licence.Load();
			EmailMessage msg = new EmailMessage("127.0.0.1", "sender@example.test", "to@example.test");
			msg.Subject = "Quarterly figures";
			msg.Body = "Numbers inside.";
			Ses ses = Client(msg);
			// The sender must be verified first, otherwise the stub rejects the send as
			// MessageRejected.
			ses.VerifyEmailAddress("sender@example.test");

			SesResponse res = ses.Send();
			Succeeded(res, "SendRawEmail");
			Assert.NotEqual(string.Empty, res.MessageId());
			string raw = host.LastRawMessage();
			Assert.Contains("Quarterly figures", raw);
			Assert.Contains("Numbers inside.", raw);
		}

		[Fact]
		public void SendEmailTextIsCountedInQuotaAndStatistics()
		{
			Ses ses = Client(null);
			// SpecifiedTime signs the local clock instead of asking the time URL.
			ses.DateTimeOption = AwsDateTimeOption.SpecifiedTime;
			ses.VerifyEmailAddress("text@example.test");
			SesResponse quota = ses.GetSendQuota();
			Succeeded(quota, "GetSendQuota");
			// The count is read rather than assumed to be zero because the fixture is shared by
			// every test in the class.
			int before = Number(quota.ResultString, "SentLast24Hours");

			string text = "From: text@example.test\r\nSubject: Raw\r\n\r\nRaw body\r\n";
			SesResponse res = ses.SendEmailText(text, new string[] { "a@example.test", "", "b@example.test" }, "text@example.test");
			Succeeded(res, "SendRawEmail");
			Assert.NotEqual(string.Empty, res.MessageId());
			Assert.Equal(text, host.LastRawMessage());

			// The empty recipient is skipped, so two destinations are counted.
			Assert.Equal(before + 2, Number(ses.GetSendQuota().ResultString, "SentLast24Hours"));
			SesResponse stats = ses.GetSendStatistics();
			Succeeded(stats, "GetSendStatistics");
			// The check is at least two, not exactly two, because other tests on the same fixture
			// may also have sent.
			Assert.True(Number(stats.ResultString, "DeliveryAttempts") >= 2);
		}

		[Fact]
		public void FetchAwsTimeReturnsTheServiceDate()
		{
			Ses ses = Client(null);
			DateTime time = DateTime.Parse(ses.FetchAwsTime()).ToUniversalTime();
			// Converted to UTC before comparing. The five-minute window allows for skew between
			// the stub's clock and the local clock.
			Assert.True(Math.Abs((time - DateTime.UtcNow).TotalMinutes) < 5);
		}

		[Fact]
		public void ServiceErrorsComeBackInTheResponse()
		{
			// An unverified sender is rejected by the service.
			SesResponse res = Client(null).SendEmailText("Subject: x\r\n\r\nx", new string[] { "a@example.test" }, "stranger@example.test");
			Assert.Null(res.ResultString);
			Assert.Contains("<Code>MessageRejected</Code>", res.ErrorString);
			Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)((WebException)res.Exception).Response).StatusCode);

			// A wrong secret gives a signature the service refuses.
			res = Client(null, "not-the-secret").GetSendQuota();
			Assert.Contains("<Code>SignatureDoesNotMatch</Code>", res.ErrorString);
			Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)((WebException)res.Exception).Response).StatusCode);

			// No answer at all: the exception is returned without error text.
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			Ses ses = Client(null);
			// With no time lookup, the only request made is the action, so the exception comes
			// from the unreachable endpoint.
			ses.DateTimeOption = AwsDateTimeOption.SpecifiedTime;
			ses.SesEndPointUrl = "http://127.0.0.1:" + port + "/";
			res = ses.GetSendQuota();
			Assert.IsType<WebException>(res.Exception);
			Assert.Null(res.ErrorString);
			Assert.Null(res.ResultString);
		}

		[Fact]
		public void BlankArgumentsAreRefused()
		{
			Ses ses = Client(null);
			Assert.Equal("emailAddress", Assert.Throws<ArgumentNullException>(() => ses.VerifyEmailAddress(" ")).ParamName);
			Assert.Equal("emailAddress", Assert.Throws<ArgumentNullException>(() => ses.DeleteVerifiedEmailAddress(null)).ParamName);
			Assert.Equal("emailMessageText", Assert.Throws<ArgumentNullException>(() => ses.SendEmailText("")).ParamName);
			// Send with no message throws as well.
			Assert.Throws<ArgumentNullException>(() => ses.Send());
		}

		/// <summary>
		/// InvokeRequired is always true, so the library has to route handlers through this object.
		/// Both Invoke and BeginInvoke run the delegate at once on the calling thread, so the
		/// handlers' effects are visible before the call returns.
		/// </summary>
		private class InlineInvoker : ISynchronizeInvoke
		{
			public bool InvokeRequired { get { return true; } }

			public IAsyncResult BeginInvoke(Delegate method, object[] args)
			{
				method.DynamicInvoke(args);
				return null;
			}

			public object EndInvoke(IAsyncResult result) { return null; }

			public object Invoke(Delegate method, object[] args) { return method.DynamicInvoke(args); }
		}

		[Fact]
		public void HandlersRunThroughSynchronizingObject()
		{
			Ses ses = Client(null);
			ses.SynchronizingObject = new InlineInvoker();
			// Nothing answers here, so the call can only succeed if the CreateWebRequest handler
			// ran and its new Url was used. The time URL does not end in "nowhere" and is left
			// alone.
			ses.SesEndPointUrl = "http://127.0.0.1:1/nowhere";
			int before = 0;
			ses.CreateWebRequest += (s, e) => { if (e.Url.EndsWith("nowhere")) e.Url = host.Url; };
			ses.BeforeWebRequest += (s, e) => before++;

			Succeeded(ses.ListVerifiedEmailAddresses(), "ListVerifiedEmailAddresses");
			// One request for the time URL, one for the action.
			Assert.Equal(2, before);
		}
	}
}

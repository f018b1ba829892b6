using System;
using System.IO;
using System.Linq;

using aspNetEmail;
using Xunit;

namespace Email.Tests
{
	public class SmtpTests : IClassFixture<SmtpHost>
	{
		private readonly SmtpHost host;

		public SmtpTests(SmtpHost host)
		{
			this.host = host;
			// The fixture is shared, so each test starts by clearing it.
			host.Clear();
			Licence.Load();
		}

		private EmailMessage NewMessage()
		{
			EmailMessage msg = new EmailMessage(host.Server);
			msg.FromAddress = "from@example.test";
			msg.To = "to@example.test";
			msg.Subject = "Hello";
			return msg;
		}

		[Fact]
		public void SendsTextMessage()
		{
			EmailMessage msg = NewMessage();
			msg.Body = "Line one\r\nLine two";
			msg.ThrowException = true;
			Assert.Equal(host.Server, msg.Server);
			Assert.True(msg.Send());
			Received r = host.Messages().Single();
			Assert.Equal("from@example.test", r.MailFrom);
			Assert.Equal(new[] { "to@example.test" }, r.RcptTos);
			Assert.Equal("Hello", r.HeaderValue("Subject"));
			Assert.Equal("Line one\r\nLine two", r.Parts.Single().Text.TrimEnd());
		}

		[Fact]
		public void ChunkedWritesSendTheLastByte()
		{
			// With two-byte chunks every odd-length command or message ends in a single byte.
			EmailMessage msg = NewMessage();
			msg.Body = "chunked";
			msg.SocketBufferLength = 2;
			// With the short timeout, a final byte that is never sent shows up as a failure within
			// 3 s.
			msg.TimeOut = 3000;
			msg.ThrowException = true;
			Assert.True(msg.Send());
			Assert.Equal("chunked", host.Messages().Single().Parts.Single().Text.TrimEnd());
		}

		[Fact]
		public void SendsHtmlAndTextToAllRecipientsWithEncodedWords()
		{
			EmailMessage msg = new EmailMessage();
			msg.Server = "127.0.0.1";
			msg.Port = host.Port;
			msg.FromAddress = "sender@example.test";
			msg.FromName = "Zoë Sender";
			msg.AddTo("one@example.test", "Jürgen One");
			msg.AddTo("two@example.test");
			msg.AddCc("cc@example.test", "Carbon Copy");
			msg.AddBcc("hidden@example.test");
			msg.CharSet = "utf-8";
			string subject = "Grüße aus Köln, a subject long enough to be folded over more than one header line";
			msg.Subject = subject;
			msg.ContentTransferEncoding = MailEncoding.Base64;
			// With Base64 the body text is given encoded, as Base64Encode makes it.
			msg.TextBodyPart = msg.Base64Encode("Grüße\r\nplain text");
			msg.HtmlBodyPart = msg.Base64Encode("<p>Grüße</p>");
			msg.AddHeader("X-Custom", "custom value");
			msg.ThrowException = true;
			Assert.True(msg.Send());

			Received r = host.Messages().Single();
			// Bcc addresses go in the envelope as RCPT TO but never appear in the headers or the
			// raw text.
			Assert.Equal(new[] { "one@example.test", "two@example.test", "cc@example.test", "hidden@example.test" }, r.RcptTos);
			// Display names are written as encoded words inside quotes, which the host leaves as they are.
			Assert.Contains("To: \"=?utf-8?Q?J=C3=BCrgen_One?=\" <one@example.test>", r.Raw);
			Assert.Contains("<two@example.test>", r.HeaderValue("To"));
			Assert.Contains("Carbon Copy", r.HeaderValue("Cc"));
			Assert.Null(r.HeaderValue("Bcc"));
			Assert.DoesNotContain("hidden@", r.Raw);
			Assert.Contains("From: \"=?utf-8?Q?Zo=C3=AB_Sender?=\" <sender@example.test>", r.Raw);
			Assert.Equal(subject, r.HeaderValue("Subject"));
			Assert.Equal("custom value", r.HeaderValue("X-Custom"));
			// Splitting on '\n' leaves the '\r' on each line, so this allows 77 characters plus
			// CR. The long subject therefore has to be folded.
			Assert.All(r.Raw.Split('\n'), line => Assert.True(line.Length <= 78, line));
			Part text = r.FirstPart("text/plain");
			Part html = r.FirstPart("text/html");
			Assert.Equal("base64", text.Encoding);
			Assert.Equal("Grüße\r\nplain text", text.Text.TrimEnd());
			Assert.Equal("<p>Grüße</p>", html.Text.TrimEnd());
		}

		[Fact]
		public void QuotedPrintableBodiesDecodeToTheText()
		{
			// The body holds an '=', overlong lines, non-ASCII text, a trailing space, a leading
			// dot and no final line break, each of which quoted-printable must handle.
			string body = "a=b " + new string('x', 100) + " ümlaut€\r\ntrailing space \r\n.leading dot\r\n" + new string('y', 200) + "\r\nend";
			foreach (MailEncoding mode in new[] { MailEncoding.QuotedPrintable, MailEncoding.QuotedPrintableRelaxed, MailEncoding.QuotedPrintableMinimal })
			{
				host.Clear();
				EmailMessage msg = NewMessage();
				msg.CharSet = "utf-8";
				msg.ContentTransferEncoding = mode;
				msg.Body = body;
				msg.ThrowException = true;
				Assert.True(msg.Send());
				Received r = host.Messages().Single();
				Part part = r.Parts.Single();
				Assert.Equal("quoted-printable", part.Encoding);
				// Only line breaks are trimmed, so spaces and dots must decode exactly.
				Assert.Equal(body, part.Text.TrimEnd('\r', '\n'));
				// Minimal mode may write lines up to 998 characters plus CR; the other modes are
				// held to 76 plus CR.
				Assert.All(r.Raw.Split('\n'), line => Assert.True(line.Length <= (mode == MailEncoding.QuotedPrintableMinimal ? 999 : 77), line));
			}
		}

		[Fact]
		public void StaticSendAndSendHtml()
		{
			// Each static call sends one message, so r[0] and r[1] follow call order.
			Assert.True(EmailMessage.Send("a@example.test", "b@example.test", "Static", "static body", host.Server));
			Assert.True(EmailMessage.SendHtml("a@example.test", "b@example.test", "Html", "<b>bold</b>", host.Server));
			Received[] r = host.Messages();
			Assert.Equal(2, r.Length);
			Assert.Equal("static body", r[0].FirstPart("text/plain").Text.TrimEnd());
			Assert.Equal("<b>bold</b>", r[1].FirstPart("text/html").Text.TrimEnd());
			Assert.Equal(new[] { "b@example.test" }, r[1].RcptTos);
		}

		[Fact]
		public void SaveToFileWritesWhatToStringGives()
		{
			EmailMessage msg = NewMessage();
			// A fixed Message-ID makes the saved file and ToString produce the same text.
			msg.MessageId = "<fixed@example.test>";
			msg.Body = "first\r\n.dot line\r\nlast";
			string path = Path.GetTempFileName();
			try
			{
				Assert.True(msg.SaveToFile(path, true));
				string saved = File.ReadAllText(path);
				// The saved file matches ToString(false) and keeps ".dot line" as written.
				// ToString() doubles the leading dot.
				Assert.Equal(msg.ToString(false), saved);
				Assert.Contains("\r\n.dot line\r\n", saved);
				Assert.Contains("\r\n..dot line\r\n", msg.ToString());
				Assert.Contains("Subject: Hello\r\n", saved);

				// A message without a sender fails validation and is not written.
				File.Delete(path);
				msg.FromAddress = null;
				msg.ThrowException = false;
				Assert.False(msg.SaveToFile(path, true));
				Assert.False(File.Exists(path));
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void NoRecipientFailsOrThrows()
		{
			EmailMessage msg = NewMessage();
			msg.To = null;
			msg.Body = "body";
			msg.ThrowException = false;
			Assert.False(msg.Send());
			Assert.IsType<EmailException>(msg.LastException());
			msg.ThrowException = true;
			Assert.Throws<EmailException>(() => msg.Send());
			// Nothing reached the server in either case.
			Assert.Empty(host.Messages());
		}

		[Fact]
		public void RefusedRecipientFailsUnlessIgnored()
		{
			using (SmtpHost refusing = SmtpHost.Start("--refuse", "bad@example.test"))
			{
				EmailMessage msg = new EmailMessage(refusing.Server);
				msg.FromAddress = "from@example.test";
				msg.AddTo("good@example.test");
				msg.AddTo("bad@example.test");
				msg.Body = "body";
				msg.ThrowException = false;
				Assert.False(msg.Send());
				// The message of the stored exception carries the server's 550 reply.
				Assert.Contains("550", msg.LastException().Message);
				msg.ThrowException = true;
				Assert.Throws<SmtpProtocolException>(() => msg.Send());
				// One refused recipient stops the whole message, including the accepted one.
				Assert.Empty(refusing.Messages());

				msg.IgnoreRecipientErrors = true;
				// The refused recipient is dropped and the message goes to the rest.
				Assert.True(msg.Send());
				Assert.Equal(new[] { "good@example.test" }, refusing.Messages().Single().RcptTos);
			}
		}

		[Fact]
		public void LogBodyDecidesWhetherTheDataIsLogged()
		{
			foreach (bool logBody in new[] { true, false })
			{
				EmailMessage msg = NewMessage();
				msg.Body = "secret body text";
				msg.Logging = true;
				msg.LogInMemory = true;
				msg.LogBody = logBody;
				Assert.True(msg.Send());
				Assert.Contains("MAIL FROM:<from@example.test>", msg.GetLog());
				// The body appears in the log exactly when LogBody is set.
				Assert.Equal(logBody, msg.GetLog().Contains("secret body text"));
			}
		}
	}
}

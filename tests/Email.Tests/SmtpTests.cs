using System;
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
			host.Clear();
			Licence.Load();
		}

		[Fact]
		public void SendsTextMessage()
		{
			EmailMessage msg = new EmailMessage(host.Server);
			msg.FromAddress = "from@example.test";
			msg.To = "to@example.test";
			msg.Subject = "Hello";
			msg.Body = "Line one\r\nLine two";
			msg.ThrowException = true;
			Assert.True(msg.Send());
			Received r = host.Messages().Single();
			Assert.Equal("from@example.test", r.MailFrom);
			Assert.Equal(new[] { "to@example.test" }, r.RcptTos);
			Assert.Equal("Hello", r.HeaderValue("Subject"));
			Assert.Equal("Line one\r\nLine two", r.Parts[0].Text.TrimEnd());
		}
	}
}

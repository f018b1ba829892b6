using System;
using System.Linq;
using System.Text;

using aspNetEmail;
using Xunit;

namespace Email.Tests
{
	public class AuthTests
	{
		public AuthTests()
		{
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
			using (SmtpHost host = SmtpHost.Start("--auth", "user", password))
			{
				Assert.True(LoginMessage(host, mechanism, password).Send());
				Assert.Equal(name, host.Messages().Single().Auth);

				SmtpProtocolException refused = Assert.Throws<SmtpProtocolException>(() => LoginMessage(host, mechanism, password + "x").Send());
				Assert.Equal("535", refused.ActualReplyCode);
				Assert.Single(host.Messages());
			}
		}
	}
}

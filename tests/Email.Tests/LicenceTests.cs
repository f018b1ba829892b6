using System;
using System.IO;

using aspNetEmail;
using aspNetEmail.Aws;
using Xunit;

namespace Email.Tests
{
	public class LicenceTests
	{
		[Fact]
		public void WithoutLicenceConstructionIsRefused()
		{
			EmailMessage.UnloadLicense();
			// Each is refused by the licence check itself.
			foreach (Action make in new Action[] { () => new EmailMessage(), () => new Ses(), () => new HtmlUtility(), () => new EmailLicense().CreateEmailMessage() })
				Assert.Contains("ValidateLicense", Assert.ThrowsAny<Exception>(make).StackTrace);
		}

		[Fact]
		public void MadeUpLicencesAreRefused()
		{
			EmailMessage.UnloadLicense();
			string path = Path.GetTempFileName();
			File.WriteAllText(path, "<license><name>someone</name><expires>2999-01-01</expires></license>");
			try
			{
				Assert.ThrowsAny<Exception>(() => new EmailLicense().LoadLicenseFile(path));
				Assert.ThrowsAny<Exception>(() => new EmailLicense().LoadLicenseFile(""));
				Assert.ThrowsAny<Exception>(() => new EmailLicense().LoadLicenseString(File.ReadAllText(path)));
				EmailMessage.LoadLicenseResource();
				Assert.Null(EmailMessage.SharedMimeHelper);
				Assert.ThrowsAny<Exception>(() => EmailMessage.LoadLicenseResource("madeup.lic"));
				Assert.Null(EmailMessage.SharedMimeHelper);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void LoadedHeaderGivesExpiryAndUnloadBringsCheckBack()
		{
			DateTime expires = new DateTime(2999, 3, 4);
			Licence.Load(expires);
			Assert.Equal("2999-03-04", new EmailMessage().ExpirationDate());

			Licence.Load(DateTime.Now.AddDays(-1));
			Assert.ThrowsAny<Exception>(() => new EmailMessage());

			Licence.Load();
			new EmailMessage();
			EmailMessage.UnloadLicense();
			Assert.ThrowsAny<Exception>(() => new EmailMessage());
		}
	}
}

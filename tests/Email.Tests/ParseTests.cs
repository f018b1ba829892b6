using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using aspNetEmail;
using Xunit;

namespace Email.Tests
{
	public class ParseTests
	{
		// Text + HTML alternative inside related (with an inline image) inside mixed (with an
		// attachment); QP text, base64 HTML, encoded-word and folded headers.
		const string Mixed =
			"From: =?iso-8859-1?Q?J=F6rg_Doe?= <jorg@example.com>\r\n" +
			"To: Ann <ann@example.com>, \"Smith, Bob\"\r\n <bob@example.com>\r\n" +
			"Cc: carl@example.com\r\n" +
			"Subject: =?utf-8?B?R3LDvMOfZQ==?= and\r\n more text\r\n" +
			"Date: Mon, 02 Jan 2006 15:04:05 -0700\r\n" +
			"MIME-Version: 1.0\r\n" +
			"Content-Type: multipart/mixed;\r\n\tboundary=\"outer\"\r\n" +
			"\r\n" +
			"This is a multi-part message.\r\n" +
			"--outer\r\n" +
			"Content-Type: multipart/related; boundary=\"rel\"\r\n" +
			"\r\n" +
			"--rel\r\n" +
			"Content-Type: multipart/alternative; boundary=\"alt\"\r\n" +
			"\r\n" +
			"--alt\r\n" +
			"Content-Type: text/plain; charset=utf-8\r\n" +
			"Content-Transfer-Encoding: quoted-printable\r\n" +
			"\r\n" +
			"Caf=C3=A9 soft=\r\nbreak\r\n" +
			"second line\r\n" +
			"--alt\r\n" +
			"Content-Type: text/html; charset=utf-8\r\n" +
			"Content-Transfer-Encoding: base64\r\n" +
			"\r\n" +
			"PHA+Q2Fmw6kgPGltZyBzcmM9ImNp\r\nZDppbWcxIj48L3A+\r\n" +
			"--alt--\r\n" +
			"--rel\r\n" +
			"Content-Type: image/png\r\n" +
			"Content-Transfer-Encoding: base64\r\n" +
			"Content-ID: <img1>\r\n" +
			"\r\n" +
			"iVBORw==\r\n" +
			"--rel--\r\n" +
			"--outer\r\n" +
			"Content-Type: application/octet-stream; name=\"data.bin\"\r\n" +
			"Content-Transfer-Encoding: base64\r\n" +
			"Content-Disposition: attachment; filename=\"data.bin\"\r\n" +
			"\r\n" +
			"AAECAw==\r\n" +
			"--outer--\r\n" +
			"epilogue\r\n";

		static string Temp(string text)
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, text);
			return path;
		}

		static void AssertMixed(EmailMessage m)
		{
			Assert.Equal("Jörg Doe", m.FromName);
			Assert.Equal("jorg@example.com", m.FromAddress);
			Assert.Equal("Ann", m.ToRecipients["ann@example.com"]);
			Assert.Equal("Smith, Bob", m.ToRecipients["bob@example.com"]);
			Assert.Equal(2, m.ToRecipients.Count);
			Assert.Equal("carl@example.com", m.Cc);
			Assert.Equal("Grüße and more text", m.Subject);
			Assert.Equal("Mon, 02 Jan 2006 15:04:05 -0700", m.Date);
			Assert.Equal("Café softbreak\r\nsecond line", m.TextBodyPart);
			Assert.Equal("<p>Café <img src=\"cid:img1\"></p>", m.HtmlBodyPart);

			Assert.Single(m.Attachments);
			Attachment att = (Attachment)m.Attachments[0];
			Assert.Equal("data.bin", att.Name);
			Assert.Equal("data.bin", att.FileName);
			Assert.Equal(new byte[] { 0, 1, 2, 3 }, att.Data);

			Assert.Single(m.EmbeddedObjects);
			EmbeddedObject img = (EmbeddedObject)m.EmbeddedObjects[0];
			Assert.Equal("img1", img.ContentID);
			Assert.Equal("image/png", img.ContentType);
			Assert.Equal(new byte[] { 137, 80, 78, 71 }, Convert.FromBase64String(img.Contents));
		}

		[Fact]
		public void ParsesNestedMultipartFromStringBytesStreamAndFile()
		{
			Licence.Load();
			AssertMixed(EmailMessage.Parse(Mixed));
			AssertMixed(EmailMessage.ParseBinary(Encoding.UTF8.GetBytes(Mixed), Encoding.UTF8));

			MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes(Mixed));
			AssertMixed(EmailMessage.ParseStream(stream));
			Assert.True(stream.CanRead);

			string path = Temp(Mixed);
			try
			{
				AssertMixed(EmailMessage.ParseFile(path));
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void SinglePartBodiesAndHeaderOnlyInput()
		{
			Licence.Load();
			EmailMessage qp = EmailMessage.Parse(
				"From: a@example.com\r\nSubject: plain\r\nContent-Type: text/plain; charset=iso-8859-1\r\n" +
				"Content-Transfer-Encoding: quoted-printable\r\n\r\nna=EFve =3D ok\r\nline two\r\n");
			Assert.Equal(MailFormat.Text, qp.BodyFormat);
			Assert.Equal("naïve = ok\r\nline two", qp.Body);

			// A base64 single part keeps the encoded text and the encoding (EmailMessage docs).
			EmailMessage b64 = EmailMessage.Parse(
				"From: a@example.com\r\nContent-Type: text/html\r\nContent-Transfer-Encoding: base64\r\n\r\nPGI+aGk8L2I+\r\n");
			Assert.Equal(MailFormat.Html, b64.BodyFormat);
			Assert.Equal(MailEncoding.Base64, b64.ContentTransferEncoding);
			Assert.Equal("PGI+aGk8L2I+", b64.Body);

			EmailMessage headers = EmailMessage.Parse("From: a@example.com\r\nTo: b@example.com; c@example.com\r\nSubject: only headers");
			Assert.Equal("only headers", headers.Subject);
			Assert.Equal("a@example.com", headers.FromAddress);
		}

		[Fact]
		public void UuencodedBlockBecomesAttachment()
		{
			Licence.Load();
			string raw = "From: a@example.com\r\nSubject: uu\r\nContent-Type: text/plain\r\n\r\n" +
				"Before\r\n" +
				"Content-Type: application; name=\"abcd.txt\"\r\n" +
				"Content-ID: <uu1>\r\n" +
				"\r\n" +
				"$04)#1```\r\n" +
				"--_end\r\n" +
				"After\r\n";

			EmailMessage plain = EmailMessage.Parse(raw, null, true, false);
			Assert.Null(plain.Attachments);

			EmailMessage m = EmailMessage.Parse(raw, null, true, true);
			Assert.Single(m.Attachments);
			Attachment att = (Attachment)m.Attachments[0];
			Assert.Equal("abcd.txt", att.Name);
			Assert.Equal("ABCD", Encoding.ASCII.GetString(att.Data));
			Assert.Equal("Before\nAfter\n", m.Body);
		}

		[Fact]
		public void MalformedMessages()
		{
			Licence.Load();
			string raw = "From: a@example.com\r\nSubject: bad\r\nContent-Type: text/plain; charset=no-such-charset\r\n" +
				"Content-Transfer-Encoding: quoted-printable\r\n\r\nbody=20text\r\n";

			Assert.Throws<EmailParseException>(() => EmailMessage.Parse(raw, null, true));

			EmailMessage m = EmailMessage.Parse(raw, null, false);
			Assert.Equal("bad", m.Subject);
			Assert.Null(m.Body);

			// An inner multipart without its closing boundary ends at the outer boundary.
			m = EmailMessage.Parse("From: a@example.com\r\nContent-Type: multipart/mixed; boundary=\"o\"\r\n\r\n" +
				"--o\r\nContent-Type: multipart/alternative; boundary=\"a\"\r\n\r\n--a\r\nContent-Type: text/plain\r\n\r\ntext\r\n" +
				"--o\r\nContent-Type: application/octet-stream; name=\"x.bin\"\r\nContent-Disposition: attachment\r\n" +
				"Content-Transfer-Encoding: base64\r\n\r\nAAEC\r\n--o--\r\n");
			Assert.Equal("text", m.TextBodyPart);
			Assert.Equal(new byte[] { 0, 1, 2 }, ((Attachment)m.Attachments[0]).Data);
		}

		static int Count(string text, string what)
		{
			return Regex.Matches(text, Regex.Escape(what)).Count;
		}

		[Fact]
		public void ForwardQuotesOriginalOrAttachesIt()
		{
			Licence.Load();
			string path = Temp(Mixed);
			try
			{
				ForwardEmail[] loaded = { new ForwardEmail(), new ForwardEmail(), new ForwardEmail(), new ForwardEmail() };
				loaded[0].LoadString(Mixed);
				loaded[1].LoadBinary(Encoding.UTF8.GetBytes(Mixed));
				loaded[2].LoadStream(new MemoryStream(Encoding.UTF8.GetBytes(Mixed)));
				loaded[3].LoadFile(path);

				foreach (ForwardEmail fw in loaded)
				{
					fw.BodyText("See below.\r\n");
					fw.SignatureText("-- Ann\r\n");
					EmailMessage m = fw.ToEmailMessage();

					Assert.Equal("FW:Grüße and more text", m.Subject);
					string text = m.TextBodyPart;
					Assert.StartsWith("See below.\r\n-- Ann\r\n" + fw.OriginalMessageBoundary + "-----Original Message-----", text);
					Assert.Contains("> Café softbreak\r\n> second line", text);
					Assert.StartsWith("<p>See below.\r\n<p><p>-- Ann\r\n<p>", m.HtmlBodyPart);
					Assert.Contains("<p>Café <img src=\"cid:img1\"></p>", m.HtmlBodyPart);
					Assert.Single(m.Attachments);
					Assert.Single(m.EmbeddedObjects);
				}
			}
			finally
			{
				File.Delete(path);
			}

			// The HTML header is one table of whole rows, with or without To recipients.
			foreach (string to in new string[] { "To: b@example.com\r\n", "" })
			{
				ForwardEmail fw = new ForwardEmail();
				fw.LoadString("From: a@example.com\r\n" + to + "Subject: s\r\nDate: Mon, 02 Jan 2006 15:04:05 -0700\r\nContent-Type: text/html\r\n\r\n<b>hi</b>\r\n");
				fw.Render();
				string header = fw.OriginalHtmlTextHeader();
				Assert.Equal(Count(header, "<tr"), Count(header, "</tr>"));
				Assert.Equal(Count(header, "<td"), Count(header, "</td>"));
				Assert.Equal(5, Count(header, "</tr>"));
				Assert.Contains("Monday, 02 January 2006 15:04:05", header);
				Assert.Contains("<b>hi</b>", fw.FormattedMessage.Body);
			}

			// A Base64 HTML original is decoded before its tags are stripped for the text quote.
			ForwardEmail html = new ForwardEmail();
			html.LoadString("From: a@example.com\r\nSubject: s\r\nContent-Type: text/html\r\nContent-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(Encoding.UTF8.GetBytes("<b>hi</b>")) + "\r\n");
			html.Render();
			string quote = html.OriginalPlainTextFormatted();
			Assert.Contains("hi", quote);
			Assert.DoesNotContain("<b>", quote);

			ForwardEmail asAttachment = new ForwardEmail();
			asAttachment.LoadString(Mixed);
			asAttachment.SendAsAttachment = true;
			EmailMessage forwarded = asAttachment.ToEmailMessage();
			Assert.Single(forwarded.Attachments);
			Assert.Null(forwarded.EmbeddedObjects);
			EmailMessage inner = EmailMessage.ParseBinary(((Attachment)forwarded.Attachments[0]).Data);
			Assert.Equal("Grüße and more text", inner.Subject);
		}

		[Fact]
		public void ReplyGoesToSenderOrToAll()
		{
			Licence.Load();
			ReplyEmail reply = new ReplyEmail();
			reply.LoadString(Mixed);
			EmailMessage m = reply.ToEmailMessage();
			Assert.Equal("Re: Grüße and more text", m.Subject);
			Assert.Equal("jorg@example.com", m.To);
			Assert.Null(m.Cc);

			ReplyEmail all = new ReplyEmail();
			all.LoadString(Mixed);
			all.ReplyToAll = true;
			all.FormattedMessage = new EmailMessage();
			all.FormattedMessage.To = "boss@example.com";
			all.FormattedMessage.Cc = "audit@example.com";
			m = all.ToEmailMessage();
			Assert.Equal(4, m.ToRecipients.Count);
			foreach (string to in new string[] { "boss@example.com", "ann@example.com", "bob@example.com", "jorg@example.com" })
			{
				Assert.NotNull(m.ToRecipients[to]);
			}
			Assert.Equal(2, m.CcRecipients.Count);
			Assert.NotNull(m.CcRecipients["carl@example.com"]);
		}

		[Fact]
		public void SavedMessageParsesBack()
		{
			Licence.Load();
			EmailMessage m = new EmailMessage();
			m.FromAddress = "jorg@example.com";
			m.FromName = "Jörg Doe";
			m.AddTo("ann@example.com", "Ann");
			m.AddCc("carl@example.com");
			m.Subject = "Grüße";
			m.CharSet = "utf-8";
			m.TextBodyPart = "Café\r\nline two";
			m.HtmlBodyPart = "<p>Café</p>";
			Attachment att = new Attachment();
			att.Name = "data.bin";
			att.Data = new byte[] { 0, 1, 2, 250 };
			m.AddAttachment(att);

			string path = Path.GetTempFileName();
			try
			{
				Assert.True(m.SaveToFile(path, true));
				EmailMessage back = EmailMessage.ParseFile(path, Encoding.UTF8);
				Assert.Equal("Jörg Doe", back.FromName);
				Assert.Equal("jorg@example.com", back.FromAddress);
				Assert.Equal("Ann", back.ToRecipients["ann@example.com"]);
				Assert.Equal("carl@example.com", back.Cc);
				Assert.Equal("Grüße", back.Subject);
				Assert.Equal("Café\r\nline two", back.TextBodyPart.TrimEnd());
				Assert.Equal("<p>Café</p>", back.HtmlBodyPart.TrimEnd());
				Assert.Single(back.Attachments);
				Assert.Equal("data.bin", ((Attachment)back.Attachments[0]).Name);
				Assert.Equal(att.Data, ((Attachment)back.Attachments[0]).Data);
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}

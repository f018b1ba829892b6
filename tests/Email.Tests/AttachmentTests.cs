using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using aspNetEmail;
using aspNetEmail.vCardWriter;
using Xunit;

namespace Email.Tests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own folder and a cleared
	/// server.
	/// </summary>
	public class AttachmentTests : IClassFixture<SmtpHost>, IDisposable
	{
		private readonly SmtpHost host;
		/// <summary>
		/// A unique folder keeps parallel or repeated runs apart.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "att-" + Guid.NewGuid().ToString("N"));

		public AttachmentTests(SmtpHost host)
		{
			this.host = host;
			host.Clear();
			Directory.CreateDirectory(dir);
			// The licence is loaded before any message is built.
			Licence.Load();
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private EmailMessage Message()
		{
			EmailMessage msg = new EmailMessage(host.Server);
			msg.FromAddress = "from@example.test";
			msg.To = "to@example.test";
			msg.Subject = "Attachments";
			msg.Body = "See attached.";
			msg.ThrowException = true;
			return msg;
		}

		private Received Send(EmailMessage msg)
		{
			host.Clear();
			Assert.True(msg.Send());
			return host.Messages().Single();
		}

		/// <summary>A file of random bytes (every byte value, so base64 must be exact).</summary>
		private string File(string relative, int length)
		{
			string path = Path.Combine(dir, relative);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			byte[] data = new byte[length];
			// The length seeds the generator, so two files of equal length hold the same bytes.
			new Random(length).NextBytes(data);
			System.IO.File.WriteAllBytes(path, data);
			return path;
		}

		private static byte[] Data(Received r, string fileName)
		{
			Part p = r.Parts.Single(x => x.FileName == fileName);
			// Base64 parts are compared as decoded bytes; text parts are compared as their UTF-8
			// bytes.
			return p.Data != null ? Convert.FromBase64String(p.Data) : Encoding.UTF8.GetBytes(p.Text);
		}

		/// <summary>The header block of the part whose headers contain the marker.</summary>
		private static string Head(string raw, string marker)
		{
			int at = raw.IndexOf(marker);
			Assert.True(at >= 0, marker);
			// The head runs from the boundary line before the marker to the blank line after it,
			// so the marker must be in the part's headers.
			int start = raw.LastIndexOf("\r\n--", at);
			return raw.Substring(start, raw.IndexOf("\r\n\r\n", at) - start);
		}

		/// <summary>The base64 body of the part whose headers contain the marker.</summary>
		private static byte[] Body(string raw, string marker)
		{
			int start = raw.IndexOf("\r\n\r\n", raw.IndexOf(marker)) + 4;
			// Convert.FromBase64String skips the CRLF breaks, so the whole wrapped body decodes in
			// one call.
			return Convert.FromBase64String(raw.Substring(start, raw.IndexOf("\r\n--", start) - start));
		}

		[Fact]
		public void FilesAndFoldersArriveByteForByte()
		{
			string single = File("single.bin", 5000);
			File("tree/a.png", 77);
			File("tree/sub/b.pdf", 1);
			// A zero-byte file must still arrive, as an empty part.
			File("tree/sub/deeper/c.txt", 0);

			EmailMessage msg = Message();
			Assert.True(msg.AddAttachment(single));
			// With recursion, files two levels down are attached too.
			msg.AddAttachment(Path.Combine(dir, "tree"), true);
			Received r = Send(msg);
			Assert.Equal(System.IO.File.ReadAllBytes(single), Data(r, "single.bin"));
			Assert.Equal(System.IO.File.ReadAllBytes(Path.Combine(dir, "tree/a.png")), Data(r, "a.png"));
			Assert.Equal(System.IO.File.ReadAllBytes(Path.Combine(dir, "tree/sub/b.pdf")), Data(r, "b.pdf"));
			Assert.Empty(Data(r, "c.txt"));
			Assert.Equal("image/png", r.Parts.Single(p => p.FileName == "a.png").Type);
			Assert.Contains("name=\"b.pdf\"", Head(r.Raw, "b.pdf"));

			// Without recursion only the folder's own files are attached.
			msg = Message();
			msg.AddAttachment(Path.Combine(dir, "tree"), false);
			Assert.Equal(new[] { "a.png" }, Send(msg).Parts.Where(p => p.FileName != null).Select(p => p.FileName));
		}

		[Fact]
		public void BuiltAttachmentsCarryTheirSourceAndHeaders()
		{
			byte[] bytes = System.IO.File.ReadAllBytes(File("bytes.bin", 300));
			string text = "Line one\r\n.dot line\r\n" + new string('x', 100) + " = caf\u00e9";
			string onDisk = File("streamed.dat", 4096);
			byte[] streamed = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();

			EmailMessage msg = Message();
			msg.CharSet = "utf-8";
			Attachment data = new Attachment { Name = "data.bin", FileName = "data-file.bin", ContentType = "application/x-test", ContentDisposition = "inline", Data = bytes };
			Attachment contents = new Attachment { Name = "notes.txt", Contents = text, ContentTransferEncoding = MailEncoding.QuotedPrintable };
			Attachment path = new Attachment { SourceFileSystemPath = onDisk };
			Attachment stream = new Attachment { FileName = "stream.bin", SourceStream = new MemoryStream(streamed) };
			Assert.True(msg.AddAttachment(data));
			Assert.True(msg.AddAttachment(contents));
			Assert.True(msg.AddAttachment(path));
			Assert.True(msg.AddAttachment(stream));
			// With ThrowException true, Contents without a name throws instead of returning false.
			Assert.Throws<EmailException>(() => msg.AddAttachment(new Attachment { Contents = "no name" }));
			Received r = Send(msg);

			Assert.Equal(bytes, Data(r, "data-file.bin"));
			string head = Head(r.Raw, "data-file.bin");
			Assert.Contains("Content-Type: application/x-test;", head);
			Assert.Contains("name=\"data.bin\"", head);
			Assert.Contains("inline; filename=\"data-file.bin\"", head);
			Assert.Contains("Content-Transfer-Encoding: base64", head);

			Part qp = r.Parts.Single(p => p.FileName == "notes.txt");
			Assert.Equal("quoted-printable", qp.Encoding);
			Assert.Equal("text/plain", qp.Type);
			Assert.Equal("utf-8", qp.Charset);
			// The quoted-printable part comes back with one trailing CRLF added.
			Assert.Equal(text + "\r\n", qp.Text);
			Assert.Contains("attachment; filename=\"notes.txt\"", Head(r.Raw, "notes.txt"));

			// A path alone names the part after its file.
			Assert.Equal(System.IO.File.ReadAllBytes(onDisk), Data(r, "streamed.dat"));
			Assert.Contains("name=\"streamed.dat\"", Head(r.Raw, "streamed.dat"));
			Assert.Equal(streamed, Data(r, "stream.bin"));
			// A second write reads the stream from its start again.
			Assert.Equal(streamed, Data(Send(msg), "stream.bin"));

			// The XML round trip keeps every attachment but the caller's stream.
			MemoryStream xml = new MemoryStream();
			msg.Serialize(xml);
			xml.Position = 0;
			Attachment[] back = EmailMessage.DeSerialize(xml).Attachments.Cast<Attachment>().ToArray();
			Assert.Equal(bytes, back[0].Data);
			Assert.Equal("inline", back[0].ContentDisposition);
			Assert.Equal(text.Replace("\r\n", "\n"), back[1].Contents);  // XML reading normalises line ends
			Assert.Equal(onDisk, back[2].SourceFileSystemPath);
			// A caller's stream cannot be written to XML, so it comes back null.
			Assert.Null(back[3].SourceStream);

			msg.ClearAttachments();
			Assert.DoesNotContain(Send(msg).Parts, p => p.FileName != null);
		}

		[Fact]
		public void EmbeddedObjectsAreRelatedPartsReferencedByCid()
		{
			string png = File("logo.png", 700);
			string gif = File("icon.gif", 90);
			string jpg = File("photo.jpg", 64);
			byte[] raw = { 1, 2, 3, 250 };

			EmailMessage msg = Message();
			msg.Body = "<img src=\"cid:logo\"><img src=\"cid:icon\"><img src=\"cid:raw\"><img src=\"cid:photo\"><img src=\"cid:parsed\">";
			Assert.True(msg.EmbedImage("logo", png));
			Assert.True(msg.EmbedObject("icon", gif));
			EmbeddedObject built = new EmbeddedObject("raw.bin", raw, null, "application/octet-stream");
			built.ContentID = "raw";
			Assert.True(msg.EmbedObject(built));
			EmbeddedObject loaded = new EmbeddedObject();
			loaded.Load(jpg, true);
			loaded.ContentID = "photo";
			loaded.Name = "photo.jpg";
			Assert.True(msg.EmbedObject(loaded));
			Assert.True(msg.EmbedObject(EmbeddedObject.ParseFile("parsed", gif)));
			Received r = Send(msg);

			Assert.Matches("multipart/related", r.Raw);
			Assert.Equal("text/html", r.Parts[0].Type);
			Assert.Contains("cid:logo", r.Parts[0].Text);
			// Parts follow the embedding order, after the HTML part at index 0.
			Assert.Equal(new[] { "image/png", "image/gif", "application/octet-stream", "image/jpeg", "image/gif" }, r.Parts.Skip(1).Select(p => p.Type));
			Assert.Equal(System.IO.File.ReadAllBytes(png), Convert.FromBase64String(r.Parts[1].Data));
			Assert.Equal(System.IO.File.ReadAllBytes(gif), Convert.FromBase64String(r.Parts[2].Data));
			Assert.Equal(raw, Convert.FromBase64String(r.Parts[3].Data));
			Assert.Equal(System.IO.File.ReadAllBytes(jpg), Convert.FromBase64String(r.Parts[4].Data));
			Assert.Equal(System.IO.File.ReadAllBytes(gif), Convert.FromBase64String(r.Parts[5].Data));
			foreach (string cid in new[] { "logo", "icon", "raw", "photo", "parsed" })
				Assert.Contains("Content-Id: <" + cid + ">", r.Raw);

			Assert.True(msg.ClearEmbeddedObjects());
			Assert.DoesNotContain("Content-Id:", Send(msg).Raw);
		}

		[Fact]
		public void ImagesLoadFromUrls()
		{
			byte[] png = System.IO.File.ReadAllBytes(File("web/logo.png", 500));
			using (HttpHost web = new HttpHost(Path.Combine(dir, "web")))
			{
				EmailMessage msg = Message();
				msg.Body = "<img src=\"cid:url\"><img src=\"cid:loaded\">";
				Assert.True(msg.EmbedImage("url", web.Url("logo.png")));
				EmbeddedObject loaded = new EmbeddedObject();
				loaded.Load(web.Url("logo.png"), true);
				loaded.ContentID = "loaded";
				Assert.True(msg.EmbedObject(loaded));
				// This is turned off so the missing URL returns false instead of throwing.
				msg.ThrowException = false;
				Assert.False(msg.EmbedImage("gone", web.Url("gone.png")));
				Received r = Send(msg);

				// The failed embed added no part, so only the two loaded images follow the HTML.
				Assert.Equal(new[] { "image/png", "image/png" }, r.Parts.Skip(1).Select(p => p.Type));
				Assert.Equal(png, Convert.FromBase64String(r.Parts[1].Data));
				Assert.Equal(png, Convert.FromBase64String(r.Parts[2].Data));
				Assert.Contains("name=\"logo.png\"", Head(r.Raw, "Content-Id: <url>"));
				Assert.Contains("Content-Id: <loaded>", r.Raw);
			}
		}

		[Fact]
		public void InlineHtmlAttachmentBecomesTheArchivePage()
		{
			// The page arrives as an inline attachment, so MhtUtility turns it into the HTML body
			// and resolves the image against the page's own Content-Location.
			string page = Convert.ToBase64String(Encoding.UTF8.GetBytes("<html><body><img src=\"img/logo.gif\"><p>caf\u00e9</p></body></html>"));
			string archive = "Subject: Page\r\nMIME-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"B\"\r\n\r\n"
				+ "--B\r\nContent-Type: text/html\r\nContent-Disposition: inline; filename=\"page.html\"\r\nContent-Transfer-Encoding: base64\r\n"
				+ "Content-Location: http://site.test/dir/page.html\r\n\r\n" + page + "\r\n--B\r\n"
				+ "Content-Type: image/gif\r\nContent-Transfer-Encoding: base64\r\nContent-Location: http://site.test/dir/img/logo.gif\r\n\r\nR0lGODlh\r\n--B--\r\n";
			MhtUtility mht = new MhtUtility();
			mht.Encoding = Encoding.UTF8;
			mht.EmbedImageOption = EmbedImageOption.ContentId;
			mht.LoadString(archive);
			EmailMessage message = mht.ToEmailMessage();
			EmbeddedObject logo = (EmbeddedObject)Assert.Single(message.EmbeddedObjects);
			// MimeBodyParts[1] is the HTML part after the image src was rewritten to the cid.
			Assert.Equal("<html><body><img src=\"cid:" + logo.ContentID + "\"><p>caf\u00e9</p></body></html>", ((MimeBodyPart)message.MimeBodyParts[1]).Body);
		}

		[Fact]
		public void EachMergedRowCarriesItsOwnFile()
		{
			string spool = Path.Combine(dir, "spool");
			Directory.CreateDirectory(spool);
			System.Data.DataTable table = new System.Data.DataTable();
			table.Columns.Add("Email");
			table.Columns.Add("File");
			table.Rows.Add("one@example.test", File("rows/one.bin", 40));
			table.Rows.Add("two@example.test", File("rows/two.pdf", 90));
			table.Rows.Add("three@example.test", Path.Combine(dir, "rows/missing.bin"));

			EmailMessage msg = Message();
			msg.To = "##Email##";
			// DoNotSend means a row whose file cannot be loaded is skipped, not sent without it.
			msg.AddAttachment("##File##", AttachmentMMBehavior.DoNotSend);
			msg.SendMailMergeToIMailQueue(table, spool);
			// Rows 0 and 1 each carry their own file; the row whose file is missing is not written.
			string[] written = Directory.GetFiles(spool, "D*").OrderBy(f => f).Select(f => System.IO.File.ReadAllText(f)).ToArray();
			// There are three rows, but only two spool files, because the missing file drops the
			// third row.
			Assert.Equal(2, written.Length);
			Assert.Equal(System.IO.File.ReadAllBytes(Path.Combine(dir, "rows/one.bin")), Body(written[0], "filename=\"one.bin\""));
			Assert.Equal(System.IO.File.ReadAllBytes(Path.Combine(dir, "rows/two.pdf")), Body(written[1], "filename=\"two.pdf\""));
			Assert.Contains("Content-Type: application/pdf;", written[1]);
			// Row 1 does not carry row 0's file, so each row starts from the restored template.
			Assert.DoesNotContain("one.bin", written[1]);
		}

		[Fact]
		public void vCardsAreAddedAndCleared()
		{
			EmailMessage msg = Message();
			msg.AddvCard(new vCard());
			msg.AddAttachment(File("keep.bin", 10));
			msg.AddAttachment(new Attachment { Name = "plain.txt", Contents = "kept by ClearvCards" });
			Received r = Send(msg);
			Part card = r.Parts.Single(p => p.FileName == "vCard.vcf");
			Assert.Equal("text/x-vcard", card.Type);
			Assert.StartsWith("BEGIN:VCARD\r\n", card.Text);
			Assert.Contains("END:VCARD", card.Text);

			// The name matches regardless of case, so only the vCard goes and two attachments
			// remain.
			msg.ClearvCard("VCARD.VCF");
			Assert.Equal(2, msg.Attachments.Count);
			msg.AddvCard(new vCard());
			// By design every attachment with an explicit content type goes, the loaded file too.
			msg.ClearvCards();
			Assert.Equal("plain.txt", ((Attachment)msg.Attachments.Cast<object>().Single()).Name);
		}

		[Fact]
		public void MessageTravelsInsideAnotherAsRfc822()
		{
			EmailMessage inner = Message();
			inner.Subject = "Inner message";
			inner.Body = "Inner body";
			Attachment att = inner.ToAttachment();
			EmailMessage outer = Message();
			Assert.True(outer.AddAttachment(att));
			Received r = Send(outer);
			// The library sends the message base64-encoded, so the server's parser sees its body
			// as a headerless text leaf.
			Part part = r.Parts.Last();
			// The carried message is base64 of the whole inner message, headers included.
			Assert.Equal(att.Data, Convert.FromBase64String(part.Text));
			Assert.Contains("filename=\"" + att.FileName + "\"", Head(r.Raw, "message/rfc822"));
			string carried = Encoding.ASCII.GetString(att.Data);
			Assert.Contains("\r\nSubject: Inner message\r\n", carried);
			Assert.Contains("\r\n\r\nInner body", carried);
		}

		[Fact]
		public void ExceptionBecomesATextAttachment()
		{
			Exception ex;
			try { throw new InvalidOperationException("broken here"); }
			catch (Exception e) { ex = e; }

			EmailMessage msg = Message();
			Assert.True(msg.AddAttachment(Attachment.CreateFromException(ex)));
			// A null exception still gives an attachment, with empty text.
			Assert.True(msg.AddAttachment(Attachment.CreateFromException(null)));
			Received r = Send(msg);
			Part[] parts = r.Parts.Where(p => p.FileName != null).ToArray();
			Assert.Equal(2, parts.Length);
			Assert.Equal("text/plain", parts[0].Type);
			Assert.Equal(ex.ToString(), parts[0].Text);
			Assert.Equal("", parts[1].Text);
		}

		[Fact]
		public void MissingFilesFollowThrowException()
		{
			string missing = Path.Combine(dir, "missing.bin");
			EmailMessage msg = Message();
			msg.ThrowException = false;
			Assert.False(msg.AddAttachment(missing));
			// The failure is kept in LastException even though nothing was thrown.
			Assert.IsType<FileNotFoundException>(msg.LastException());
			Assert.False(msg.EmbedImage("x", missing));
			// The failed attempts leave the list null, not empty.
			Assert.Null(msg.Attachments);
			// A missing folder throws even with ThrowException false.
			Assert.Throws<DirectoryNotFoundException>(() => msg.AddAttachment(missing, true));

			msg.ThrowException = true;
			Assert.Throws<FileNotFoundException>(() => msg.AddAttachment(missing));
			Assert.Throws<FileNotFoundException>(() => new Attachment().LoadFromFile(missing));
		}
	}
}

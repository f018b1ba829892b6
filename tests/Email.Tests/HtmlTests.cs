using System;
using System.IO;
using System.Text;

using aspNetEmail;
using aspNetEmailInternal;
using Xunit;

namespace Email.Tests
{
	/// <summary>
	/// xUnit builds a new instance for every test, so each test gets its own folder and server, and
	/// Dispose removes both.
	/// </summary>
	public class HtmlTests : IDisposable
	{
		// Content-ID prefixes and the sheet comment are the library's own, built from its literals.
		private static readonly string Image = StringDecoder.Decode("ᓒᓖᓊᓐᓎᓈ"), Css = StringDecoder.Decode("ᒬᒼᒼᓈ"), Script = StringDecoder.Decode("ᓜᓌᓛᓒᓙᓝᓈ"),
			Frame = StringDecoder.Decode("ᒲᒯᒻᒪᒶᒮᓈ"), Replacing = StringDecoder.Decode("ᒥᒊᒖᒖᒉᓛᓎᓙᓕᓊᓌᓒᓗᓐᒉ");

		/// <summary>
		/// These bytes are written as every .gif file, and the download tests compare against them.
		/// </summary>
		private static readonly byte[] Gif = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");
		/// <summary>
		/// Every reference is relative: linked sheet, style url(), script, img, anchor and iframe.
		/// All of them resolve against index.html's URL. The é checks entity encoding.
		/// </summary>
		private const string Page = "<html><head><title>Test Page</title>\n"
			+ "<meta name=\"keywords\" content=\"alpha, beta\">\n"
			+ "<link rel=\"stylesheet\" type=\"text/css\" href=\"css/site.css\">\n"
			+ "<style type=\"text/css\">body { background: url(img/back.gif); }</style>\n"
			+ "<script type=\"text/javascript\" src=\"app.js\"></script>\n"
			+ "</head><body><h1>Hello</h1>\n"
			+ "<img src=\"img/logo.gif\" alt=\"logo\">\n"
			+ "<p>Caf\u00e9 <a href=\"other.html\">other page</a></p>\n"
			+ "<iframe src=\"frame.html\"></iframe>\n"
			+ "</body></html>";

		private readonly string folder;
		private readonly HttpHost host;

		public HtmlTests()
		{
			// The Guid suffix ("N" format has no hyphens) keeps the folders of parallel test runs
			// apart.
			folder = Path.Combine(Path.GetTempPath(), "htmltests" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "img"));
			Directory.CreateDirectory(Path.Combine(folder, "css"));
			File.WriteAllText(Path.Combine(folder, "index.html"), Page);
			// This url() is relative to css/, so it only becomes img/head.gif when resolved
			// against the sheet's own folder.
			File.WriteAllText(Path.Combine(folder, "css/site.css"), "h1 { background: url(../img/head.gif); }");
			File.WriteAllText(Path.Combine(folder, "app.js"), "var a = 1;");
			// The frame has its own image, which the archive test expects as a separate part.
			File.WriteAllText(Path.Combine(folder, "frame.html"), "<html><body><img src=\"img/logo.gif\"></body></html>");
			// These are the three images referenced by the img tag, the style block and the linked
			// sheet.
			foreach (string name in new string[] { "logo", "back", "head" })
			{
				File.WriteAllBytes(Path.Combine(folder, "img/" + name + ".gif"), Gif);
			}
			host = new HttpHost(folder);
			Licence.Load();
		}

		public void Dispose()
		{
			host.Dispose();
			// The server is stopped first, so nothing is serving the folder while it is deleted
			// recursively.
			Directory.Delete(folder, true);
		}

		private HtmlUtility Loaded()
		{
			HtmlUtility utility = new HtmlUtility();
			// The URL makes relative references resolve against the test host rather than the
			// local folder.
			utility.LoadString(Page, host.Url("index.html"));
			return utility;
		}

		[Fact]
		public void RenderMakesImagesAbsoluteAndInlinesLinkedSheets()
		{
			HtmlUtility utility = Loaded();
			// The third argument true appends to the loaded content instead of replacing it.
			utility.LoadString("<style>@import \"css/site.css\";</style>", null, true);
			string src = null;
			// The event sees the tag before rewriting, so src is still relative.
			utility.ParseHtmlTag += delegate(object sender, ParseHtmlTagEventArgs e) { if (e.Name == "img") { src = e.Attributes()["src"]; } };
			utility.CssOption = CssOption.EmbedLinkedSheets;
			utility.Render(EmbedImageOption.ConvertToAbsoluteUrl);
			string html = utility.RenderedHtmlContent;

			Assert.Equal("img/logo.gif", src);
			Assert.Contains("<head><base href=\"" + host.Url("") + "\">", html);
			Assert.Contains("<img src=\"" + host.Url("img/logo.gif") + "\"", html);
			// The linked sheet is inlined, its url() resolved against the sheet's own folder.
			Assert.DoesNotContain("<link", html);
			Assert.DoesNotContain("@import", html);
			// Inlined sheets are appended after </html> in a style block with id
			// ImportedStyleSheet.
			Assert.EndsWith("</html><style type=\"text/css\" id=\"ImportedStyleSheet\">h1 { background: url(" + host.Url("img/head.gif") + "); }</style>", html);
			Assert.Contains("h1 { background: url(" + host.Url("img/head.gif") + "); }</style>", html);
			Assert.Contains("body { background: url(" + host.Url("img/back.gif") + "); }", html);
			// Scripts are removed by default.
			Assert.DoesNotContain("<script", html);
			// By default é becomes a named entity. NumberedCodes gives &#233; instead.
			Assert.Contains("Caf&eacute;", html);
			// ConvertToAbsoluteUrl only rewrites links and embeds nothing.
			Assert.Empty(utility.EmbeddedImages);
		}

		[Fact]
		public void RenderEmbedsImagesAndBuildsMessages()
		{
			HtmlUtility utility = Loaded();
			utility.Render(EmbedImageOption.ContentId);
			// Only logo.gif and back.gif are embedded. head.gif is reached only through the linked
			// sheet, which is not inlined here.
			Assert.Equal(2, utility.EmbeddedImages.Length);
			// Content-IDs are the prefix plus a four-digit counter, one per embedded resource.
			Assert.Contains("<img src=\"cid:" + Image + "0000\"", utility.RenderedHtmlContent);
			Assert.Contains("url(cid:" + Image + "0001)", utility.RenderedHtmlContent);
			EmailMessage message = utility.ToEmailMessage();
			Assert.Equal(2, message.MimeBodyParts.Count);
			Assert.Equal(2, message.EmbeddedObjects.Count);
			Assert.Equal(Image + "0000", ((EmbeddedObject)message.EmbeddedObjects[0]).ContentID);

			utility = Loaded();
			utility.Render(EmbedImageOption.ContentLocation);
			EmbeddedObject logo = utility.EmbeddedImages[0];
			Assert.Equal(host.Url("img/logo.gif"), logo.ContentLocation);
			Assert.Equal("image/gif", logo.ContentType);
			Assert.Equal("logo.gif", logo.Name);
			Assert.Contains("<img src=\"" + host.Url("img/logo.gif") + "\"", utility.RenderedHtmlContent);

			// The file is read from disk but resolved against the URL given.
			message = HtmlUtility.ParseFile(Path.Combine(folder, "index.html"), host.Url("index.html"), EmbedImageOption.ContentId);
			Assert.Equal(2, message.EmbeddedObjects.Count);
			Assert.Contains("cid:" + Image + "0000", message.HtmlBodyPart);
			// The title in the head does not reach the text part.
			Assert.StartsWith("Hello", message.TextBodyPart);
		}

		[Fact]
		public void CssConvertToAbsoluteUrlAndImportCss()
		{
			HtmlUtility utility = Loaded();
			utility.HtmlEncodeOption = HtmlEncodeOption.NumberedCodes;
			utility.CssOption = CssOption.ConvertToAbsoluteUrl;
			utility.LoadString("<style>@import \"css/site.css\";</style>", null, true);
			// A true result means the sheet was fetched and added as an ImportedStyleSheet block.
			Assert.True(utility.ImportCss(host.Url("css/site.css")));
			utility.Render(EmbedImageOption.ConvertToAbsoluteUrl);
			string html = utility.RenderedHtmlContent;

			// With CssOption.ConvertToAbsoluteUrl, the link and the @import stay but get absolute
			// URLs.
			Assert.Contains("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + host.Url("css/site.css") + "\">", html);
			Assert.Contains("<style>@import \"" + host.Url("css/site.css") + "\";</style>", html);
			Assert.Contains("<style type=\"text/css\" id=\"ImportedStyleSheet\">h1 { background: url(" + host.Url("img/head.gif") + "); }</style>", html);
			Assert.Contains("Caf&#233;", html);
		}

		[Fact]
		public void LoadFileStringAndControl()
		{
			string path = Path.Combine(folder, "index.html");
			HtmlUtility utility = new HtmlUtility();
			utility.LoadFile(path);
			// Without a URL, the base is the file's folder, ending in a slash.
			Assert.EndsWith(Path.GetFileName(folder) + "/", utility.UrlContentBase);
			Assert.Equal("Test Page", utility.HtmlTitle());

			utility = new HtmlUtility();
			utility.LoadFile(path, host.Url("index.html"));
			utility.Render();
			Assert.Contains("<base href=\"" + host.Url("") + "\">", utility.RenderedHtmlContent);

			utility = new HtmlUtility();
			// The base is the directory of page.aspx, not the page itself.
			utility.LoadControl(new System.Web.UI.LiteralControl("<p>from a control</p>"), host.Url("x/page.aspx"));
			utility.LoadString("<p>appended</p>", null, true);
			Assert.Equal("<p>from a control</p><p>appended</p>", utility.RawHtmlContent);
			Assert.Equal(host.Url("x/"), utility.UrlContentBase);
		}

		[Fact]
		public void SmallHttpJobs()
		{
			HtmlUtility utility = Loaded();
			Assert.True(utility.IsAlive(host.Url("index.html")));
			Assert.False(utility.IsAlive(host.Url("missing.html")));
			string type;
			// The second argument is null. The content type comes back through the out parameter.
			Assert.Equal(Gif, utility.HttpData(host.Url("img/logo.gif"), null, out type));
			Assert.Equal("image/gif", type);
			Assert.Equal("Test Page", utility.HtmlTitle());
			// Name matching ignores case. A missing tag gives an empty string, not null.
			Assert.Equal("alpha, beta", utility.MetaTag("Keywords"));
			Assert.Equal(string.Empty, utility.MetaTag("author"));

			EmbeddedObject downloaded = utility.DownloadEmbeddedObject(host.Url("img/logo.gif"));
			Assert.Equal("logo.gif", downloaded.Name);
			// Contents is base64 broken into CRLF lines.
			Assert.Equal(Convert.ToBase64String(Gif), downloaded.Contents.Replace("\r\n", ""));
			downloaded = new EmbeddedObject();
			// The query string does not affect the content type.
			downloaded.Load(host.Url("img/logo.gif?v=1"), true);
			Assert.Equal("image/gif", downloaded.ContentType);

			string saved = Path.Combine(folder, "saved.txt");
			utility.Save(saved, MailFormat.Text);
			Assert.Contains("Hello", File.ReadAllText(saved));
			Assert.DoesNotContain("<", File.ReadAllText(saved));
		}

		[Fact]
		public void HtmlToPlainText()
		{
			string html = "<p>See <a href=\"docs/a.html\">the docs</a> now.</p>"
				+ "<select name=\"s\"><option>one</option><option selected>two</option></select>"
				+ "<input type=\"text\" name=\"i\" value=\"typed\"><textarea>area</textarea><input type=\"hidden\" value=\"secret\">";
			Assert.Equal("See the docs now.", EmailMessage.HtmlToPlainText(html.Substring(0, html.IndexOf("</p>") + 4)));

			// Anchors become text plus the resolved href in brackets. Selects become the selected
			// option and inputs and textareas their value. Hidden inputs are dropped, so "secret"
			// never appears.
			HtmlRemovalOptions options = HtmlRemovalOptions.All | HtmlRemovalOptions.InputHiddenTag | HtmlRemovalOptions.AnchorTagHrefInBrackets
				| HtmlRemovalOptions.ReplaceSelectTagWithSelectedText | HtmlRemovalOptions.ReplaceInputTextAreaWithValue;
			// docs/a.html resolves under site/ because of this base.
			string text = EmailMessage.HtmlToPlainText(html, options, new Uri(host.Url("site/")));
			Assert.Equal("See the docs (" + host.Url("site/docs/a.html") + ") now.twotypedarea", text);

			HtmlUtility utility = Loaded();
			// The href resolves against the base of the loaded page.
			Assert.Equal(host.Url("other.html"), utility.ToPlainText("<a href=\"other.html\">x</a>", HtmlRemovalOptions.AnchorTagReplaceWithHref));
			MimeBodyPart part = utility.ToPlainTextPart();
			Assert.Equal(MailFormat.Text, part.BodyFormat);
			Assert.StartsWith("Hello", part.Body);
			Assert.Contains("Caf\u00e9 other page", part.Body);
		}

		[Fact]
		public void FormIsLoadedAndSubmitted()
		{
			// The port is picked before the form is written, so the form's action points at the
			// listener.
			int port = HttpHost.FreePort();
			File.WriteAllText(Path.Combine(folder, "form.html"), "<html><body><form method=\"post\" action=\"http://127.0.0.1:" + port + "/submit\">"
				+ "<input type=\"text\" name=\"q\" value=\"a&amp;b\"><input type=\"hidden\" name=\"h\" value=\"1\">"
				+ "<input type=\"checkbox\" name=\"c\" checked><input type=\"checkbox\" name=\"d\"></form></body></html>");
			System.Net.HttpListener listener = new System.Net.HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			try
			{
				string received = null;
				// The callback sets received before closing the response, so it is set by the time
				// Submit has read the reply.
				listener.BeginGetContext(delegate(IAsyncResult ar)
				{
					System.Net.HttpListenerContext context = listener.EndGetContext(ar);
					received = context.Request.HttpMethod + " " + new StreamReader(context.Request.InputStream).ReadToEnd();
					byte[] reply = Encoding.ASCII.GetBytes("<html>thanks</html>");
					context.Response.OutputStream.Write(reply, 0, reply.Length);
					context.Response.Close();
				}, null);

				HtmlFormUtility form = new HtmlFormUtility(new HtmlUtility());
				form.LoadForm(host.Url("form.html"));
				// a&amp;b is entity-decoded and then URL-encoded, giving a%26b.
				Assert.Equal("a%26b", form.FormValues["q"]);
				form.AddFormValue("h", "2");
				form.AddFormValue("e", "x&y");
				form.Submit();

				// AddFormValue overrides h and appends e, encoded. The checked box is sent as "on"
				// and the unchecked d is left out.
				Assert.Equal("POST q=a%26b&h=2&c=on&e=x%26y", received);
				Assert.Equal("<html>thanks</html>", form.RawText);
			}
			finally
			{
				listener.Close();
			}
		}

		[Fact]
		public void MissingPageAndBrokenImageTakeTheErrorPath()
		{
			HtmlUtility utility = new HtmlUtility();
			Assert.Throws<EmailException>(() => utility.LoadUrl(host.Url("missing.html")));

			utility.LoadString("<img src=\"img/none.gif\">", host.Url("index.html"));
			// Render throws for the missing image, but RenderedHtmlContent is still set with the
			// reference left in.
			EmailException error = Assert.Throws<EmailException>(() => utility.Render(EmbedImageOption.ContentLocation));
			Assert.Contains("img/none.gif", error.Message);
			Assert.Contains("img/none.gif", utility.RenderedHtmlContent);

			EmailMessage message = new EmailMessage();
			// With ThrowException false, failures go to LastException and the content stays null.
			message.ThrowException = false;
			utility = new HtmlUtility(message);
			utility.LoadUrl(host.Url("missing.html"));
			Assert.Null(utility.RawHtmlContent);
			Assert.Contains("404", message.LastException().Message);
		}

		[Fact]
		public void MessageBodyFromUrl()
		{
			EmailMessage message = new EmailMessage();
			Assert.True(message.GetBodyFromURL(host.Url("index.html")));
			// The base tag is inserted right after <head>.
			Assert.Contains("<head><base href=\"" + host.Url("") + "\"><title>Test Page</title>", message.Body);
			Assert.DoesNotContain("<script", message.Body);
			Assert.Equal(host.Url(""), message.UrlContentBase);

			Assert.True(message.AppendBodyFromUrl(host.Url("frame.html")));
			// Appended content is added as is, with no base and no rewriting.
			Assert.EndsWith("<img src=\"img/logo.gif\"></body></html>", message.Body);
		}

		[Fact]
		public void MhtArchives()
		{
			HtmlUtility utility = Loaded();
			// Nothing is removed and scripts are kept, so they become archive parts.
			utility.HtmlRemovalOptions = HtmlRemovalOptions.None;
			utility.OverrideScriptRemoval = true;
			string mht = utility.ToMHTString();
			Assert.Contains("Content-Location: " + host.Url("index.html"), mht);
			// Every resource, the frame's own image too, becomes a part that the html points at by cid.
			Assert.Contains("<img src=3D\"cid:" + Image + "0001\"", mht);
			Assert.Contains("background: url(cid:" + Image + "0000)", mht);
			Assert.Contains("href=3D\"cid:" + Css + "0002\">", mht);
			// The sheet part is stored unchanged, keeping its relative url().
			Assert.Contains("Content-Id: <" + Css + "0002>\r\n\r\nh1 { background: url(../img/head.gif); }", mht);
			Assert.Contains("src=3D\"cid:" + Script + "0003\"></script>", mht);
			Assert.Contains("Content-Location: " + host.Url("app.js") + "\r\n\r\nvar a = 1;", mht);
			Assert.Contains("<iframe src=3D\"cid:" + Frame + "0005\">", mht);
			Assert.Contains("Content-Id: <" + Frame + "0005>\r\n\r\n<html><body><img src=3D\"cid:" + Image + "0004\"></body></html>", mht);
			// Building the archive leaves RawHtmlContent unchanged.
			Assert.Equal(Page, utility.RawHtmlContent);

			// true wraps the archive in a zip whose single entry takes the given name.
			byte[] zipped = utility.ToMHTBytes(Encoding.UTF8, true, "page.mht");
			using (System.IO.Compression.ZipArchive zip = new System.IO.Compression.ZipArchive(new MemoryStream(zipped)))
			{
				Assert.Equal("page.mht", zip.Entries[0].FullName);
				Assert.Contains("cid:" + Image + "0000", new StreamReader(zip.Entries[0].Open()).ReadToEnd());
			}
			string file = Path.Combine(folder, "page.mht");
			utility.ToMHTFile(file, Encoding.ASCII, true);
			using (System.IO.Compression.ZipArchive zip = new System.IO.Compression.ZipArchive(File.OpenRead(file)))
				Assert.Contains("cid:" + Image + "0000", new StreamReader(zip.Entries[0].Open()).ReadToEnd());
			MemoryStream stream = new MemoryStream();
			utility.WriteMHTStream(stream);
			Assert.Contains("cid:" + Image + "0000", Encoding.ASCII.GetString(stream.ToArray()));
		}

		[Fact]
		public void MessageBodyFromFileAndControl()
		{
			EmailMessage message = new EmailMessage();
			Assert.True(message.AppendBodyFromFile(Path.Combine(folder, "frame.html")));
			Assert.True(message.AppendControlToBody(new System.Web.UI.LiteralControl("<b>ctl</b>"), "<body>"));
			// The control's output replaces the "<body>" marker text.
			Assert.Equal("<html><b>ctl</b><img src=\"img/logo.gif\"></body></html>", message.Body);
			Assert.Equal(MailFormat.Html, message.BodyFormat);

			message.ThrowException = false;
			// A missing file returns false, and the file name is in the recorded error.
			Assert.False(message.AppendBodyFromFile(Path.Combine(folder, "none.html")));
			Assert.Contains("none.html", message.LastException().Message);
		}

		[Fact]
		public void LoadUrlJobsAndSendWebPage()
		{
			HtmlUtility utility = new HtmlUtility();
			utility.LoadUrl(host.Url("index.html"));
			Assert.Equal(Page, utility.RawHtmlContent);
			Assert.Equal(host.Url(""), utility.UrlContentBase);
			Assert.Equal(host.Url("index.html"), utility.ContentLocation);

			// Meta refreshes are followed, but not back to a page already loaded.
			File.WriteAllText(Path.Combine(folder, "a.html"), "<html><head><meta http-equiv=\"refresh\" content=\"0; url=b.html\"></head></html>");
			File.WriteAllText(Path.Combine(folder, "b.html"), "<html><head><meta http-equiv=\"refresh\" content=\"0; url=a.html\"></head>b</html>");
			HtmlUtility redirected = new HtmlUtility();
			// a.html refreshes to b.html and b.html refreshes back to a.html. Loading stops at
			// b.html because a.html was already loaded.
			redirected.FollowMetaTagRedirects = true;
			redirected.LoadUrl(host.Url("a.html"));
			Assert.EndsWith("b</html>", redirected.RawHtmlContent);

			EmailMessage message = HtmlUtility.ParseUrl(host.Url("index.html"), EmbedImageOption.ContentId);
			Assert.Equal(2, message.EmbeddedObjects.Count);
			Assert.Contains("<img src=\"cid:" + Image + "0000\"", message.HtmlBodyPart);

			message = new EmailMessage();
			// The body keeps absolute URLs, yet both images are still added as embedded objects.
			Assert.True(message.AppendBodyFromUrl(host.Url("index.html"), true, true));
			Assert.Equal(MailFormat.Html, message.BodyFormat);
			Assert.Contains("<img src=\"" + host.Url("img/logo.gif") + "\"", message.Body);
			Assert.Equal(2, message.EmbeddedObjects.Count);
			Assert.Equal(2, new MimeBodyPart("").AppendBodyFromUrl(host.Url("index.html"), true, true).Length);

			using (SmtpHost smtp = SmtpHost.Start())
			{
				Assert.True(EmailMessage.SendWebPage("from@example.test", "to@example.test", "Page", smtp.Server, host.Url("index.html"), true, true));
				Received received = smtp.Messages()[0];
				Assert.Equal("Page", received.HeaderValue("Subject"));
				Assert.Contains("<h1>Hello</h1>", received.FirstPart("text/html").Text);
				Assert.NotNull(received.FirstPart("image/gif"));
			}
		}

		[Fact]
		public void MhtArchiveBecomesMessage()
		{
			// Parts located under the placeholder base that MhtUtility resolves against.
			string site = "http://tempuri.org/resources/";
			// {0} is the image name and {1} its base64 body. Each part ends with the boundary
			// line.
			string gif = "Content-Type: image/gif\r\nContent-Transfer-Encoding: base64\r\nContent-Location: " + site + "img/{0}.gif\r\n\r\n{1}\r\n--B\r\n";
			string archive = "Subject: Test Page\r\nMIME-Version: 1.0\r\nContent-Type: multipart/related; type=\"text/html\"; boundary=\"B\"\r\n\r\n"
				+ "--B\r\nContent-Type: text/html; charset=\"utf-8\"\r\nContent-Transfer-Encoding: quoted-printable\r\nContent-Location: " + site + "index.html\r\n\r\n"
				+ "<html><head><link rel=3D\"stylesheet\" href=3D\"css/site.css\"><script src=3D\"app.js\"></script></head>"
				+ "<body><img src=3D\"img/logo.gif\"><p>Hello</p></body></html>\r\n--B\r\n"
				+ string.Format(gif, "logo", Convert.ToBase64String(Gif)) + string.Format(gif, "unused", "R0lGODlh")
				+ "Content-Type: text/css\r\nContent-Location: " + site + "css/site.css\r\n\r\nh1 { color: red; }\r\n--B\r\n"
				+ "Content-Type: application/javascript\r\nContent-Location: " + site + "app.js\r\n\r\nvar a = 1;\r\n--B--\r\n";
			File.WriteAllText(Path.Combine(folder, "page.mht"), archive);

			MhtUtility mht = new MhtUtility();
			mht.EmbedImageOption = EmbedImageOption.ContentId;
			mht.RemoveUnreferencedImages = true;
			mht.LoadFile(Path.Combine(folder, "page.mht"));
			EmailMessage message = mht.ToEmailMessage();
			EmbeddedObject logo = (EmbeddedObject)Assert.Single(message.EmbeddedObjects);
			Assert.Equal("logo.gif", logo.Name);
			string html = ((MimeBodyPart)message.MimeBodyParts[1]).Body;
			Assert.Contains("<img src=\"cid:" + logo.ContentID + "\">", html);
			// The linked sheet becomes a comment naming it, followed by an inline style block.
			Assert.Contains(Replacing + "css/site.css-->\r\n<style type=\"text/css\">", html);
			Assert.DoesNotContain("<link", html);
			Assert.DoesNotContain("<script", html);
			Assert.Equal("Hello", ((MimeBodyPart)message.MimeBodyParts[0]).Body);

			// Each of the three load paths must give the same result. Without
			// RemoveUnreferencedImages both images stay, and a default Render leaves the src
			// relative.
			foreach (Action<MhtUtility> load in new Action<MhtUtility>[] { m => m.LoadUrl(host.Url("page.mht")), m => m.LoadString(archive), m => m.LoadData(Encoding.ASCII.GetBytes(archive)) })
			{
				mht = new MhtUtility();
				load(mht);
				mht.Render();
				Assert.Contains("<img src=\"img/logo.gif\">", ((MimeBodyPart)mht.ToEmailMessage().MimeBodyParts[1]).Body);
				Assert.Equal(2, mht.ToEmailMessage().EmbeddedObjects.Count);
			}

			// An archive the library writes reads back.
			HtmlUtility utility = new HtmlUtility();
			utility.LoadString("<html><body><p>Round trip</p></body></html>", host.Url("index.html"));
			mht = new MhtUtility();
			mht.LoadString(utility.ToMHTString());
			Assert.Equal("<html><body><p>Round trip</p></body></html>", ((MimeBodyPart)mht.ToEmailMessage().MimeBodyParts[1]).Body.Trim());
		}
	}
}

using System;
using System.IO;
using System.Text;

using aspNetEmail;
using Xunit;

namespace Email.Tests
{
	public class HtmlTests : IDisposable
	{
		private static readonly byte[] Gif = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");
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
			folder = Path.Combine(Path.GetTempPath(), "htmltests" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "img"));
			Directory.CreateDirectory(Path.Combine(folder, "css"));
			File.WriteAllText(Path.Combine(folder, "index.html"), Page);
			File.WriteAllText(Path.Combine(folder, "css/site.css"), "h1 { background: url(../img/head.gif); }");
			File.WriteAllText(Path.Combine(folder, "app.js"), "var a = 1;");
			File.WriteAllText(Path.Combine(folder, "frame.html"), "<html><body><img src=\"img/logo.gif\"></body></html>");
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
			Directory.Delete(folder, true);
		}

		[Fact]
		public void Smoke()
		{
			HtmlUtility u = new HtmlUtility();
			u.LoadString(Page, host.Url("index.html"));
			u.CssOption = CssOption.EmbedLinkedSheets;
			u.Render(EmbedImageOption.ConvertToAbsoluteUrl);
			File.WriteAllText("/tmp/smoke.txt", u.RenderedHtmlContent + "\n----\n" + u.EmbeddedImages.Length + "\n" + u.HtmlTitle() + "|" + u.MetaTag("keywords") + "\n" + u.ToPlainText());
		}
	}
}

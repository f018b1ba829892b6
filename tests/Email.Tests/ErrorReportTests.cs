using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Internal;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.SessionState;

using aspNetEmail;
using aspNetEmailInternal;
using Xunit;

namespace Email.Tests
{
	/// <summary>
	/// Error reports and web forms, with an HttpContext built in process from Mono's System.Web.
	/// </summary>
	public class ErrorReportTests : IClassFixture<SmtpHost>, IDisposable
	{
		private readonly SmtpHost host;

		const string Url = "http://localhost/page.aspx";

		// Section titles and link markup, through the literals the reporter uses.
		static readonly string ExceptionTitle = StringDecoder.Decode("ᒮᓁᒬᒮᒹᒽᒲᒸᒷᒉᒭᒮᒽᒪᒲᒵᒼ");
		static readonly string RequestTitle = StringDecoder.Decode("ᒻᒮᒺᒾᒮᒼᒽᒉᒭᒮᒽᒪᒲᒵᒼ");
		static readonly string FormTitle = StringDecoder.Decode("ᒯᒸᒻᒶᒉᒭᒮᒽᒪᒲᒵᒼ");
		static readonly string SubjectPrefix = StringDecoder.Decode("ᒼᓎᓛᓟᓎᓛᒉᒮᓛᓛᓘᓛᒉᓒᓗᒉ");
		static readonly string Link = StringDecoder.Decode("ᒥᓊᒉᓑᓛᓎᓏᒦᒋ") + Url;
		static readonly string[] OtherTitles = {
			StringDecoder.Decode("ᒺᒾᒮᒻᓂᒼᒽᒻᒲᒷᒰᒉᒿᒪᒵᒾᒮᒼ"), StringDecoder.Decode("ᒬᒸᒸᒴᒲᒮᒉᒿᒪᒵᒾᒮᒼ"),
			StringDecoder.Decode("ᒼᒮᒻᒿᒮᒻᒉᒿᒪᒻᒲᒪᒫᒵᒮᒼ"), StringDecoder.Decode("ᒪᒹᒹᒵᒲᒬᒪᒽᒲᒸᒷᒉᒲᒷᒯᒸᒻᒶᒪᒽᒲᒸᒷ"),
			StringDecoder.Decode("ᒬᒪᒬᒱᒮᒉᒲᒷᒯᒸᒻᒶᒪᒽᒲᒸᒷ"), StringDecoder.Decode("ᒼᒮᒼᒼᒲᒸᒷᒉᒲᒷᒯᒸᒻᒶᒪᒽᒲᒸᒷ") };

		public ErrorReportTests(SmtpHost host)
		{
			this.host = host;
			host.Clear();
			Licence.Load();
		}

		public void Dispose()
		{
			// Clears the current request so the next test does not see this one.
			HttpContext.Current = null;
		}

		/// <summary>
		/// A current request for page.aspx?a=1&amp;_b=2 with a posted form, a cookie, a session,
		/// application state and a cache entry.
		/// </summary>
		internal static HttpContext Page()
		{
			// System.Web reads its configuration (cookies, cache) only once it knows an application path.
			if(AppDomain.CurrentDomain.GetData(".appPath") == null)
			{
				// Set only once per AppDomain; later calls leave the first values in place.
				AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
				AppDomain.CurrentDomain.SetData(".appVPath", "/");
			}
			HttpRequest request = new HttpRequest("", Url, "a=1&_b=2");
			NameValueCollection form = request.Form;
			// A built request's Form is read-only. Clearing NameObjectCollectionBase's IsReadOnly
			// through reflection lets fields be added. They go in unsorted (z before m), which the
			// sort test relies on.
			typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, false, null);
			form.Add("z", "<b>last</b>");
			form.Add("__VIEWSTATE", "vs");
			form.Add("m", "mid");
			request.Cookies.Add(new HttpCookie("c1", "v1"));
			request.ContentEncoding = Encoding.UTF8;
			HttpContext context = new HttpContext(request, new HttpResponse(new StringWriter()));
			// A new in-process session with id sid1, a 20-minute timeout and cookie mode.
			SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("sid1", new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
			context.Session["sk"] = "sv";
			context.Application["ak"] = "av";
			context.Cache.Insert("ck", "cv");
			// Made current so the reporter finds the request without being handed it.
			HttpContext.Current = context;
			return context;
		}

		internal static Exception Thrown()
		{
			try
			{
				// Thrown and caught so the exception carries a stack trace; the trace contains
				// "Thrown", which one test looks for.
				throw new InvalidOperationException("<boom>");
			}
			catch(Exception ex)
			{
				return ex;
			}
		}

		static int Count(string text, string part)
		{
			// The number of pieces minus one: "a-b-a" split on "a" gives 3 pieces, so 2.
			return text.Split(new string[] { part }, StringSplitOptions.None).Length - 1;
		}

		[Fact]
		public void HtmlReportCarriesEverySectionEncoded()
		{
			Page();
			EmailMessage msg = new EmailMessage();
			msg.FormatException(MailFormat.Html, Thrown(), false, ServerErrorSection.All);
			string body = msg.Body;

			Assert.StartsWith(DiagnosticsCollection.DumpTemplate + DiagnosticsCollection.DumpTitle, body);
			Assert.EndsWith(DiagnosticsCollection.LabelText, body);
			Assert.Equal(SubjectPrefix + Url, msg.Subject);
			// Each section appears exactly once.
			Assert.Equal(1, Count(body, ExceptionTitle));
			Assert.Equal(1, Count(body, RequestTitle));
			Assert.Equal(1, Count(body, FormTitle));
			foreach(string title in OtherTitles)
			{
				Assert.Equal(1, Count(body, title));
			}
			// Exception text and form values are encoded; the caller's URL link is not encoded again.
			Assert.Contains("&lt;boom&gt;", body);
			Assert.DoesNotContain("<boom>", body);
			Assert.Contains("&lt;b&gt;last&lt;/b&gt;", body);
			Assert.Contains(Link, body);
			Assert.DoesNotContain(DiagnosticsCollection.MarkerPrefix, body);
			// "_b" stays because underscore names are not ignored. v1, sid1, sv, av and cv come
			// from the cookie, session, application and cache.
			foreach(string value in new string[] { "__VIEWSTATE", "_b", "v1", "sid1", "sv", "av", "cv", "Thrown" })
			{
				Assert.Contains(value, body);
			}
		}

		[Fact]
		public void TextReportHonoursUnderscoreAndSortOptions()
		{
			Page();
			ServerErrorSection[] sections = { ServerErrorSection.Exception, ServerErrorSection.RequestInformation, ServerErrorSection.Form, ServerErrorSection.QueryString };
			EmailMessage plain = new EmailMessage();
			plain.FormatException(MailFormat.Text, Thrown(), false, sections);
			string body = plain.Body;
			Assert.StartsWith(ExceptionTitle, body);
			Assert.Contains("__VIEWSTATE: vs", body);
			Assert.Contains("_b: 2", body);
			// Without SortSectionItems, form items keep the order they were posted.
			Assert.True(body.IndexOf("z: <b>last</b>") < body.IndexOf("m: mid"));
			// Text carries raw values and no markup, not even around the URL.
			Assert.Contains("<boom>", body);
			Assert.Contains(Url, body);
			Assert.DoesNotContain(Link, body);
			Assert.DoesNotContain("<style", body);
			Assert.DoesNotContain(DiagnosticsCollection.MarkerPrefix, body);

			EmailMessage sorted = new EmailMessage();
			// With no Exception section the report starts at the form. Underscore names such as
			// __VIEWSTATE and _b are dropped.
			sorted.FormatException(MailFormat.Text, Thrown(), false, ServerErrorSection.IgnoreUnderscoreNames, ServerErrorSection.Form, ServerErrorSection.QueryString, ServerErrorSection.SortSectionItems);
			body = sorted.Body;
			Assert.StartsWith(FormTitle, body);
			Assert.DoesNotContain("VIEWSTATE", body);
			Assert.DoesNotContain("_b", body);
			Assert.True(body.IndexOf("m: mid") < body.IndexOf("z: <b>last</b>"));
			Assert.Contains("a: 1", body);
		}

		[Fact]
		public void TraceOutputReplacesTheTemplate()
		{
			HttpContext context = Page();
			context.Trace.IsEnabled = true;
			EmailMessage msg = new EmailMessage();
			msg.FormatException(MailFormat.Html, Thrown(), false, ServerErrorSection.Exception, ServerErrorSection.Trace);
			// With tracing on, the body starts with DumpTitle instead of the template.
			Assert.StartsWith(DiagnosticsCollection.DumpTitle, msg.Body);
			Assert.Contains("&lt;boom&gt;", msg.Body);
			// Mono's own trace rendering, not one of the reporter's fallback notes.
			Assert.DoesNotContain(StringDecoder.Decode("ᒥᓙᒧᒥᓏᓘᓗᓝᒉᓌᓘᓕᓘᓛᒦᒌᓏᓏᒙᒙᒟᒟᒧᓄᒉᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓊᓌᓌᓎᓜᓜᒉᓝᓑᓎᒉᒽᓛᓊᓌᓎᒬᓘᓗᓝᓎᓡᓝᒉᓘᓋᓓᓎᓌᓝᒗᒉᓆᒥᒘᓏᓘᓗᓝᒧᒥᒘᓙᒧ"), msg.Body);
			Assert.DoesNotContain(StringDecoder.Decode("ᒥᓙᒧᒥᓏᓘᓗᓝᒉᓌᓘᓕᓘᓛᒦᒌᓏᓏᒙᒙᒟᒟᒧᓄᒉᒷᓘᒉᓝᓛᓊᓌᓒᓗᓐᒉᓒᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗᒉᓊᓟᓊᓒᓕᓊᓋᓕᓎᒉᓆᒥᒘᓏᓘᓗᓝᒧᒥᒘᓙᒧ"), msg.Body);
			Assert.DoesNotContain(StringDecoder.Decode("ᒥᓙᒧᒥᓏᓘᓗᓝᒉᓌᓘᓕᓘᓛᒦᒌᓏᓏᒙᒙᒟᒟᒧᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓊᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᓝᓘᒉᓊᓌᓌᓎᓜᓜᒉᓝᓑᓎᒉᒱᓝᓝᓙᒬᓘᓗᓝᓎᓡᓝᒉᒽᓛᓊᓌᓎᒬᓘᓗᓝᓎᓡᓝᒉᓘᓋᓓᓎᓌᓝᒣᒉ"), msg.Body);
			// The trace rendering makes the body this long.
			Assert.True(msg.Body.Length > 2000);
		}

		[Fact]
		public void OutsideARequestTheExceptionSectionRemains()
		{
			HttpContext.Current = null;
			EmailMessage msg = new EmailMessage();
			// With no request and no exception, the body stays empty.
			msg.FormatException();
			Assert.True(string.IsNullOrEmpty(msg.Body));

			msg.FormatException(MailFormat.Text, Thrown(), false, ServerErrorSection.All);
			Assert.StartsWith(ExceptionTitle, msg.Body);
			Assert.Contains("<boom>", msg.Body);
			Assert.Contains(FormTitle, msg.Body);
			// Outside a request the subject has no URL after the prefix.
			Assert.Equal(SubjectPrefix, msg.Subject);

			EmailMessage html = new EmailMessage();
			html.FormatException(MailFormat.Html, Thrown(), false, ServerErrorSection.Exception, ServerErrorSection.Form);
			Assert.Contains("&lt;boom&gt;", html.Body);
			Assert.Contains(FormTitle, html.Body);
			// Both need a current request and throw ArgumentNullException without one.
			Assert.Throws<ArgumentNullException>(() => html.LoadHtmlForm());
			Assert.Throws<ArgumentNullException>(() => EmailMessage.FormToDataTable());
		}

		[Fact]
		public void FormToDataTableTakesTheChosenCollections()
		{
			Page();
			// ReplaceUnderscore turns each underscore into a space, so "__VIEWSTATE" becomes "
			// VIEWSTATE" and "_b" becomes " b".
			DataTable table = EmailMessage.FormToDataTable(null, HtmlFormOptions.Form | HtmlFormOptions.QueryString | HtmlFormOptions.Cookies | HtmlFormOptions.ReplaceUnderscore | HtmlFormOptions.HtmlEncode);
			Assert.Equal(1, table.Rows.Count);
			Assert.Equal("&lt;b&gt;last&lt;/b&gt;", table.Rows[0]["z"]);
			Assert.Equal("vs", table.Rows[0]["  VIEWSTATE"]);
			Assert.Equal("2", table.Rows[0][" b"]);
			Assert.Equal("v1", table.Rows[0]["c1"]);

			table = EmailMessage.FormToDataTable();
			Assert.Equal("&lt;b&gt;last&lt;/b&gt;", table.Rows[0]["z"]);
			Assert.Equal("2", table.Rows[0][" b"]);
			// The defaults also put the request URL among the row's values.
			Assert.Contains(Url, table.Rows.Cast<DataRow>().First().ItemArray);
		}

		[Fact]
		public void LoadHtmlFormWritesTheFormIntoTheBody()
		{
			Page();
			// Used as a format taking the name, then the value.
			string row = StringDecoder.Decode("ᓤᒙᓦᒣᒉᓤᒚᓦᑶᑳ");
			EmailMessage msg = new EmailMessage();
			msg.LoadHtmlForm("m,a", HtmlFormOptions.QueryString | HtmlFormOptions.Cookies | HtmlFormOptions.ReplaceUnderscore);
			// The named fields come first, in the order given.
			Assert.StartsWith(string.Format(row, "m", "mid") + string.Format(row, "a", "1"), msg.Body);
			Assert.Contains(string.Format(row, " b", "2"), msg.Body);
			Assert.Contains(string.Format(row, "c1", "v1"), msg.Body);
			Assert.DoesNotContain("VIEWSTATE", msg.Body);

			// The defaults keep the underscore names and write the values unencoded.
			msg.LoadHtmlForm();
			Assert.Contains(string.Format(row, "__VIEWSTATE", "vs"), msg.Body);
			Assert.Contains(string.Format(row, "z", "<b>last</b>"), msg.Body);
		}

		[Fact]
		public void FormatExceptionSendsTheReport()
		{
			HttpContext context = Page();
			// The no-argument FormatException below takes the exception from the context and
			// sends, since server and addresses are set.
			context.AddError(Thrown());
			EmailMessage msg = new EmailMessage(host.Server);
			msg.FromAddress = "site@example.test";
			msg.To = "admin@example.test";
			msg.BodyFormat = MailFormat.Html;
			msg.FormatException();
			Received r = host.Messages().Single();
			Assert.Equal(SubjectPrefix + Url, r.HeaderValue("Subject"));
			string html = r.FirstPart("text/html").Text;
			Assert.Contains("&lt;boom&gt;", html);
			Assert.Equal(1, Count(html, RequestTitle));
		}

		[Fact]
		public void AttachedExceptionTravelsWithTheReport()
		{
			HttpContext.Current = null;
			EmailMessage msg = new EmailMessage(host.Server);
			msg.FromAddress = "site@example.test";
			msg.To = "admin@example.test";
			msg.FormatException(MailFormat.Text, null, false, true, ServerErrorSection.Exception);
			Assert.Equal(1, msg.Attachments.Count);

			msg = new EmailMessage(host.Server);
			msg.FromAddress = "site@example.test";
			msg.To = "admin@example.test";
			// With the first flag false the earlier call builds the report without sending it;
			// this one sends, giving the single received message.
			msg.FormatException(MailFormat.Text, Thrown(), true, true, ServerErrorSection.Exception);
			Received r = host.Messages().Single();
			Assert.Equal(2, r.Parts.Count);
			Part attached = r.Parts[1];
			// The attachment may arrive as text or as base64.
			string content = attached.Text ?? Encoding.UTF8.GetString(Convert.FromBase64String(attached.Data));
			Assert.Contains("InvalidOperationException: <boom>", content);
		}

		[Fact]
		public void SendASPNETExceptionWithExplicitServer()
		{
			Page();
			EmailMessage.SendASPNETException(host.Server, "site@example.test", "admin@example.test", "Failed " + StringDecoder.Decode("ᓤᒙᓦ"), MailFormat.Text, Thrown(), ServerErrorSection.Exception, ServerErrorSection.Form);
			Received r = host.Messages().Single();
			Assert.Equal(new[] { "admin@example.test" }, r.RcptTos);
			// The subject arrives with the request URL in place of the decoded part.
			Assert.Equal("Failed " + Url, r.HeaderValue("Subject"));
			string text = r.FirstPart("text/plain").Text;
			Assert.StartsWith(ExceptionTitle, text);
			Assert.Contains("z: <b>last</b>", text);
		}

		[Fact]
		public void SendASPNETExceptionFromAppSettings()
		{
			HttpContext context = Page();
			string prefix = StringDecoder.Decode("ᓎᓖᓊᓒᓕᓖᓎᓜᓜᓊᓐᓎᒗ");
			NameValueCollection settings = new NameValueCollection();
			// Each key is set both bare and with the "site2" prefix. site2's recipient is prefixed
			// too, so the two reports can be told apart.
			foreach(string keyPrefix in new string[] { "", "site2" })
			{
				settings[keyPrefix + prefix + StringDecoder.Decode("ᓜᓎᓛᓟᓎᓛ")] = host.Server;
				settings[keyPrefix + prefix + StringDecoder.Decode("ᓏᓛᓘᓖᓊᓍᓍᓛᓎᓜᓜ")] = "site@example.test";
				settings[keyPrefix + prefix + StringDecoder.Decode("ᓝᓘ")] = keyPrefix + "admin@example.test";
			}
			// Only site2 gets this setting; its report is checked as plain text below.
			settings["site2" + prefix + StringDecoder.Decode("ᓋᓘᓍᓢᓏᓘᓛᓖᓊᓝ")] = "Text";
			using(new AppSettings(settings))
			{
				context.AddError(Thrown());
				// The no-argument call uses the bare keys and the error added to the context.
				EmailMessage.SendASPNETException();
				EmailMessage.SendASPNETException("site2", Thrown(), ServerErrorSection.Exception);
				// The setting the code reads as "do not append" keeps the report from being sent.
				settings[("site2" + prefix + StringDecoder.Decode("ᒭᓘᒷᓘᓝᒼᓎᓗᓍᒮᓡᓌᓎᓙᓝᓒᓘᓗ")).ToLower()] = "true";
				EmailMessage.SendASPNETException("site2", Thrown());
			}
			Received[] received = host.Messages();
			// The third call sent nothing.
			Assert.Equal(2, received.Length);
			Assert.Equal(new[] { "admin@example.test" }, received[0].RcptTos);
			Assert.Equal(SubjectPrefix + Url, received[0].HeaderValue("Subject"));
			Assert.Contains(FormTitle, received[0].Parts.First().Text);
			Assert.Equal(new[] { "site2admin@example.test" }, received[1].RcptTos);
			Assert.StartsWith(ExceptionTitle, received[1].FirstPart("text/plain").Text);
		}

		/// <summary>
		/// Puts appSettings entries in force until disposed, through the config system that Mono's
		/// ConfigurationManager lets System.Web swap.
		/// </summary>
		sealed class AppSettings : IInternalConfigSystem, IDisposable
		{
			/// <summary>
			/// ChangeConfigurationSystem is static and non-public, so it is reached through
			/// reflection.
			/// </summary>
			static readonly MethodInfo change = typeof(ConfigurationManager).GetMethod("ChangeConfigurationSystem", BindingFlags.Static | BindingFlags.NonPublic);
			readonly IInternalConfigSystem inner;
			readonly NameValueCollection settings;

			internal AppSettings(NameValueCollection settings)
			{
				this.settings = settings;
				// Installing this object hands back the system it replaces, which is kept for
				// delegation and restoring.
				this.inner = (IInternalConfigSystem)change.Invoke(null, new object[] { this });
			}

			/// <summary>
			/// Only appSettings is answered from the collection; every other section goes to the
			/// replaced system.
			/// </summary>
			public object GetSection(string name) { return name == "appSettings" ? this.settings : this.inner.GetSection(name); }
			public void RefreshConfig(string name) { this.inner.RefreshConfig(name); }
			public bool SupportsUserConfig { get { return this.inner.SupportsUserConfig; } }
			/// <summary>
			/// Puts the replaced configuration system back.
			/// </summary>
			public void Dispose() { change.Invoke(null, new object[] { this.inner }); }
		}
	}
}

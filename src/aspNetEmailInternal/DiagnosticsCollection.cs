using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.Caching;
using System.Web.SessionState;

namespace aspNetEmailInternal
{
	/// <summary>
	/// One section of an error report: a title and its name/value rows.
	/// </summary>
	internal class DiagnosticsCollection
	{
		internal DiagnosticsCollection(NameValueCollection items, string title, bool ignoreUnderscoreNames, bool sortItems) { throw new NotImplementedException(); }
		internal DiagnosticsCollection(HttpCookieCollection items, string title, bool ignoreUnderscoreNames, bool sortItems) { throw new NotImplementedException(); }
		internal DiagnosticsCollection(HttpApplicationState items, string title, bool ignoreUnderscoreNames, bool sortItems) { throw new NotImplementedException(); }
		internal DiagnosticsCollection(Cache items, string title, bool ignoreUnderscoreNames, bool sortItems) { throw new NotImplementedException(); }
		internal DiagnosticsCollection(HttpSessionState items, string title, bool ignoreUnderscoreNames, bool sortItems) { throw new NotImplementedException(); }
		internal static string DumpTemplate { get { throw new NotImplementedException(); } }
		internal static string DumpTitle { get { throw new NotImplementedException(); } }
		internal static string LabelText { get { throw new NotImplementedException(); } }
		internal static string MarkerPrefix { get { throw new NotImplementedException(); } }
		internal string Render() { throw new NotImplementedException(); }
		public override string ToString() { throw new NotImplementedException(); }
	}
}

using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;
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
		#region Fields

		private string title;
		private bool ignoreUnderscoreNames;
		private bool sortItems;
		private ArrayList rows = new ArrayList();

		#endregion

		#region Constructors

		internal DiagnosticsCollection(NameValueCollection items, string title, bool ignoreUnderscoreNames, bool sortItems) : this(title, ignoreUnderscoreNames, sortItems)
		{
			if(items != null)
			{
				for(int i = 0; i < items.Count; i++)
				{
					this.Add(items.Keys[i], items.Get(i));
				}
			}
		}

		internal DiagnosticsCollection(HttpCookieCollection items, string title, bool ignoreUnderscoreNames, bool sortItems) : this(title, ignoreUnderscoreNames, sortItems)
		{
			if(items != null)
			{
				for(int i = 0; i < items.Count; i++)
				{
					this.Add(items[i].Name, items[i].Value);
				}
			}
		}

		internal DiagnosticsCollection(HttpApplicationState items, string title, bool ignoreUnderscoreNames, bool sortItems) : this(title, ignoreUnderscoreNames, sortItems)
		{
			if(items != null)
			{
				for(int i = 0; i < items.Count; i++)
				{
					this.Add(items.GetKey(i), Convert.ToString(items[i]));
				}
			}
		}

		internal DiagnosticsCollection(Cache items, string title, bool ignoreUnderscoreNames, bool sortItems) : this(title, ignoreUnderscoreNames, sortItems)
		{
			if(items != null)
			{
				foreach(DictionaryEntry entry in items)
				{
					this.Add(Convert.ToString(entry.Key), Convert.ToString(entry.Value));
				}
			}
		}

		internal DiagnosticsCollection(HttpSessionState items, string title, bool ignoreUnderscoreNames, bool sortItems) : this(title, ignoreUnderscoreNames, sortItems)
		{
			if(items != null)
			{
				for(int i = 0; i < items.Count; i++)
				{
					this.Add(items.Keys[i], Convert.ToString(items[i]));
				}
			}
		}

		private DiagnosticsCollection(string title, bool ignoreUnderscoreNames, bool sortItems)
		{
			this.title = title;
			this.ignoreUnderscoreNames = ignoreUnderscoreNames;
			this.sortItems = sortItems;
		}

		#endregion

		#region Report markup

		/// <summary>
		/// Style written before the title of an Html report.
		/// </summary>
		internal static string DumpTemplate
		{
			get { return "<style type=\"text/css\">body,td{font-family:Verdana,Arial,sans-serif;font-size:9pt}h2{color:#800000}h3{background-color:#e0e0e0;padding:2px}td{vertical-align:top}</style>\r\n"; }
		}

		/// <summary>
		/// The report heading, with the request URL when there is a request. Opens the block that LabelText closes.
		/// </summary>
		internal static string DumpTitle
		{
			get
			{
				string url = string.Empty;
				try
				{
					url = HttpContext.Current.Request.Url.AbsoluteUri;
				}
				catch{}
				return "<div>\r\n<h2>" + HttpUtility.HtmlEncode(StringDecoder.Decode("ᒼᓎᓛᓟᓎᓛᒉᒮᓛᓛᓘᓛᒉᓒᓗᒉ") + url) + "</h2>\r\n";
			}
		}

		/// <summary>
		/// Closing markup written after the last section of an Html report.
		/// </summary>
		internal static string LabelText
		{
			get { return "</div>\r\n"; }
		}

		/// <summary>
		/// Marks a headline name; a value that starts with it is ready markup and is not encoded. Stripped on output.
		/// </summary>
		internal static string MarkerPrefix
		{
			get { return "\u0001"; }
		}

		#endregion

		#region Output

		/// <summary>
		/// The section as an Html heading and table.
		/// </summary>
		internal string Render()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("<h3>" + HttpUtility.HtmlEncode(this.title) + "</h3>\r\n<table cellpadding=\"3\" cellspacing=\"0\" style=\"white-space:pre-wrap\">\r\n");
			foreach(string[] row in this.Rows())
			{
				string name = HttpUtility.HtmlEncode(Strip(row[0]));
				if(IsMarked(row[0]))
				{
					name = "<b>" + name + "</b>";
				}
				string value = Strip(row[1]).Trim();
				if(!IsMarked(row[1]))
				{
					value = HttpUtility.HtmlEncode(value);
				}
				builder.Append("<tr><td>" + name + "</td><td>" + value + "</td></tr>\r\n");
			}
			builder.Append("</table>\r\n");
			return builder.ToString();
		}

		/// <summary>
		/// The section as plain text: the title, then one "name: value" line per row.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(this.title + "\r\n" + new string('-', this.title.Length) + "\r\n");
			foreach(string[] row in this.Rows())
			{
				string value = Strip(row[1]);
				if(IsMarked(row[1]))
				{
					// Marked values carry markup (the URL link), which text leaves out.
					value = Regex.Replace(value, StringDecoder.Decode("ᒥᓄᓇᒧᓆᒓᒧ"), string.Empty);
				}
				builder.Append(Strip(row[0]).TrimEnd(' ', ':') + ": " + value + "\r\n");
			}
			builder.Append("\r\n");
			return builder.ToString();
		}

		#endregion

		#region Helpers

		private void Add(string name, string value)
		{
			name = name == null ? string.Empty : name;
			// Skips the framework's own fields such as __VIEWSTATE.
			if(this.ignoreUnderscoreNames && name.StartsWith("_"))
			{
				return;
			}
			this.rows.Add(new string[]{ name, value });
		}

		private ArrayList Rows()
		{
			if(this.sortItems)
			{
				this.rows.Sort(new NameComparer());
			}
			return this.rows;
		}

		/// <summary>
		/// Orders rows by their names without the marker, ignoring case.
		/// </summary>
		private class NameComparer : IComparer
		{
			public int Compare(object a, object b)
			{
				return string.Compare(Strip(((string[])a)[0]), Strip(((string[])b)[0]), StringComparison.OrdinalIgnoreCase);
			}
		}

		private static bool IsMarked(string text)
		{
			return text != null && text.StartsWith(MarkerPrefix, StringComparison.Ordinal);
		}

		private static string Strip(string text)
		{
			return text == null ? string.Empty : text.Replace(MarkerPrefix, string.Empty);
		}

		#endregion
	}
}

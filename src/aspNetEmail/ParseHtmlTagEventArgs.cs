/*
 * Hands a single raw HTML tag and a name to a handler, which can set Cancel or Ignore and can call
 * Attributes to split the tag into name/value pairs. Attributes reparses the tag text on each
 * call, so after a handler rewrites HtmlTag it returns the new tag's attributes.
 */
#region Using namespaces

using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

using aspNetEmailInternal;

#endregion

namespace aspNetEmail
{
	[CLSCompliant(true), Serializable()]
	public class ParseHtmlTagEventArgs : EventArgs
	{
		#region Public properties

		public bool Cancel
		{
			get
			{
				return cancel;
			}
			set
			{
				cancel = value;
			}
		}

		public bool Ignore
		{
			get
			{
				return this.ignore;
			}
			set
			{
				this.ignore = value;
			}
		}

		public string HtmlTag
		{
			get
			{
				return this.htmlTag;
			}
			set
			{
				this.htmlTag = value;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		#endregion

		#region Private variables

		private bool cancel = false;

		private bool ignore = false;

		private string htmlTag;

		private string name;

		#endregion

		#region Constructors

		public ParseHtmlTagEventArgs()
		{
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Builds a fresh collection on every call. It runs the tag through a shared pattern and
		/// pairs the i-th capture of one named group with the i-th capture of another, decoding
		/// both strings with ByteFormatter before storing them.
		/// </summary>
		public NameValueCollection Attributes()
		{
			NameValueCollection ret = new NameValueCollection();

			// A null, empty or whitespace-only tag yields an empty collection rather than an
			// exception.
			if (this.HtmlTag == null ||
				this.HtmlTag.Trim().Length == 0)
			{
				return ret;
			}

			Match match = MailPatterns.HtmlTagMatcher.Match(this.HtmlTag);

			// The value group is read at the same index i, so its capture count must be at least
			// that of the name group.
			for (int i = 0; i < match.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures.Count; i++)
			{
				string name = match.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures[i].Value;

				string val = match.Groups[StringDecoder.Decode("ᓊᓝᓝᒿᓊᓕᓞᓎ")].Captures[i].Value;

				// Convert encoded characters...

				name = ByteFormatter.Decode(name);

				val = ByteFormatter.Decode(val);

				// The indexer replaces any earlier value, so when an attribute name repeats, only
				// its last value survives.
				ret[name] = val;
			}

			return ret;
		}
		#endregion
	}
}

using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;

using aspNetEmail;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Shared helpers that build, encode and convert the text of a message.
	/// </summary>
	internal static class ByteFormatter
	{
		#region Body transfer encodings

		/// <summary>
		/// Quoted-printable encodes the text as bytes of the given encoding.
		/// </summary>
		internal static string EncodeQuotedPrintable(string text, Encoding encoding, int lineLength, MailEncoding mode) { return EncodeQuotedPrintable(encoding.GetBytes(text), lineLength, mode); }

		/// <summary>
		/// Quoted-printable encodes the bytes. CRLF pairs stay hard breaks; soft breaks keep lines
		/// within lineLength, within 76 for the relaxed mode and within 998 for the minimal mode.
		/// </summary>
		internal static string EncodeQuotedPrintable(byte[] data, int lineLength, MailEncoding mode)
		{
			int max = mode == MailEncoding.QuotedPrintableMinimal ? 998 : mode == MailEncoding.QuotedPrintableRelaxed ? ConfigStrings.NumberTwo : lineLength;
			StringBuilder sb = new StringBuilder();
			int column = 0;
			for (int i = 0; i < data.Length; i++)
			{
				byte c = data[i];
				if (c == '\r' && i + 1 < data.Length && data[i + 1] == '\n')
				{
					sb.Append(ConfigStrings.LineBreak);
					column = 0;
					i++;
					continue;
				}
				bool lineEnd = i + 1 == data.Length || (data[i + 1] == '\r' && i + 2 < data.Length && data[i + 2] == '\n');
				bool encode = c == '=' || c > 126 || (c < 32 && c != '\t') || (lineEnd && (c == ' ' || c == '\t'));
				string token = encode ? "=" + c.ToString("X2") : ((char)c).ToString();
				if (column > 0 && column + token.Length > (lineEnd ? max : max - 1))
				{
					sb.Append("=" + ConfigStrings.LineBreak);
					column = 0;
				}
				sb.Append(token);
				column += token.Length;
			}
			return sb.ToString();
		}

		/// <summary>
		/// MIME base64 with 76-character lines separated by CRLF.
		/// </summary>
		internal static string EncodeBase64(byte[] data) { return System.Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks); }

		/// <summary>
		/// Base64 of the text in the named charset; an unknown or missing name falls back to
		/// Encoding.Default.
		/// </summary>
		internal static string EncodeBase64(string text, string charSet)
		{
			Encoding encoding = Encoding.Default;
			try
			{
				if (charSet != null)
				{
					encoding = Encoding.GetEncoding(charSet.Trim());
				}
			}
			catch
			{
				encoding = Encoding.Default;
			}
			return EncodeBase64(encoding.GetBytes(text));
		}


		/// <summary>
		/// The whole Content-Transfer-Encoding header line, ending in CRLF; "" for NullEncoding.
		/// </summary>
		internal static string GetTransferEncodingHeader(MailEncoding encoding)
		{
			string token;
			switch (encoding)
			{
				case MailEncoding.NullEncoding: return string.Empty;
				case MailEncoding.Base64: token = StringDecoder.Decode("ᓋᓊᓜᓎᒟᒝ"); break;
				case MailEncoding.Bit7: token = StringDecoder.Decode("ᒠᓋᓒᓝ"); break;
				case MailEncoding.Bit8: token = "8bit"; break;
				case MailEncoding.Binary: token = "binary"; break;
				default: token = "quoted-printable"; break;
			}
			return ConfigStrings.Text10 + StringDecoder.Decode("ᒉ") + token + ConfigStrings.LineBreak;
		}

		#endregion

		#region Headers

		internal static string EncodeQuotedPrintable(string text, string charSet, Encoding encoding, int maxLineLength, bool force, int firstLineOffset) { return EncodeWords(text, charSet, encoding, maxLineLength, force, firstLineOffset, false); }
		internal static string EncodeBase64(string text, string charSet, Encoding encoding, int maxLineLength, bool force, int firstLineOffset) { return EncodeWords(text, charSet, encoding, maxLineLength, force, firstLineOffset, true); }

		/// <summary>
		/// RFC 2047 encoded words (B or Q), folded with CRLF and a space so that no line is longer
		/// than maxLineLength; the first line already holds firstLineOffset characters. Pure ASCII
		/// text is only folded unless force is set.
		/// </summary>
		private static string EncodeWords(string text, string charSet, Encoding encoding, int maxLineLength, bool force, int firstLineOffset, bool base64)
		{
			if (!force && Regex.IsMatch(text, "^[\\x20-\\x7e]*$"))
			{
				return FoldLines(text, maxLineLength, ConfigStrings.LineBreak + StringDecoder.Decode("ᒉ"), firstLineOffset);
			}
			if (encoding == null)
			{
				encoding = Encoding.GetEncoding(charSet);
			}
			string prefix = "=?" + charSet + (base64 ? "?B?" : "?Q?");
			StringBuilder sb = new StringBuilder();
			byte[] word = new byte[0];
			int room = maxLineLength - firstLineOffset;
			for (int i = 0; i < text.Length; i++)
			{
				// A surrogate pair stays whole inside one encoded word.
				byte[] bytes = encoding.GetBytes(char.IsHighSurrogate(text[i]) && i + 1 < text.Length ? text.Substring(i++, 2) : text[i].ToString());
				byte[] next = new byte[word.Length + bytes.Length];
				word.CopyTo(next, 0);
				bytes.CopyTo(next, word.Length);
				if (word.Length > 0 && prefix.Length + EncodeWord(next, base64).Length + 2 > room)
				{
					sb.Append(prefix + EncodeWord(word, base64) + "?=" + ConfigStrings.LineBreak + StringDecoder.Decode("ᒉ"));
					room = maxLineLength - 1;
					next = bytes;
				}
				word = next;
			}
			return sb.Append(prefix + EncodeWord(word, base64) + "?=").ToString();
		}

		/// <summary>
		/// The text of one encoded word: base64, or Q with "_" for a space.
		/// </summary>
		private static string EncodeWord(byte[] bytes, bool base64)
		{
			if (base64)
			{
				return System.Convert.ToBase64String(bytes);
			}
			StringBuilder sb = new StringBuilder();
			foreach (byte b in bytes)
			{
				sb.Append(b == ' ' ? "_" : b < 128 && char.IsLetterOrDigit((char)b) || "!*+-/".IndexOf((char)b) > -1 ? ((char)b).ToString() : "=" + b.ToString("X2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Folds the text at spaces, putting foldSeparator in place of the space where the line
		/// would pass maxLineLength; the first line already holds firstLineOffset characters.
		/// </summary>
		internal static string FoldLines(string text, int maxLineLength, string foldSeparator, int firstLineOffset)
		{
			string[] words = text.Split(' ');
			StringBuilder sb = new StringBuilder(words[0]);
			int column = firstLineOffset + words[0].Length;
			for (int i = 1; i < words.Length; i++)
			{
				if (words[i].Length > 0 && column + 1 + words[i].Length > maxLineLength)
				{
					sb.Append(foldSeparator);
					column = 1;
				}
				else
				{
					sb.Append(' ');
					column++;
				}
				sb.Append(words[i]);
				column += words[i].Length;
			}
			return sb.ToString();
		}

		internal static string FoldHeader(string value, int firstLineOffset) { return FoldLines(value, ConfigStrings.NumberOne, ConfigStrings.LineBreak + StringDecoder.Decode("ᒉ"), firstLineOffset); }

		/// <summary>
		/// The Date header value: an RFC 822 date when the text parses as a date, otherwise the
		/// text without line breaks.
		/// </summary>
		internal static string EncodeHeaderValue(string value)
		{
			DateTime date;
			return DateTime.TryParse(value, out date) ? Rfc822Date(date) : value.Replace(StringDecoder.Decode("ᑶ"), string.Empty).Replace(StringDecoder.Decode("ᑳ"), string.Empty);
		}

		internal static string Rfc822Date(DateTime date)
		{
			TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(date);
			return date.ToString("ddd, dd MMM yyyy HH:mm:ss ", System.Globalization.CultureInfo.InvariantCulture) + (offset < TimeSpan.Zero ? "-" : "+") + offset.Duration().ToString("hhmm");
		}

		#endregion

		#region MIME type names

		/// <summary>
		/// The HTML type for Html, the plain-text type otherwise.
		/// </summary>
		internal static string MailFormatToMessageType(MailFormat format) { return format == MailFormat.Html ? StringDecoder.Decode("ᓝᓎᓡᓝᒘᓑᓝᓖᓕ") : StringDecoder.Decode("ᓝᓎᓡᓝᒘᓙᓕᓊᓒᓗ"); }
		internal static string GetMimeType(MailFormat format) { return MailFormatToMessageType(format); }

		/// <summary>
		/// The MIME type for a file extension such as ".png"; unknown or empty extensions give
		/// the preset fallback type.
		/// </summary>
		internal static string GetMimeType(string extension) { return extension == null || extension.Length < 2 ? ConfigStrings.Text04 : System.Web.MimeMapping.GetMimeMapping("x" + extension); }
		internal static string ForExtension(string fileName) { return GetMimeType(System.IO.Path.GetExtension(fileName)); }

		#endregion

		#region Files and paths

		/// <summary>
		/// Reads the whole file, sharing it with writers. Errors go to the caller.
		/// </summary>
		internal static byte[] GetFileContent(string path)
		{
			using (System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
			{
				System.IO.MemoryStream memory = new System.IO.MemoryStream();
				stream.CopyTo(memory);
				return memory.ToArray();
			}
		}

		/// <summary>
		/// Puts the platform's directory separator in place of either slash; null stays null.
		/// </summary>
		internal static string ReplaceForwardSlashesInPath(string path) { return path == null ? null : path.Replace('/', System.IO.Path.DirectorySeparatorChar).Replace('\\', System.IO.Path.DirectorySeparatorChar); }

		#endregion

		#region Other

		/// <summary>
		/// Hex and ASCII dump of a packet for the debug log, 16 bytes a line; null gives "".
		/// </summary>
		internal static string HexDump(byte[] data)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; data != null && i < data.Length; i += 16)
			{
				StringBuilder text = new StringBuilder();
				sb.Append(i.ToString("X4") + "  ");
				for (int j = i; j < i + 16; j++)
				{
					sb.Append(j < data.Length ? data[j].ToString("X2") + " " : "   ");
					if (j < data.Length)
					{
						text.Append(data[j] >= 32 && data[j] < 127 ? (char)data[j] : '.');
					}
				}
				sb.Append(" " + text + ConfigStrings.LineBreak);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Argument guard: throws ArgumentNullException when the value is null or blank.
		/// </summary>
		internal static void IsEmail(string paramName, string value)
		{
			if (value == null || value.Trim().Length == 0)
			{
				throw new ArgumentNullException(paramName);
			}
		}

		internal static string GetVersionNumber() { return typeof(ByteFormatter).Assembly.GetName().Version.ToString(); }

		#endregion

		#region Quotes and entities

		private static readonly string[] latinEntities = ("nbsp iexcl cent pound curren yen brvbar sect uml copy ordf laquo not shy reg macr deg plusmn sup2 sup3 acute micro para middot cedil sup1 ordm raquo frac14 frac12 frac34 iquest "
			+ "Agrave Aacute Acirc Atilde Auml Aring AElig Ccedil Egrave Eacute Ecirc Euml Igrave Iacute Icirc Iuml ETH Ntilde Ograve Oacute Ocirc Otilde Ouml times Oslash Ugrave Uacute Ucirc Uuml Yacute THORN szlig "
			+ "agrave aacute acirc atilde auml aring aelig ccedil egrave eacute ecirc euml igrave iacute icirc iuml eth ntilde ograve oacute ocirc otilde ouml divide oslash ugrave uacute ucirc uuml yacute thorn yuml").Split(' ');

		/// <summary>
		/// Strips one surrounding pair of double or single quotes, nothing more.
		/// </summary>
		internal static string TrimQuotes(string value)
		{
			if (value != null && value.Length > 1 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
			{
				return value.Substring(1, value.Length - 2);
			}
			return value;
		}


		/// <summary>
		/// Strips the quotes, then decodes the HTML entities of an attribute value.
		/// </summary>
		internal static string Decode(string value) { return System.Web.HttpUtility.HtmlDecode(TrimQuotes(value)); }

		/// <summary>
		/// Turns the characters above ASCII into entities: named ones where Latin-1 has a name and
		/// NamedCodes is asked for, numbered ones otherwise. The markup itself is left alone.
		/// </summary>
		internal static string HtmlEncode(string html, HtmlEncodeOption option)
		{
			if (html == null || option == HtmlEncodeOption.None)
			{
				return html;
			}
			StringBuilder sb = new StringBuilder(html.Length);
			for (int i = 0; i < html.Length; i++)
			{
				int c = html[i];
				if (c < 128)
				{
					sb.Append(html[i]);
				}
				else if (option == HtmlEncodeOption.NamedCodes && c >= 160 && c < 256)
				{
					sb.Append('&').Append(latinEntities[c - 160]).Append(';');
				}
				else
				{
					if (char.IsSurrogatePair(html, i))
					{
						c = char.ConvertToUtf32(html, i++);
					}
					sb.Append("&#").Append(c).Append(';');
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The last segment of a url or path, without its query. Never null.
		/// </summary>
		internal static string GetFileName(string location)
		{
			if (location == null)
			{
				return string.Empty;
			}
			int end = location.IndexOfAny(new char[] { '?', '#' });
			if (end > -1)
			{
				location = location.Substring(0, end);
			}
			return location.Substring(location.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
		}

		#endregion

		#region Data tables

		/// <summary>
		/// Copies the rows visible through the view, in its filter and sort order.
		/// </summary>
		internal static DataTable Convert(DataView dataView, EmailMessage msg) { return dataView.ToTable(); }

		/// <summary>
		/// Reads the whole reader into memory.
		/// </summary>
		internal static DataTable Convert(IDataReader reader, EmailMessage msg)
		{
			DataTable table = new DataTable();
			table.Load(reader);
			return table;
		}

		/// <summary>
		/// Turns a sequence into a table: rows (or row views) are imported, a scalar item fills one
		/// column named after its type, any other item one column per public property. The first
		/// item sets the columns. Returns null when the sequence yields no rows.
		/// </summary>
		internal static DataTable Convert(IEnumerable values)
		{
			DataTable table = null;
			System.ComponentModel.PropertyDescriptorCollection properties = null;
			foreach (object item in values)
			{
				DataRow row = item is DataRowView ? ((DataRowView) item).Row : item as DataRow;
				if (table == null)
				{
					table = row != null ? row.Table.Clone() : new DataTable();
					if (row == null && item is IConvertible)
					{
						table.Columns.Add(item.GetType().Name, item.GetType());
					}
					else if (row == null)
					{
						properties = System.ComponentModel.TypeDescriptor.GetProperties(item);
						foreach (System.ComponentModel.PropertyDescriptor property in properties)
						{
							Type type = Nullable.GetUnderlyingType(property.PropertyType);
							table.Columns.Add(property.Name, type != null ? type : property.PropertyType);
						}
					}
				}
				if (row != null)
				{
					table.ImportRow(row);
				}
				else if (properties == null)
				{
					table.Rows.Add(item);
				}
				else
				{
					DataRow newRow = table.NewRow();
					foreach (System.ComponentModel.PropertyDescriptor property in properties)
					{
						object value = property.GetValue(item);
						newRow[property.Name] = value != null ? value : DBNull.Value;
					}
					table.Rows.Add(newRow);
				}
			}
			return table;
		}

		/// <summary>
		/// One string column named columnName, with a row per value.
		/// </summary>
		internal static DataTable Convert(string[] values, string columnName)
		{
			DataTable table = new DataTable();
			table.Columns.Add(columnName, typeof(string));
			foreach (string value in values)
			{
				table.Rows.Add(value);
			}
			return table;
		}

		/// <summary>
		/// The empty table that the list merges fill, one address per row.
		/// </summary>
		internal static DataTable CreateMergeTable() { return Convert(new string[0], StringDecoder.Decode("ᒮᓖᓊᓒᓕᓈᒪᓍᓍᓛᓎᓜᓜ")); }

		/// <summary>
		/// No round-robin set of queue folders is configured, so this gives null and the caller
		/// uses its path resolver.
		/// </summary>
		internal static string GetQueueDirectoryFromRoundRobinSet(DateTime sendDate, string fileName, PickupFormat context) { return null; }

		#endregion

		#region Form field names

		internal static string ReplaceUnderscore(string name, bool replace) { return replace && name != null ? name.Replace('_', ' ') : name; }

		#endregion

		/// <summary>
		/// Loads, cleans and rewrites HTML content.
		/// </summary>
		internal static class ContentLoader
		{
			private const RegexOptions PatternOptions = RegexOptions.IgnoreCase | RegexOptions.Singleline;
			private static readonly Regex SelectTag = new Regex(@"<select\b[^>]*>.*?</select\s*>", PatternOptions);
			private static readonly Regex OptionTag = new Regex(@"<option\b([^>]*)>([^<]*)", PatternOptions);
			private static readonly Regex TextAreaTag = new Regex(@"<textarea\b[^>]*>(.*?)</textarea\s*>", PatternOptions);
			private static readonly Regex InputValue = new Regex(@"<input\b([^>]*?\bvalue\s*=\s*(""(?<v>[^""]*)""|'(?<v>[^']*)'|(?<v>[^\s>]*)))?[^>]*>", PatternOptions);
			private static readonly Regex AnchorTag = new Regex(@"<a\b[^>]*>(.*?)</a\s*>", PatternOptions);
			private static readonly HtmlRemovalOptions[] removalFlags = { HtmlRemovalOptions.HtmlComments, HtmlRemovalOptions.Scripts, HtmlRemovalOptions.AppletTag, HtmlRemovalOptions.ParamTag, HtmlRemovalOptions.EmbedTag,
				HtmlRemovalOptions.ObjectTag, HtmlRemovalOptions.IFrame, HtmlRemovalOptions.FrameSet, HtmlRemovalOptions.FrameTag, HtmlRemovalOptions.ViewState, HtmlRemovalOptions.EventTarget, HtmlRemovalOptions.EventArgument,
				HtmlRemovalOptions.NoScriptTag, HtmlRemovalOptions.FormTag, HtmlRemovalOptions.NoFramesTag, HtmlRemovalOptions.InputHiddenTag, HtmlRemovalOptions.InputSubmitTag, HtmlRemovalOptions.InputTag };
			private static readonly Regex[] removalPatterns = { RegexPatterns.CommentBlock, Element("script"), Element("applet"), Tag("param"), Tag(StringDecoder.Decode("ᓎᓖᓋᓎᓍ")),
				Element("object"), Element("iframe"), Element("frameset"), Tag("frame"), Input(@"name\s*=\s*['""]?__VIEWSTATE"), Input(@"name\s*=\s*['""]?__EVENTTARGET"), Input(@"name\s*=\s*['""]?__EVENTARGUMENT"),
				Element("noscript"), Tag(StringDecoder.Decode("ᓏᓘᓛᓖ")), Element("noframes"), Input(@"type\s*=\s*['""]?hidden"), Input(@"type\s*=\s*['""]?submit"), Tag(StringDecoder.Decode("ᓒᓗᓙᓞᓝ")) };

			private static Regex Element(string name) { return new Regex("<" + name + @"\b[^>]*?(/>|>.*?</" + name + @"\s*>)", PatternOptions); }
			private static Regex Tag(string name) { return new Regex("</?" + name + @"\b[^>]*>", PatternOptions); }
			private static Regex Input(string attribute) { return new Regex(@"<input\b[^>]*\b" + attribute + @"\b[^>]*>", PatternOptions); }

			internal static bool HasFlag(HtmlFormOptions options, HtmlFormOptions flag) { return (options & flag) == flag; }
			internal static bool HasOption(HtmlRemovalOptions options, HtmlRemovalOptions flag) { return (options & flag) == flag; }

			/// <summary>
			/// Removes the elements (or, for form, embed, param, frame and input, the tags) that the options select.
			/// </summary>
			internal static string RemoveHtml(string html, HtmlRemovalOptions options)
			{
				if (html == null)
				{
					return string.Empty;
				}
				for (int i = 0; i < removalFlags.Length; i++)
				{
					if (HasOption(options, removalFlags[i]))
					{
						html = removalPatterns[i].Replace(html, string.Empty);
					}
				}
				return html;
			}


			/// <summary>
			/// The tag step of HTML to text: removes what the options select and turns selects,
			/// inputs, text areas and anchors into their text as the options ask. Text between the
			/// tags is left as it is.
			/// </summary>
			internal static string ProcessTags(string html, HtmlRemovalOptions options, EmailMessage.LogCallback log, Uri baseUri, HtmlUtility utility)
			{
				// Inputs go last, so that the values of the ones kept can replace them first.
				html = RemoveHtml(html, options & ~HtmlRemovalOptions.InputTag);
				if (HasOption(options, HtmlRemovalOptions.ReplaceSelectTagWithSelectedText))
				{
					html = SelectTag.Replace(html, SelectedText);
				}
				if (HasOption(options, HtmlRemovalOptions.ReplaceInputTextAreaWithValue))
				{
					html = TextAreaTag.Replace(html, "$1");
					html = InputValue.Replace(html, "${v}");
				}
				if ((options & (HtmlRemovalOptions.AnchorTag | HtmlRemovalOptions.AnchorTagReplaceWithHref | HtmlRemovalOptions.AnchorTagHrefInBrackets)) != 0)
				{
					html = AnchorTag.Replace(html, delegate(Match m) { return AnchorText(m, options, baseUri); });
				}
				return RemoveHtml(html, options & HtmlRemovalOptions.InputTag);
			}

			/// <summary>
			/// The final clean-up of rendered HTML: the same tag step, the result still HTML.
			/// </summary>
			internal static string CleanHtml(string html, HtmlRemovalOptions options, EmailMessage.LogCallback log, Uri baseUri, HtmlUtility utility)
			{
				log("  Cleaning html with options: " + options.ToString());
				return ProcessTags(html, options, log, baseUri, utility);
			}

			/// <summary>
			/// The selected option's text, or the first option's when none is selected.
			/// </summary>
			private static string SelectedText(Match select)
			{
				MatchCollection options = OptionTag.Matches(select.Value);
				for (int i = 0; i < options.Count; i++)
				{
					if (Regex.IsMatch(options[i].Groups[1].Value, @"\bselected\b", RegexOptions.IgnoreCase))
					{
						return options[i].Groups[2].Value.Trim();
					}
				}
				return options.Count > 0 ? options[0].Groups[2].Value.Trim() : string.Empty;
			}

			/// <summary>
			/// The anchor's text, its href, or both, with the href resolved against baseUri when given.
			/// </summary>
			private static string AnchorText(Match anchor, HtmlRemovalOptions options, Uri baseUri)
			{
				string href = RegexPatterns.AnchorHref.Match(anchor.Value).Groups[StringDecoder.Decode("ᓑᓛᓎᓏ")].Value.Trim();
				if (baseUri != null && href.Length > 0)
				{
					try
					{
						href = new Uri(baseUri, href).ToString();
					}
					catch
					{
					}
				}
				if (HasOption(options, HtmlRemovalOptions.AnchorTagReplaceWithHref))
				{
					return href;
				}
				if (HasOption(options, HtmlRemovalOptions.AnchorTagHrefInBrackets) && href.Length > 0)
				{
					return anchor.Groups[1].Value + " (" + href + ")";
				}
				return anchor.Groups[1].Value;
			}

			/// <summary>
			/// The directory form of the url, e.g. http://host/dir/ for http://host/dir/page.htm. Null gives null.
			/// </summary>
			internal static string BaseUrl(Uri uri) { return uri == null ? null : new Uri(uri, "./").ToString(); }

			/// <summary>
			/// Adds a base tag inside the head (or in front of the html when there is no head),
			/// unless the html has one already.
			/// </summary>
			internal static string InsertBaseTag(string baseUrl, string html)
			{
				if (baseUrl == null || html == null || Regex.IsMatch(html, @"<base\b", RegexOptions.IgnoreCase))
				{
					return html;
				}
				string baseTag = "<base href=\"" + baseUrl + "\">";
				Match head = Regex.Match(html, @"<head\b[^>]*>", RegexOptions.IgnoreCase);
				return head.Success ? html.Insert(head.Index + head.Length, baseTag) : baseTag + html;
			}


			internal static string LocalFilePath(string fileUrl) { return new Uri(fileUrl).LocalPath; }

			/// <summary>
			/// Renders a control to a string.
			/// </summary>
			internal static string RenderControl(Control control)
			{
				System.IO.StringWriter stringWriter = new System.IO.StringWriter();
				HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
				control.RenderControl(htmlWriter);
				htmlWriter.Flush();
				return stringWriter.ToString();
			}


			/// <summary>
			/// Downloads a url. The file name comes from Content-Disposition, else from the last
			/// path segment, else from the host, so it is never empty.
			/// </summary>
			internal static byte[] GetHttpResponse(string url, out string fileName)
			{
				System.Net.WebClient client = new System.Net.WebClient();
				byte[] data = client.DownloadData(url);
				fileName = null;
				try
				{
					fileName = new System.Net.Mime.ContentDisposition(client.ResponseHeaders["Content-Disposition"]).FileName;
				}
				catch
				{
				}
				Uri uri = new Uri(url);
				if (fileName == null || fileName.Length == 0)
				{
					fileName = GetFileName(uri.AbsolutePath);
				}
				if (fileName.Length == 0)
				{
					fileName = uri.Host;
				}
				return data;
			}

			/// <summary>
			/// One item for each url(...) or @import in the css. Never null.
			/// </summary>
			internal static StyleSheetCollector GetUrlsFromCss(string css)
			{
				StyleSheetCollector urls = new StyleSheetCollector();
				for (Match m = RegexPatterns.Url.Match(css == null ? string.Empty : css); m.Success; m = m.NextMatch())
				{
					urls.Add(m.Groups["Url"].Value, m.Value);
				}
				return urls;
			}

			/// <summary>
			/// Resolves each collected url and, unless !isRelative, downloads it (local files only
			/// with AllowFileScheme). Failures are added to errors and the item is left without data;
			/// nothing is thrown. Urls of other schemes (cid:, data:) are skipped.
			/// </summary>
			internal static EmbedItem[] CollectImages(StyleSheetCollector sheets, Uri baseUrl, out string errors, bool isRelative, HtmlUtility utility)
			{
				errors = string.Empty;
				ArrayList images = new ArrayList();
				foreach (EmbedItem item in sheets)
				{
					try
					{
						Uri location = new Uri(baseUrl, item.OriginalUrl);
						if (location.Scheme != Uri.UriSchemeHttp && location.Scheme != Uri.UriSchemeHttps && !location.IsFile)
						{
							continue;
						}
						item.Location = location.ToString();
						item.Name = GetFileName(location.AbsolutePath);
						images.Add(item);
						if (isRelative && location.IsFile)
						{
							if (!utility.AllowFileScheme)
							{
								throw new EmailException("AllowFileScheme is off and cannot download content from " + item.Location);
							}
							item.ContentType = GetMimeType(System.IO.Path.GetExtension(item.Name));
							item.Data = System.IO.File.ReadAllBytes(location.LocalPath);
						}
						else if (isRelative)
						{
							item.Data = utility.DownloadBytes(item.Location, ref item.ContentType, null);
						}
					}
					catch (Exception ex)
					{
						errors += "Failed to download image " + item.OriginalUrl + ": " + ex.Message + Environment.NewLine;
					}
				}
				return (EmbedItem[])images.ToArray(typeof(EmbedItem));
			}

			/// <summary>
			/// The same, for the url() values in html or css and, unless isParentResource (a sheet
			/// or a style block), for the src and background attributes of the image-bearing tags.
			/// </summary>
			internal static EmbedItem[] CollectImages(string html, Uri baseUrl, out string errors, bool isRelative, HtmlUtility utility, bool isParentResource)
			{
				StyleSheetCollector sources = new StyleSheetCollector();
				for (Match m = RegexPatterns.StyleUrl.Match(html); m.Success; m = m.NextMatch())
				{
					sources.Add(m.Groups[StringDecoder.Decode("ᓌᓜᓜᓞᓛᓕ")].Value, m.Value);
				}
				string[] imageTags = { StringDecoder.Decode("ᓒᓖᓐ"), StringDecoder.Decode("ᓋᓘᓍᓢ"), StringDecoder.Decode("ᓝᓍ"), StringDecoder.Decode("ᓝᓑ"), StringDecoder.Decode("ᓝᓊᓋᓕᓎ"), StringDecoder.Decode("ᓒᓖᓊᓐᓎ"), StringDecoder.Decode("ᓒᓗᓙᓞᓝ") };
				foreach (Match m in MailPatterns.HtmlTagMatcher.Matches(isParentResource ? string.Empty : html))
				{
					if (Array.IndexOf(imageTags, m.Groups[StringDecoder.Decode("ᓝᓊᓐᓗᓊᓖᓎ")].Value.ToLower().Trim()) < 0)
					{
						continue;
					}
					CaptureCollection names = m.Groups[StringDecoder.Decode("ᓊᓝᓝᒷᓊᓖᓎ")].Captures;
					for (int j = 0; j < names.Count; j++)
					{
						string name = names[j].Value.ToLower();
						string value = TrimQuotes(m.Groups[StringDecoder.Decode("ᓊᓝᓝᒿᓊᓕᓞᓎ")].Captures[j].Value.Trim());
						if ((name == StringDecoder.Decode("ᓜᓛᓌ") || name == StringDecoder.Decode("ᓋᓊᓌᓔᓐᓛᓘᓞᓗᓍ")) && value.Length > 0)
						{
							sources.Add(value, m.Value);
						}
					}
				}
				return CollectImages(sources, baseUrl, out errors, isRelative, utility);
			}
		}

		/// <summary>
		/// Patterns that the HTML and MHT utilities share. Group names are the ones their callers read.
		/// </summary>
		internal static class RegexPatterns
		{
			private const RegexOptions PatternOptions = RegexOptions.IgnoreCase | RegexOptions.Singleline;
			internal static readonly Regex Url = new Regex(@"url\(\s*['""]?(?<Url>[^'"")]+?)['""]?\s*\)|@import\s+['""](?<Url>[^'""]+)['""]", PatternOptions);
			internal static readonly Regex StyleUrl = new Regex(@"url\(\s*['""]?(?<" + StringDecoder.Decode("ᓌᓜᓜᓞᓛᓕ") + @">[^'"")]+?)['""]?\s*\)", PatternOptions);
			internal static readonly Regex HtmlCss = new Regex(@"<style\b[^>]*>(?<" + StringDecoder.Decode("ᓜᓝᓢᓕᓎᓌᓘᓗᓝᓎᓗᓝᓜ") + @">.*?)</style\s*>", PatternOptions);
			internal static readonly Regex StyleBlock = HtmlCss;
			internal static readonly Regex CommentBlock = new Regex(@"<!--.*?-->", PatternOptions);
			internal static readonly Regex AnchorHref = new Regex(@"<a\b[^>]*?\bhref\s*=\s*['""]?(?<" + StringDecoder.Decode("ᓑᓛᓎᓏ") + @">[^'""\s>]*)", PatternOptions);
		}
	}
}

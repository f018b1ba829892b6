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
		internal static string QuotedPrintableEncode(string text, Encoding encoding, int lineLength, MailEncoding mode) { return EncodeQuotedPrintable(text, encoding, lineLength, mode); }
		internal static string EncodeBody(string text, Encoding encoding, int lineLength, MailEncoding mode) { return EncodeQuotedPrintable(text, encoding, lineLength, mode); }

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
					sb.Append(ConfigStrings.Text12);
					column = 0;
					i++;
					continue;
				}
				bool lineEnd = i + 1 == data.Length || (data[i + 1] == '\r' && i + 2 < data.Length && data[i + 2] == '\n');
				bool encode = c == '=' || c > 126 || (c < 32 && c != '\t') || (lineEnd && (c == ' ' || c == '\t'));
				string token = encode ? "=" + c.ToString("X2") : ((char)c).ToString();
				if (column > 0 && column + token.Length > (lineEnd ? max : max - 1))
				{
					sb.Append("=" + ConfigStrings.Text12);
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
		internal static string EncodeBytesToBase64String(byte[] data) { return EncodeBase64(data); }
		internal static string ByteArrayToBase64String(byte[] data) { return EncodeBase64(data); }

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

		internal static string WordWrap(string text, int maxLength) { return EmailMessage.WrapLines(text, maxLength); }

		/// <summary>
		/// The whole Content-Transfer-Encoding header line, ending in CRLF; "" for NullEncoding.
		/// </summary>
		internal static string EncodeToMime(MailEncoding encoding)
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
			return ConfigStrings.Text10 + StringDecoder.Decode("ᒉ") + token + ConfigStrings.Text12;
		}
		internal static string GetTransferEncodingHeader(MailEncoding encoding) { return EncodeToMime(encoding); }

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
				return FoldLines(text, maxLineLength, ConfigStrings.Text12 + StringDecoder.Decode("ᒉ"), firstLineOffset);
			}
			if (encoding == null)
			{
				encoding = Encoding.GetEncoding(charSet);
			}
			string prefix = "=?" + charSet + (base64 ? "?B?" : "?Q?");
			StringBuilder sb = new StringBuilder();
			System.Collections.Generic.List<byte> word = new System.Collections.Generic.List<byte>();
			int room = maxLineLength - firstLineOffset;
			for (int i = 0; i < text.Length; i++)
			{
				// A surrogate pair stays whole inside one encoded word.
				byte[] bytes = encoding.GetBytes(char.IsHighSurrogate(text[i]) && i + 1 < text.Length ? text.Substring(i++, 2) : text[i].ToString());
				System.Collections.Generic.List<byte> next = new System.Collections.Generic.List<byte>(word);
				next.AddRange(bytes);
				if (word.Count > 0 && prefix.Length + EncodeWord(next.ToArray(), base64).Length + 2 > room)
				{
					sb.Append(prefix + EncodeWord(word.ToArray(), base64) + "?=" + ConfigStrings.Text12 + StringDecoder.Decode("ᒉ"));
					room = maxLineLength - 1;
					next = new System.Collections.Generic.List<byte>(bytes);
				}
				word = next;
			}
			return sb.Append(prefix + EncodeWord(word.ToArray(), base64) + "?=").ToString();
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

		internal static string ParseHttpHeaderContentDisposition(string value, int firstLineOffset) { return FoldLines(value, ConfigStrings.NumberOne, ConfigStrings.Text12 + StringDecoder.Decode("ᒉ"), firstLineOffset); }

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
		/// text/html for Html, text/plain otherwise.
		/// </summary>
		internal static string MailFormatToMessageType(MailFormat format) { return format == MailFormat.Html ? StringDecoder.Decode("ᓝᓎᓡᓝᒘᓑᓝᓖᓕ") : StringDecoder.Decode("ᓝᓎᓡᓝᒘᓙᓕᓊᓒᓗ"); }
		internal static string GetMimeType(MailFormat format) { return MailFormatToMessageType(format); }
		internal static string GetContentType(MailFormat format) { return MailFormatToMessageType(format); }
		internal static string GetTypeString(MailFormat format) { return MailFormatToMessageType(format); }
		internal static string AsString(MailFormat format) { return MailFormatToMessageType(format); }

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
		internal static byte[] GetLocalFile(string path) { return GetFileContent(path); }
		internal static byte[] CopyFileToByteArray(string path) { return GetFileContent(path); }

		/// <summary>
		/// Puts the platform's directory separator in place of either slash; null stays null.
		/// </summary>
		internal static string ReplaceForwardSlashesInPath(string path) { return path == null ? null : path.Replace('/', System.IO.Path.DirectorySeparatorChar).Replace('\\', System.IO.Path.DirectorySeparatorChar); }
		internal static string Normalize(string path) { return ReplaceForwardSlashesInPath(path); }

		#endregion

		#region Other

		/// <summary>
		/// Hex and ASCII dump of a packet for the debug log, 16 bytes a line; null gives "".
		/// </summary>
		internal static string ᐂ(byte[] data)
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
				sb.Append(" " + text + ConfigStrings.Text12);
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

		internal static string TrimQuotes(string value) { throw new NotImplementedException(); }
		internal static string RemoveQuotes(string value) { throw new NotImplementedException(); }
		internal static string Decode(string value) { throw new NotImplementedException(); }
		internal static string ᐇ(string value) { throw new NotImplementedException(); }
		internal static string HtmlEncode(string html, HtmlEncodeOption option) { throw new NotImplementedException(); }
		internal static string GetFileName(string location) { throw new NotImplementedException(); }

		#endregion

		#region Data tables

		internal static DataTable Convert(DataView dataView, EmailMessage msg) { throw new NotImplementedException(); }
		internal static DataTable RestrictDataViewToDataTable(DataView dataView, EmailMessage msg) { throw new NotImplementedException(); }
		internal static DataTable GetToAndFromTable(DataView dataView, EmailMessage msg) { throw new NotImplementedException(); }
		internal static DataTable Convert(IDataReader reader, EmailMessage msg) { throw new NotImplementedException(); }
		internal static DataTable DataReaderToTable(IDataReader reader, EmailMessage msg) { throw new NotImplementedException(); }
		internal static DataTable Convert(IEnumerable values) { throw new NotImplementedException(); }
		internal static DataTable GetTable(IEnumerable values) { throw new NotImplementedException(); }
		internal static DataTable GetNewMailMergeStandardTable(IEnumerable values) { throw new NotImplementedException(); }
		internal static DataTable Convert(string[] values, string columnName) { throw new NotImplementedException(); }
		internal static DataTable CreateMergeTable() { throw new NotImplementedException(); }
		internal static DataTable GetNewMailMergeStandardTable() { throw new NotImplementedException(); }
		internal static DataTable CreateTable() { throw new NotImplementedException(); }
		internal static string GetQueueDirectoryFromRoundRobinSet(DateTime sendDate, string fileName, PickupFormat context) { throw new NotImplementedException(); }

		#endregion

		#region Form field names

		internal static string ReplaceUnderscore(string name, bool replace) { return replace && name != null ? name.Replace('_', ' ') : name; }
		internal static string ReplaceUnderScore(string name, bool replace) { return ReplaceUnderscore(name, replace); }

		#endregion

		/// <summary>
		/// Loads, cleans and rewrites HTML content.
		/// </summary>
		internal static class ContentLoader
		{
			internal static bool HasFlag(HtmlFormOptions options, HtmlFormOptions flag) { return (options & flag) == flag; }
			internal static bool HasOption(HtmlRemovalOptions options, HtmlRemovalOptions flag) { return (options & flag) == flag; }
			internal static bool RemoveNecessaryContent(HtmlRemovalOptions options, HtmlRemovalOptions flag) { return HasOption(options, flag); }
			internal static string RemoveHtml(string html, HtmlRemovalOptions options) { throw new NotImplementedException(); }
			internal static string RemoveUnnecessaryContent(string html, HtmlRemovalOptions options) { throw new NotImplementedException(); }
			internal static string StripHTML(string html, HtmlRemovalOptions options) { throw new NotImplementedException(); }
			internal static string ProcessTags(string html, HtmlRemovalOptions options, EmailMessage.LogCallback log, Uri baseUri, HtmlUtility utility) { throw new NotImplementedException(); }
			internal static string CleanHtml(string html, HtmlRemovalOptions options, EmailMessage.LogCallback log, Uri baseUri, HtmlUtility utility) { throw new NotImplementedException(); }
			internal static string BaseUrl(Uri uri) { throw new NotImplementedException(); }
			internal static string GetCharsetFromUri(Uri uri) { throw new NotImplementedException(); }
			internal static string InsertBaseTag(string baseUrl, string html) { throw new NotImplementedException(); }
			internal static string NormalizeTextFromHTML(string baseUrl, string text) { throw new NotImplementedException(); }
			internal static string LocalFilePath(string fileUrl) { throw new NotImplementedException(); }
			internal static string RenderControl(Control control) { throw new NotImplementedException(); }
			internal static string GetControlContent(Control control) { throw new NotImplementedException(); }
			internal static byte[] GetHttpResponse(string url, out string fileName) { throw new NotImplementedException(); }
			internal static StyleSheetCollector GetUrlsFromCss(string css) { throw new NotImplementedException(); }
			internal static EmbedItem[] CollectImages(StyleSheetCollector sheets, Uri baseUrl, out string errors, bool isRelative, HtmlUtility utility) { throw new NotImplementedException(); }
			internal static EmbedItem[] CollectImages(string html, Uri baseUrl, out string errors, bool isRelative, HtmlUtility utility, bool isParentResource) { throw new NotImplementedException(); }
		}

		/// <summary>
		/// Patterns that the HTML and MHT utilities share.
		/// </summary>
		internal static class RegexPatterns
		{
			internal static readonly Regex Url = null;
			internal static readonly Regex StyleUrl = null;
			internal static readonly Regex HtmlCss = null;
			internal static readonly Regex StyleBlock = null;
			internal static readonly Regex CommentBlock = null;
			internal static readonly Regex AnchorHref = null;
		}
	}
}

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

		internal static string EncodeQuotedPrintable(string text, Encoding encoding, int lineLength, MailEncoding mode) { throw new NotImplementedException(); }
		internal static string QuotedPrintableEncode(string text, Encoding encoding, int lineLength, MailEncoding mode) { throw new NotImplementedException(); }
		internal static string EncodeBody(string text, Encoding encoding, int lineLength, MailEncoding mode) { throw new NotImplementedException(); }
		internal static string EncodeQuotedPrintable(byte[] data, int lineLength, MailEncoding mode) { throw new NotImplementedException(); }
		internal static string EncodeBase64(byte[] data) { throw new NotImplementedException(); }
		internal static string EncodeBytesToBase64String(byte[] data) { throw new NotImplementedException(); }
		internal static string ByteArrayToBase64String(byte[] data) { throw new NotImplementedException(); }
		internal static string EncodeBase64(string text, string charSet) { throw new NotImplementedException(); }
		internal static string WordWrap(string text, int maxLength) { throw new NotImplementedException(); }
		internal static string EncodeToMime(MailEncoding encoding) { throw new NotImplementedException(); }
		internal static string GetTransferEncodingHeader(MailEncoding encoding) { throw new NotImplementedException(); }

		#endregion

		#region Headers

		internal static string EncodeQuotedPrintable(string text, string charSet, Encoding encoding, int maxLineLength, bool force, int firstLineOffset) { throw new NotImplementedException(); }
		internal static string EncodeBase64(string text, string charSet, Encoding encoding, int maxLineLength, bool force, int firstLineOffset) { throw new NotImplementedException(); }
		internal static string FoldLines(string text, int maxLineLength, string foldSeparator, int firstLineOffset) { throw new NotImplementedException(); }
		internal static string ParseHttpHeaderContentDisposition(string value, int firstLineOffset) { throw new NotImplementedException(); }
		internal static string EncodeHeaderValue(string value) { throw new NotImplementedException(); }
		internal static string Rfc822Date(DateTime date) { throw new NotImplementedException(); }

		#endregion

		#region MIME type names

		internal static string MailFormatToMessageType(MailFormat format) { throw new NotImplementedException(); }
		internal static string GetMimeType(MailFormat format) { throw new NotImplementedException(); }
		internal static string GetContentType(MailFormat format) { throw new NotImplementedException(); }
		internal static string GetTypeString(MailFormat format) { throw new NotImplementedException(); }
		internal static string AsString(MailFormat format) { throw new NotImplementedException(); }
		internal static string GetMimeType(string extension) { throw new NotImplementedException(); }
		internal static string ForExtension(string fileName) { throw new NotImplementedException(); }

		#endregion

		#region Files and paths

		internal static byte[] GetFileContent(string path) { throw new NotImplementedException(); }
		internal static byte[] GetLocalFile(string path) { throw new NotImplementedException(); }
		internal static byte[] CopyFileToByteArray(string path) { throw new NotImplementedException(); }
		internal static string ReplaceForwardSlashesInPath(string path) { throw new NotImplementedException(); }
		internal static string Normalize(string path) { throw new NotImplementedException(); }

		#endregion

		#region Other

		internal static string ᐂ(byte[] data) { throw new NotImplementedException(); }
		internal static void IsEmail(string paramName, string value) { throw new NotImplementedException(); }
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

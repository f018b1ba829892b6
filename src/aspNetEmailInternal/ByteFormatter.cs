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

		/// <summary>
		/// Copies the rows visible through the view, in its filter and sort order.
		/// </summary>
		internal static DataTable Convert(DataView dataView, EmailMessage msg) { return dataView.ToTable(); }
		internal static DataTable RestrictDataViewToDataTable(DataView dataView, EmailMessage msg) { return Convert(dataView, msg); }
		internal static DataTable GetToAndFromTable(DataView dataView, EmailMessage msg) { return Convert(dataView, msg); }

		/// <summary>
		/// Reads the whole reader into memory.
		/// </summary>
		internal static DataTable Convert(IDataReader reader, EmailMessage msg)
		{
			DataTable table = new DataTable();
			table.Load(reader);
			return table;
		}
		internal static DataTable DataReaderToTable(IDataReader reader, EmailMessage msg) { return Convert(reader, msg); }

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
							table.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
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
						newRow[property.Name] = property.GetValue(item) ?? DBNull.Value;
					}
					table.Rows.Add(newRow);
				}
			}
			return table;
		}
		internal static DataTable GetTable(IEnumerable values) { return Convert(values); }
		internal static DataTable GetNewMailMergeStandardTable(IEnumerable values) { return Convert(values); }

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
		internal static DataTable GetNewMailMergeStandardTable() { return CreateMergeTable(); }
		internal static DataTable CreateTable() { return CreateMergeTable(); }

		/// <summary>
		/// No round-robin set of queue folders is configured, so this gives null and the caller
		/// uses its path resolver.
		/// </summary>
		internal static string GetQueueDirectoryFromRoundRobinSet(DateTime sendDate, string fileName, PickupFormat context) { return null; }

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

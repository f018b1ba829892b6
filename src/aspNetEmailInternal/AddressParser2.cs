using System;
using System.Collections;

using aspNetEmail;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Splits address lists, decodes MIME text and turns parsed parts into message parts.
	/// </summary>
	internal static class AddressParser2
	{
		internal static string[] SplitAddresses(string value) { throw new NotImplementedException(); }
		internal static string Unquote(string value) { throw new NotImplementedException(); }
		internal static string DecodeQuotedPrintable(string text, string charset) { throw new NotImplementedException(); }
		internal static string DecodeBase64(string text, string charset) { throw new NotImplementedException(); }
		internal static byte[] DecodeBase64Bytes(string text) { throw new NotImplementedException(); }
		internal static string DecodeUtf7(string text) { throw new NotImplementedException(); }
		internal static MimePart FindPart(ArrayList parts, string subtype) { throw new NotImplementedException(); }
		internal static MimeBodyPart CreateMimeBodyPart(MimePart part) { throw new NotImplementedException(); }
		internal static EmbeddedObject CreateEmbeddedObject(MimePart part) { throw new NotImplementedException(); }
		internal static Attachment CreateAttachment(MimePart part) { throw new NotImplementedException(); }
		internal static DateTime EmailDateToDateTime(string value) { throw new NotImplementedException(); }
		internal static string SafeUTF8StringDecode(string base64, string charset) { throw new NotImplementedException(); }
		internal static string GetStringByEncoding(string text, string encodingName) { throw new NotImplementedException(); }
		internal static string QuotedPrintableEncode(string text) { throw new NotImplementedException(); }
		internal static string ᐁ(string value, string charset) { return DecodeQuotedPrintable(value, charset); }
		internal static string ᐂ(string value, string charset) { return DecodeBase64(value, charset); }
		internal static string[] ᐁ(string text) { throw new NotImplementedException(); }
	}
}

using System;
using System.Collections;
using System.Text;

using aspNetEmail;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Splits address lists, decodes MIME text and turns parsed parts into message parts.
	/// </summary>
	internal static class AddressParser2
	{
		#region Addresses

		/// <summary>
		/// Splits at commas and semicolons that are outside quotes and angle brackets. Entries are
		/// trimmed and empty ones dropped.
		/// </summary>
		internal static string[] SplitAddresses(string value)
		{
			ArrayList list = new ArrayList();
			StringBuilder entry = new StringBuilder();
			bool inQuotes = false;
			bool inBrackets = false;

			foreach (char c in value + ",")
			{
				if (c == '"')
				{
					inQuotes = !inQuotes;
				}
				else if (c == '<' && !inQuotes)
				{
					inBrackets = true;
				}
				else if (c == '>' && !inQuotes)
				{
					inBrackets = false;
				}
				else if ((c == ',' || c == ';') && !inQuotes && !inBrackets)
				{
					if (entry.ToString().Trim().Length > 0)
					{
						list.Add(entry.ToString().Trim());
					}
					entry.Length = 0;
					continue;
				}
				entry.Append(c);
			}

			return (string[])list.ToArray(typeof(string));
		}

		internal static string Unquote(string value)
		{
			if (value != null && value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
			{
				return value.Substring(1, value.Length - 2);
			}
			return value;
		}

		#endregion

		#region Decoding

		internal static string DecodeQuotedPrintable(string text, string charset)
		{
			return Encoding.GetEncoding(charset).GetString(MimePart.DecodeQuotedPrintableBytes(text));
		}

		internal static string DecodeBase64(string text, string charset)
		{
			return Encoding.GetEncoding(charset).GetString(DecodeBase64Bytes(text));
		}

		/// <summary>
		/// Whitespace, line breaks included, is skipped.
		/// </summary>
		internal static byte[] DecodeBase64Bytes(string text)
		{
			return Convert.FromBase64String(text);
		}

		internal static string DecodeUtf7(string text)
		{
			return Encoding.UTF7.GetString(Encoding.ASCII.GetBytes(text));
		}

		/// <summary>
		/// Decodes a base64 body in the charset, UTF-8 when none is given. Text that is not base64
		/// is returned unchanged.
		/// </summary>
		internal static string SafeUTF8StringDecode(string base64, string charset)
		{
			try
			{
				return (charset == null || charset.Length == 0 ? Encoding.UTF8 : Encoding.GetEncoding(charset)).GetString(DecodeBase64Bytes(base64));
			}
			catch
			{
				return base64;
			}
		}

		internal static string GetStringByEncoding(string text, string encodingName)
		{
			return SafeUTF8StringDecode(text, encodingName);
		}

		internal static string QuotedPrintableEncode(string text)
		{
			return ByteFormatter.EncodeQuotedPrintable(text, Encoding.Default, 72, MailEncoding.QuotedPrintable);
		}


		/// <summary>
		/// Splits at CRLF, LF or CR. Null gives an empty array.
		/// </summary>
		internal static string[] SplitLines(string text)
		{
			if (text == null)
			{
				return new string[0];
			}
			return text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
		}

		/// <summary>
		/// Reads an RFC 2822 date; a trailing comment such as "(UTC)" is ignored. The time is
		/// the sender's clock time. Throws when the text is not a date.
		/// </summary>
		internal static DateTime EmailDateToDateTime(string value)
		{
			int comment = value.IndexOf('(');
			if (comment > -1)
			{
				value = value.Substring(0, comment);
			}
			return DateTimeOffset.Parse(value, System.Globalization.CultureInfo.InvariantCulture).DateTime;
		}

		#endregion

		#region Parts

		/// <summary>
		/// The first part whose content type ends with the subtype, or null.
		/// </summary>
		internal static MimePart FindPart(ArrayList parts, string subtype)
		{
			foreach (MimePart part in parts)
			{
				if (HasSubtype(part, subtype))
				{
					return part;
				}
			}
			return null;
		}

		/// <summary>
		/// The body holds the decoded text.
		/// </summary>
		internal static MimeBodyPart CreateMimeBodyPart(MimePart part)
		{
			if (part == null)
			{
				return null;
			}

			MimeBodyPart body = new MimeBodyPart(part.GetBodyText(), HasSubtype(part, StringDecoder.Decode("ᒘᓑᓝᓖᓕ")) ? MailFormat.Html : MailFormat.Text);
			body.CharSet = part.GetCharsetName();
			body.ContentLocation = part.Location;
			return body;
		}

		internal static EmbeddedObject CreateEmbeddedObject(MimePart part)
		{
			if (part == null)
			{
				return null;
			}

			EmbeddedObject obj = new EmbeddedObject(NameOf(part), part.GetBodyBytes(), part.Location, part.ContentType);
			obj.ContentID = part.ContentId;
			obj.FileName = part.FileName;
			obj.ContentDisposition = part.Disposition;
			obj.ContentDescription = part.Description;
			return obj;
		}

		/// <summary>
		/// Name comes from the content-type name, else the disposition file name; it stays null
		/// when both are empty.
		/// </summary>
		internal static Attachment CreateAttachment(MimePart part)
		{
			if (part == null)
			{
				return null;
			}

			Attachment att = new Attachment();
			att.Name = NameOf(part);
			att.FileName = part.FileName;
			att.ContentType = part.ContentType;
			att.ContentDisposition = part.Disposition;
			att.Data = part.GetBodyBytes();

			if (part.Location.Length > 0)
			{
				att.AddHeader(ConfigStrings.Text09.TrimEnd(':'), part.Location);
			}
			if (part.ContentId.Length > 0)
			{
				att.AddHeader("Content-ID", "<" + part.ContentId + ">");
			}
			return att;
		}

		private static bool HasSubtype(MimePart part, string subtype)
		{
			return part.ContentType.ToLower(System.Globalization.CultureInfo.CurrentCulture).EndsWith(subtype);
		}

		private static string NameOf(MimePart part)
		{
			if (part.ContentName != null && part.ContentName.Length > 0)
			{
				return part.ContentName;
			}
			if (part.FileName != null && part.FileName.Length > 0)
			{
				return part.FileName;
			}
			return null;
		}

		#endregion
	}
}

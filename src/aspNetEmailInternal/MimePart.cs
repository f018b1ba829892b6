/*
 * Parses a MIME entity into a tree of parts and maps the top-level part onto an
 * aspNetEmail.EmailMessage. Each constructor hands a MimeReader and a shared list to Parse, and
 * ApplyHeader copies matching header values into the part's string fields. The IsAttachment,
 * IsInline and IsImage tests, the transfer-encoding name and the inherited charset all read those
 * fields. ParseMessage builds the root part, then reads its headers in a fixed series of sections,
 * picks the body, and sorts the remaining parts in the shared list into body parts, attachments
 * and embedded objects. Each header section catches its own exceptions and rethrows them as
 * EmailParseException only when parseStrict is true; otherwise that section is skipped.
 */
using System;

namespace aspNetEmailInternal
{
	internal partial class MimePart
	{
		/// <summary>
		/// Every string field starts as an empty string, so a part with no matching header reports
		/// "" rather than null, and checks such as transferEncoding.Length rely on that.
		/// </summary>
		private string charset = string.Empty;
		private string disposition = string.Empty;
		private string description = string.Empty;
		private string contentId = string.Empty;
		private string location = string.Empty;
		private string contentType = string.Empty;
		private string transferEncoding = string.Empty;
		/// <summary>
		/// UTF-8 with no byte order mark and no exception on invalid bytes; the constructors'
		/// encoding argument goes to the reader, not into this field.
		/// </summary>
		private System.Text.Encoding encoding = new System.Text.UTF8Encoding(false, false);
		private string fileName = string.Empty;
		private string contentName = string.Empty;
		private string preamble = string.Empty;
		private string content = string.Empty;
		/// <summary>
		/// Header list read by FindHeader and ReapplyUtf7Headers; when it is null, FindHeader
		/// returns null and the reapply step does nothing.
		/// </summary>
		private System.Collections.ArrayList headers;
		private byte[] rawData;

		/// <summary>
		/// Null for the root part; GetCharsetName walks this chain upward to inherit a charset.
		/// </summary>
		private MimePart parent = null;

		internal string Charset
		{
			get { return charset; }
		}

		internal string Disposition
		{
			get { return disposition; }
		}

		internal string Description
		{
			get { return description; }
		}

		internal string ContentId
		{
			get { return contentId; }
		}

		internal string Location
		{
			get { return location; }
		}

		internal string ContentType
		{
			get { return contentType; }
		}

		internal string TransferEncoding
		{
			get { return transferEncoding; }
		}

		internal System.Text.Encoding TextEncoding
		{
			get
			{
				// Recreates the default UTF-8 encoding if the field was cleared, so callers never
				// get null.
				if (encoding == null)
				{
					encoding = new System.Text.UTF8Encoding(false, false);
				}
				return encoding;
			}
		}

		internal string FileName
		{
			get { return fileName; }
		}

		internal string ContentName
		{
			get { return contentName; }
		}

		internal MimePart Parent
		{
			get { return parent; }
		}

		internal string Preamble
		{
			get { return preamble; }
		}

		internal string Content
		{
			get { return content; }
		}

		internal MimePart(string text, System.Text.Encoding encoding, System.Collections.ArrayList mimeParts, MimePart parent)
		{
			this.parent = parent;
			MimeReader reader = new MimeReader(text, encoding);
			// A null list is replaced by a fresh local one, so parts collected by this call are
			// not visible to the caller in that case.
			if (mimeParts == null)
			{
				mimeParts = new System.Collections.ArrayList();
			}
			Parse(reader, mimeParts);
		}

		internal MimePart(byte[] data, System.Text.Encoding encoding, System.Collections.ArrayList mimeParts, MimePart parent)
		{
			this.parent = parent;
			MimeReader reader = new MimeReader(data, encoding);
			// Unlike the text constructor, the list is passed on exactly as given.
			Parse(reader, mimeParts);
		}

		internal MimePart(MimeReader reader, System.Collections.ArrayList mimeParts, MimePart parent)
		{
			this.parent = parent;
			// ParseMessage uses this overload with a new list and a null parent to build the root
			// part.
			Parse(reader, mimeParts);
		}

		//-=-=-=-=-=-=-=-=-=-=-=-
		// Headers
		//-=-=-=-=-=-=-=-=-=-=-=-

		private void ApplyHeader(HeaderField header)
		{
			// The name is lowercased with the current culture and compared with exact decoded
			// tokens; a header that matches none of them leaves every field unchanged.
			string name = header.Name.ToLower(System.Globalization.CultureInfo.CurrentCulture);

			if (name == StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓝᓢᓙᓎ"))
			{
				contentType = header.Value;

				// The charset is overwritten only when the parameter is present, so a value set
				// earlier survives a header without it.
				if (header.Parameters[StringDecoder.Decode("ᓌᓑᓊᓛᓜᓎᓝ")] != null)
				{
					charset = header.Parameters[StringDecoder.Decode("ᓌᓑᓊᓛᓜᓎᓝ")];
				}

				// contentName is always reassigned, even when the parameter is absent from this
				// header.
				contentName = AddressParser2.Unquote(header.Parameters[StringDecoder.Decode("ᓗᓊᓖᓎ")]);
			}
			else if (name == StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓝᓛᓊᓗᓜᓏᓎᓛᒖᓎᓗᓌᓘᓍᓒᓗᓐ"))
			{
				transferEncoding = header.Value;
			}
			else if (name == StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓍᓒᓜᓙᓘᓜᓒᓝᓒᓘᓗ"))
			{
				disposition = header.Value;
				// As with contentName, fileName is reassigned on every matching header, whether or
				// not the parameter exists.
				fileName = AddressParser2.Unquote(header.Parameters[StringDecoder.Decode("ᓏᓒᓕᓎᓗᓊᓖᓎ")]);
			}
			else if (name == StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓕᓘᓌᓊᓝᓒᓘᓗ"))
			{
				location = header.Value;
			}
			else if (name == StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓒᓍ"))
			{
				contentId = header.Value;

				if (contentId != null)
				{
					// Whitespace is trimmed first, then every leading and trailing '<' or '>'; for
					// example " <abc@x> " becomes "abc@x". IsInline treats any non-empty result as
					// inline.
					contentId = contentId.Trim();
					this.contentId = contentId.Trim(new char[2] { '<', '>' });
				}
			}
			else if (name == StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓍᓎᓜᓌᓛᓒᓙᓝᓒᓘᓗ"))
			{
				description = header.Value;
			}
		}

		private void DecodeUtf7Headers()
		{
			// Runs the reapply step only when the part's own charset, lowercased, equals the
			// decoded token; an inherited charset is not considered here.
			if (Charset != null && Charset.ToLower(System.Globalization.CultureInfo.CurrentCulture) == StringDecoder.Decode("ᓞᓝᓏᒖᒠ"))
			{
				ReapplyUtf7Headers();
			}
		}

		private void ReapplyUtf7Headers()
		{
			if (headers != null)
			{
				for (int i = 0; i < headers.Count; i++)
				{
					HeaderField header = (HeaderField)headers[i];
					// Each header is rendered back to text and converted to ASCII bytes, where
					// non-ASCII characters become '?'. The bytes are decoded as UTF-7 and parsed
					// into the same HeaderField object. ApplyHeader then runs again so the fields
					// reflect the decoded values.
					string text = header.ToString();
					byte[] bytes = System.Text.Encoding.ASCII.GetBytes(text);
					text = System.Text.Encoding.UTF7.GetString(bytes);
					header.Parse(text);
					ApplyHeader(header);
				}
			}
		}

		internal bool HasHeader(string name)
		{
			// A thin wrapper over FindHeader, so it follows the same case-insensitive, first-match
			// rules.
			if (FindHeader(name) != null)
			{
				return true;
			}
			return false;
		}

		internal HeaderField FindHeader(string name)
		{
			if (headers == null)
			{
				return null;
			}

			// A null name throws here; the lookup is case-insensitive and ignores surrounding
			// whitespace on both sides.
			name = name.Trim().ToLower(System.Globalization.CultureInfo.CurrentCulture);

			HeaderField result = null;

			for (int i = 0; i < headers.Count; i++)
			{
				HeaderField header = (HeaderField)headers[i];

				// The loop stops at the first match, so when a header name repeats, only its first
				// occurrence is ever returned; headers with a null Name are skipped.
				if (header.Name != null && header.Name.ToLower(System.Globalization.CultureInfo.CurrentCulture).Trim() == name)
				{
					result = header;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Checks only whether Disposition contains the decoded token. The content type is never
		/// looked at.
		/// </summary>
		internal bool IsImage()
		{
            bool result = false;

			if (Disposition != null && Disposition.Length > 0)
			{
				// The match is a case-insensitive substring test, so the token may appear anywhere
				// in the disposition; a null or empty disposition gives false.
				string text = Disposition.ToLower(System.Globalization.CultureInfo.CurrentCulture);

				if (text.IndexOf(StringDecoder.Decode("ᓒᓗᓕᓒᓗᓎ")) > -1)
				{
					result = true;
				}
			}

			return result;
		}

		/// <summary>
		/// When Disposition is set, only Disposition decides the result. ContentType is checked only
		/// when Disposition is empty.
		/// </summary>
		internal bool IsAttachment()
		{
			bool result = false;

			if (Disposition != null && Disposition.Length > 0)
			{
				string text = Disposition.ToLower(System.Globalization.CultureInfo.CurrentCulture);

				// The second token is the same one IsImage looks for, so every part IsImage
				// accepts also passes this test.
				if (text.IndexOf(StringDecoder.Decode("ᓊᓝᓝᓊᓌᓑᓖᓎᓗᓝ")) > -1 || text.IndexOf(StringDecoder.Decode("ᓒᓗᓕᓒᓗᓎ")) > -1)
				{
					result = true;
				}
			}
			else if (ContentType != null && ContentType.Length > 0)
			{
				// A substring match on the lowercased content type, so parameters or extra text
				// around the token still match.
				if (ContentType.ToLower(System.Globalization.CultureInfo.CurrentCulture).IndexOf(StringDecoder.Decode("ᓖᓎᓜᓜᓊᓐᓎ")) > -1)
				{
					result = true;
				}
				else if (Disposition.Length == 0 && Location.Length == 0 && ContentId.Length == 0 && ContentType.ToLower(System.Globalization.CultureInfo.CurrentCulture).IndexOf(StringDecoder.Decode("ᓊᓙᓙᓕᓒᓌᓊᓝᓒᓘᓗ")) > -1)
				{
					result = true;
				}
			}

			return result;
		}

		/// <summary>
		/// A Disposition match wins over everything else. After that, a non-empty content id or
		/// location is enough to make the part inline.
		/// </summary>
		internal bool IsInline()
		{
			bool result = false;

			if (Disposition != null && Disposition.Length > 0)
			{
				string text = Disposition.ToLower(System.Globalization.CultureInfo.CurrentCulture);

				// This is the same token as the first one in IsAttachment; a disposition
				// containing it returns false even when a content id or location is set.
				if (text.IndexOf(StringDecoder.Decode("ᓊᓝᓝᓊᓌᓑᓖᓎᓗᓝ")) > -1)
				{
					return false;
				}
			}

			if (ContentId != null && ContentId.Length > 0)
			{
				return true;
			}

			if (Location != null && Location.Length > 0)
			{
				return true;
			}

			return result;
		}

		//-=-=-=-=-=-=-=-=-=-=-=-
		// Transfer encoding
		//-=-=-=-=-=-=-=-=-=-=-=-

		internal string GetTransferEncodingName()
		{
			string result = null;

			// An empty encoding yields null, which ResolveEncoding maps to NullEncoding and which
			// makes GetBodyText and GetBodyBytes take their non-decoding paths.
			if (transferEncoding.Length > 0)
			{
				string t = transferEncoding.Trim().ToLower(System.Globalization.CultureInfo.CurrentCulture);

				// Prefix tests on the trimmed, lowercased value map each recognized encoding to a
				// short canonical name. Those names are what ResolveEncoding, GetBodyText and
				// GetBodyBytes compare against. Trailing text after a prefix still matches, and an
				// unrecognized value stays null.
				if (t.StartsWith(StringDecoder.Decode("ᓚᓞᓘᓝᓎᓍ")))
				{
					result = StringDecoder.Decode("ᓚᓙ");
				}
                else if (t.StartsWith(StringDecoder.Decode("ᓋᓊᓜᓎ")))
				{
					result = StringDecoder.Decode("ᓋᓊᓜᓎᒟᒝ");
                }
                else if (t.StartsWith(StringDecoder.Decode("ᒠᓋᓒᓝ")))
                {
                    result = StringDecoder.Decode("ᒠᓋᓒᓝ");
                }
            }

			return result;
		}

		internal aspNetEmail.MailEncoding ResolveEncoding()
		{
			string text = GetTransferEncodingName();

			// NullEncoding is the "unknown or absent" result; ParseMessage uses it as the signal
			// not to set ContentTransferEncoding.
			aspNetEmail.MailEncoding result = aspNetEmail.MailEncoding.NullEncoding;

			if (text != null)
			{
				if (text == StringDecoder.Decode("ᓚᓙ"))
				{
					result = aspNetEmail.MailEncoding.QuotedPrintableMinimal;
				}
				else if (text == StringDecoder.Decode("ᓋᓊᓜᓎᒟᒝ"))
				{
					result = aspNetEmail.MailEncoding.Base64;
				}
				else if (text == StringDecoder.Decode("ᒠᓋᓒᓝ"))
				{
					result = aspNetEmail.MailEncoding.Bit7;
				}
			}

			return result;
		}

		//-=-=-=-=-=-=-=-=-=-=-=-
		// Body
		//-=-=-=-=-=-=-=-=-=-=-=-

		internal string GetBodyText()
		{
			string result = null;

			// Null or whitespace-only content is returned unchanged, with no decoding attempt.
			if (content != null && content.Trim().Length > 0)
			{
				// GetCharsetName never returns null or empty, so the ToLower call in the fallback
				// branch below cannot fail on null.
				string characterSet = GetCharsetName();
				string encodingName = GetTransferEncodingName();

				// The decoders receive the possibly inherited charset; a part with neither
				// recognized encoding is returned as stored, unless its charset equals the decoded
				// token, which gets its own decoder.
				if (encodingName != null && encodingName == StringDecoder.Decode("ᓚᓙ"))
				{
					result = AddressParser2.DecodeQuotedPrintable(content, characterSet);
				}
				else if (encodingName != null && encodingName == StringDecoder.Decode("ᓋᓊᓜᓎᒟᒝ"))
				{
					result = AddressParser2.DecodeBase64(content, characterSet);
				}
				else
				{
					if (characterSet.ToLower(System.Globalization.CultureInfo.CurrentCulture) == StringDecoder.Decode("ᓞᓝᓏᒖᒠ"))
					{
						result = AddressParser2.DecodeUtf7(content);
					}
					else
					{
						result = content;
					}
				}
			}
			else
			{
				result = content;
			}

			return result;
		}

		internal byte[] GetBodyBytes()
		{
			byte[] result = null;

			// Null content yields null, but empty content is not special-cased; in the fallback
			// branch it produces an empty array.
			if (content != null)
			{
				string encodingName = GetTransferEncodingName();

				if (encodingName != null && encodingName == StringDecoder.Decode("ᓚᓙ"))
				{
					result = DecodeQuotedPrintableBytes(content);
				}
				else if (encodingName != null && encodingName == StringDecoder.Decode("ᓋᓊᓜᓎᒟᒝ"))
				{
					result = AddressParser2.DecodeBase64Bytes(content);
				}
				else
				{
					string characterSet = GetCharsetName();

					if (characterSet.ToLower(System.Globalization.CultureInfo.CurrentCulture) == StringDecoder.Decode("ᓞᓝᓏᒖᒠ"))
					{
						result = System.Text.Encoding.UTF7.GetBytes(content);
					}
					else
					{
						// Encoding.GetEncoding throws for a charset name it does not know, and
						// nothing here catches that.
						result = System.Text.Encoding.GetEncoding(characterSet).GetBytes(content);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Try to determine the character set for this MIME component.
		/// </summary>
		internal string GetCharsetName()
		{
			// The own charset is tried first, then each ancestor's in turn. For example, if the
			// part and its parent are empty and the grandparent has "x", the result is "x".
			string result = charset;
            
			MimePart part = parent;

			while (result == null || result.Length == 0)
			{
				if (part == null)
				{
					break;
				}

				result = part.Charset;
				part = part.Parent;
			}

			if (result != null && result.Length > 0)
			{
				return result;
			}

			// The fixed default used when no part in the chain has a charset.
			return StringDecoder.Decode("ᓞᓝᓏᒖᒡ");
		}

		internal static byte[] DecodeQuotedPrintableBytes(string text)
		{
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			int i = 0;

			while (i < text.Length)
			{
				char c = text[i];
				
				if (c == '=')
				{
					// An '=' needs two following characters; otherwise decoding stops and the
					// trailing characters are dropped. For "A=4", the '=' sits at index 1 and 1+2
					// >= 3, so only 0x41 is returned.
					if (i + 2 >= text.Length)
					{
						break;
					}

					char c2 = text[++i];
					char c3 = text[++i];
					
					// "=\r\n" is a soft line break and writes nothing. Any other pair is parsed as
					// hexadecimal, and an invalid pair is silently discarded along with both of
					// its characters. For example, "A=3D=\r\nB" yields 0x41, 0x3D, 0x42.
					if ( ! ( c2=='\r' && c3=='\n' ) )
					{
						string s = System.Convert.ToString(c2) + System.Convert.ToString(c3);
						
						try
						{
							byte value = System.Convert.ToByte(s, 16);
							memoryStream.WriteByte(value);
						}
						catch
						{
						}
					}
				}
				else
				{
					try
					{
						// The cast keeps only the low 8 bits of each character, so characters
						// above 255 are written truncated, not rejected.
						memoryStream.WriteByte((byte)c);
					}
					catch
					{
					}
				}
				
				i++;
			}
			
			return memoryStream.ToArray();
		}

		//-=-=-=-=-=-=-=-=-=-=-=-
		// Statics
		//-=-=-=-=-=-=-=-=-=-=-=-

		internal static aspNetEmail.EmailMessage ParseFile(string stpath, System.Text.Encoding encoding, bool parseStrict)
		{
			// Opened read-only; the stream is closed after ParseStream returns.
			System.IO.FileStream fileStream = System.IO.File.Open(stpath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			aspNetEmail.EmailMessage emailMessage = ParseStream(fileStream, encoding, parseStrict);
			fileStream.Close();

			return emailMessage;
		}

		internal static aspNetEmail.EmailMessage ParseStream(System.IO.Stream stream, System.Text.Encoding encoding, bool parseStrict)
		{
			// The stream, string and byte entry points differ only in how the MimeReader is built;
			// all of them delegate to ParseMessage.
			MimeReader reader = new MimeReader(stream, encoding);
			aspNetEmail.EmailMessage emailMessage = ParseMessage(reader, parseStrict);

			return emailMessage;
		}

		internal static aspNetEmail.EmailMessage ParseString(string message, System.Text.Encoding encoding, bool parseStrict)
		{
			MimeReader reader = new MimeReader(message, encoding);
			aspNetEmail.EmailMessage emailMessage = ParseMessage(reader, parseStrict);

			return emailMessage;
		}
		
		internal static aspNetEmail.EmailMessage ParseBytes(byte[] message, System.Text.Encoding encoding, bool parseStrict)
		{
			MimeReader reader = new MimeReader(message, encoding);
			aspNetEmail.EmailMessage emailMessage = ParseMessage(reader, parseStrict);

			return emailMessage;
		}

		private static aspNetEmail.EmailMessage ParseMessage(MimeReader reader, bool parseStrict)
		{
			#region Setup message objects...

			// The list is filled while the root part is built; the body and attachment steps at
			// the end consume it and remove parts as they are used.
			System.Collections.ArrayList mimeParts = new System.Collections.ArrayList();
			MimePart messageComponent = new MimePart(reader, mimeParts, null);
			aspNetEmail.EmailMessage emailMessage = new aspNetEmail.EmailMessage();

			#endregion

			#region Setup local variables...

			HeaderField header = null;

			bool isMultipart = false;

			aspNetEmail.MailEncoding mainContentPartEncoding = aspNetEmail.MailEncoding.Bit7;
			// A format string that each catch block fills with a section label and the exception
			// text.
			string errorMessage = StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓠᓊᓜᒉᓝᓑᓛᓘᓠᓗᒕᒉᓠᓑᓒᓕᓎᒉᓊᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᓝᓘᒉᓙᓊᓛᓜᓎᒉᓝᓑᓎᒉᒐᓤᒙᓦᒐᒉᓙᓊᓛᓝᒉᓘᓏᒉᓝᓑᓎᒉᓖᓎᓜᓜᓊᓐᓎᒗᒉᒬᓑᓎᓌᓔᒉᓝᓑᓎᒉᓒᓗᓗᓎᓛᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᓜᒉᓏᓘᓛᒉᓖᓘᓛᓎᒉᓒᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗᒗᒉᓤᒚᓦ");

			#endregion

			#region From

			try
			{
				header = messageComponent.FindHeader(StringDecoder.Decode("ᓏᓛᓘᓖ"));

				if (header != null)
				{
					// The raw value is given to AddressParser, and each of the name and address is
					// copied only when it is non-null.
					AddressParser fromHeader = new AddressParser(header.RawValue);

					if (fromHeader.DisplayName != null)
					{
						emailMessage.FromName = fromHeader.DisplayName;
					}

					if (fromHeader.EmailAddress != null)
					{
						emailMessage.FromAddress = fromHeader.EmailAddress;
					}
				}
			}
			catch (System.Exception ex)
			{
				if (parseStrict == true)
				{
					throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒯᒻᒸᒶᒉᓊᓍᓍᓛᓎᓜᓜ"), ex.ToString()), ex);
				}
			}

			#endregion

			#region To

			try
			{
				header = messageComponent.FindHeader(StringDecoder.Decode("ᓝᓘ"));

				if (header != null)
				{
					string simpleTo = header.Value;

					if (simpleTo != null && simpleTo.Length > 0)
					{
						string[] toAddresses = AddressParser2.SplitAddresses(simpleTo);

						foreach (string address in toAddresses)
						{
							AddressParser toHeader = null;

							// Each address has its own try block that swallows errors, so one bad
							// address never stops the rest, even when parseStrict is true.
							// Addresses with an empty email are skipped, and the display name is
							// used only when it is non-empty.
							try
							{
								toHeader = new AddressParser(address);

								if (toHeader.EmailAddress != null && toHeader.EmailAddress.Trim().Length > 0)
								{
									if (toHeader.DisplayName != null && toHeader.DisplayName.Length > 0)
									{
										emailMessage.AddTo(toHeader.EmailAddress, toHeader.DisplayName);
									}
									else
									{
										emailMessage.AddTo(toHeader.EmailAddress);
									}
								}
							}
							catch
							{
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (parseStrict == true)
				{
					throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒽᒸᒉᓊᓍᓍᓛᓎᓜᓜᒑᓎᓜᒒ"), ex.ToString()), ex);
				}
			}

			#endregion

			#region Cc

			try
			{
				header = messageComponent.FindHeader(StringDecoder.Decode("ᓌᓌ"));

				if (header != null)
				{
					string simpleCc = header.Value;

					if (simpleCc != null && simpleCc.Length > 0)
					{
						string[] ccAddresses = AddressParser2.SplitAddresses(simpleCc);

						foreach (string address in ccAddresses)
						{
							AddressParser ccHeader = null;

							// Same per-address handling as the To section: each failure is
							// swallowed, and blank addresses are skipped.
							try
							{
								ccHeader = new AddressParser(address);

								if (ccHeader.EmailAddress != null && ccHeader.EmailAddress.Trim().Length > 0)
								{
									if (ccHeader.DisplayName != null && ccHeader.DisplayName.Length > 0)
									{
										emailMessage.AddCc(ccHeader.EmailAddress, ccHeader.DisplayName);
									}
									else
									{
										emailMessage.AddCc(ccHeader.EmailAddress);
									}
								}
							}
							catch
							{
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (parseStrict == true)
				{
					throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒬᒬᒉᓊᓍᓍᓛᓎᓜᓜᒑᓎᓜᒒ"), ex.ToString()), ex);
				}
			}

			#endregion

			#region Subject

			try
			{
				header = messageComponent.FindHeader(StringDecoder.Decode("ᓜᓞᓋᓓᓎᓌᓝ"));

				if (header != null)
				{
					emailMessage.Subject = header.Value;
                    
					// The header's charset is kept as CharSetHeader unless it equals the decoded
					// token, compared after a current-culture lowercase.
					if (header.Charset != null && header.Charset.ToLower() != StringDecoder.Decode("ᓞᓜᒖᓊᓜᓌᓒᓒ"))
					{
						emailMessage.CharSetHeader = header.Charset;
					}
				}
			}
			catch (System.Exception ex)
			{
				if (parseStrict == true)
				{
					throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒼᓞᓋᓓᓎᓌᓝᒉᒱᓎᓊᓍᓎᓛ"), ex.ToString()), ex);
				}
			}

			#endregion

			#region Date

			try
			{
				header = messageComponent.FindHeader(StringDecoder.Decode("ᓍᓊᓝᓎ"));

				if (header != null)
				{
					emailMessage.Date = header.Value;
				}
			}
			catch (System.Exception ex)
			{
				if (parseStrict == true)
				{
					throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒭᓊᓝᓎᒉᒱᓎᓊᓍᓎᓛ"), ex.ToString()), ex);
				}
			}

			#endregion

			#region Content-Type (and friends, such as content-transfer-encoding)

			#region Content-Type

			string component = null;

			try
			{
				// component keeps the lowercased root content type for the single-part text check
				// near the end; it stays null if this line throws.
				component = messageComponent.ContentType.ToLower(System.Globalization.CultureInfo.CurrentCulture);

				if (component.Length > 0)
				{
					// Exact matches on the two text types take precedence, so a root with either
					// type never reaches the attachment step below.
					if (component == StringDecoder.Decode("ᓝᓎᓡᓝᒘᓑᓝᓖᓕ"))
					{
						emailMessage.BodyFormat = aspNetEmail.MailFormat.Html;
					}
					else if (component == StringDecoder.Decode("ᓝᓎᓡᓝᒘᓙᓕᓊᓒᓗ"))
					{
						emailMessage.BodyFormat = aspNetEmail.MailFormat.Text;
					}
					else if (component.StartsWith(StringDecoder.Decode("ᓖᓞᓕᓝᓒᓙᓊᓛᓝ")))
					{
						isMultipart = true;
					}
					else
					{
						try
						{
							// A non-multipart root that qualifies as an attachment becomes the
							// message's attachment, named with a fixed fallback when the created
							// attachment has no name.
							if (messageComponent.IsAttachment())
							{
								aspNetEmail.Attachment att = AddressParser2.CreateAttachment(messageComponent);

								if (att != null)
								{
									if (att.Name == null)
									{
										att.Name = StringDecoder.Decode("ᓝᓎᓖᓙᒗᓍᓊᓝ");
									}
                                    
									emailMessage.AddAttachment(att);
								}
							}
						}
						catch (System.Exception ex)
						{
							if (parseStrict == true)
							{
								throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒹᓊᓛᓜᓒᓗᓐᒉᒶᓊᓒᓗᒉᒪᓝᓝᓊᓌᓑᓖᓎᓗᓝ"), ex.ToString()), ex);
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (parseStrict == true)
				{
					throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒽᓢᓙᓎᒉᒱᓎᓊᓍᓎᓛ"), ex.ToString()), ex);
				}
			}

			#endregion

			#region Character Set

			try
			{
				// Only the root part's own charset is used here, not an inherited one.
				if (messageComponent.Charset.Length > 0)
				{
					emailMessage.CharSet = messageComponent.Charset;
				}
			}
			catch (System.Exception ex)
			{
				if (parseStrict == true)
				{
					throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒬᓑᓊᓛᓊᓌᓝᓎᓛᓜᓎᓝᒉᓑᓎᓊᓍᓎᓛ"), ex.ToString()), ex);
				}
			}

			#endregion

			#region Encoding Type (Content-Transfer-Encoding)

			try
			{
				// mainContentPartEncoding starts at Bit7 but is replaced here, possibly by
				// NullEncoding; the body steps later compare it only with Base64.
				mainContentPartEncoding = messageComponent.ResolveEncoding();

				if (mainContentPartEncoding != aspNetEmail.MailEncoding.NullEncoding)
				{
					emailMessage.ContentTransferEncoding = mainContentPartEncoding;
				}
			}
			catch (System.Exception ex)
			{
				if (parseStrict == true)
				{
					throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒽᓛᓊᓗᓜᓏᓎᓛᒖᒮᓗᓌᓘᓍᓒᓗᓐ"), ex.ToString()), ex);
				}
			}

			#endregion

			#endregion

			#region Importance and Priority

			#region X-Priority

			try
			{
				// The four priority sections run in order: X-Priority, X-MSMail-Priority,
				// Priority, Importance. Each one can overwrite Priority, so the last matching
				// header wins.
				header = messageComponent.FindHeader(StringDecoder.Decode("ᓡᒖᓙᓛᓒᓘᓛᓒᓝᓢ"));

				if (header != null)
				{
					string importance = header.Value;

					// This value is compared exactly, without lowercasing or trimming, unlike the
					// other three priority sections.
					if (importance == StringDecoder.Decode("ᒞ"))
					{
						emailMessage.PriorityX = aspNetEmail.MailPriority.Low;
						emailMessage.Priority = aspNetEmail.MailPriority.Low;
					}
					else if (importance == StringDecoder.Decode("ᒚ"))
					{
						emailMessage.PriorityX = aspNetEmail.MailPriority.High;
						emailMessage.Priority = aspNetEmail.MailPriority.High;
					}
				}
			}
			catch (System.Exception ex)
			{
				if (parseStrict == true)
				{
					throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᓁᒖᒹᓛᓒᓘᓛᓒᓝᓢ"), ex.ToString()), ex);
				}
			}

			#endregion

			#region X-MSMail-Priority

			try
			{
				header = messageComponent.FindHeader(StringDecoder.Decode("ᓡᒖᓖᓜᓖᓊᓒᓕᒖᓙᓛᓒᓘᓛᓒᓝᓢ"));

				if (header != null)
				{
					string priority = header.Value.ToLower(System.Globalization.CultureInfo.CurrentCulture);

					if (priority == StringDecoder.Decode("ᓑᓒᓐᓑ"))
					{
						emailMessage.PriorityMS = aspNetEmail.MailPriority.High;
						emailMessage.Priority = aspNetEmail.MailPriority.High;
					}
					else if (priority == StringDecoder.Decode("ᓕᓘᓠ"))
					{
						emailMessage.PriorityMS = aspNetEmail.MailPriority.Low;
						emailMessage.Priority = aspNetEmail.MailPriority.Low;
					}
				}
			}
			catch (System.Exception ex)
			{
				if (parseStrict == true)
				{
					throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᓁᒖᓖᓜᓖᓊᓒᓕᒖᓙᓛᓒᓘᓛᓒᓝᓢᒉᓑᓎᓊᓍᓎᓛ"), ex.ToString()), ex);
				}
			}

			#endregion

			#region Priority

			try
			{
				header = messageComponent.FindHeader(StringDecoder.Decode("ᓙᓛᓒᓘᓛᓒᓝᓢ"));

				if (header != null)
				{
					string priority = header.Value.ToLower(System.Globalization.CultureInfo.CurrentCulture);

					if (priority == StringDecoder.Decode("ᓞᓛᓐᓎᓗᓝ"))
					{
						// The Priority and Importance sections both write Urgent, so Importance
						// overrides Priority when both headers match.
						emailMessage.Urgent = aspNetEmail.MailPriority.High;
						emailMessage.Priority = aspNetEmail.MailPriority.High;
					}
					else if (priority == StringDecoder.Decode("ᓗᓘᓗᒖᓞᓛᓐᓎᓗᓝ"))
					{
						emailMessage.Urgent = aspNetEmail.MailPriority.Low;
						emailMessage.Priority = aspNetEmail.MailPriority.Low;
					}
				}
			}
			catch (System.Exception ex)
			{
				if (parseStrict == true)
				{
					throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒹᓛᓒᓘᓛᓒᓝᓢᒉᓑᓎᓊᓍᓎᓛ"), ex.ToString()), ex);
				}
			}

			#endregion

			#region Importance

			try
			{
				header = messageComponent.FindHeader(StringDecoder.Decode("ᓒᓖᓙᓘᓛᓝᓊᓗᓌᓎ"));

				if (header != null)
				{
					string precedence = header.Value.ToLower(System.Globalization.CultureInfo.CurrentCulture);

					if (precedence == StringDecoder.Decode("ᓑᓒᓐᓑ"))
					{
						emailMessage.Urgent = aspNetEmail.MailPriority.High;
						emailMessage.Priority = aspNetEmail.MailPriority.High;
					}
					else if (precedence == StringDecoder.Decode("ᓕᓘᓠ"))
					{
						emailMessage.Urgent = aspNetEmail.MailPriority.Low;
						emailMessage.Priority = aspNetEmail.MailPriority.Low;
					}
				}
			}
			catch (System.Exception ex)
			{
				if (parseStrict == true)
				{
					throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒲᓖᓙᓘᓛᓝᓊᓗᓌᓎᒉᓑᓎᓊᓍᓎᓛ"), ex.ToString()), ex);
				}
			}

			#endregion

			#endregion

			#region Multi-part messages

			#region Content-Base (Url-Content-Base)

			try
			{
				header = messageComponent.FindHeader(StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓋᓊᓜᓎ"));

				if (header != null)
				{
					emailMessage.UrlContentBase = header.Value;
				}
			}
			catch (System.Exception ex)
			{
				if (parseStrict == true)
				{
					throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒫᓊᓜᓎᒉᓑᓎᓊᓍᓎᓛ"), ex.ToString()), ex);
				}
			}

			#endregion

			#region Reply-To

			try
			{
				header = messageComponent.FindHeader(StringDecoder.Decode("ᓛᓎᓙᓕᓢᒖᓝᓘ"));

				if (header != null)
				{
					emailMessage.ReplyTo = header.Value;
				}
			}
			catch (System.Exception ex)
			{
				if (parseStrict == true)
				{
					throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒻᓎᓙᓕᓢᒖᒽᓘᒉᓊᓍᓍᓛᓎᓜᓜ"), ex.ToString()), ex);
				}
			}

			#endregion

			#endregion

			#region Parse multi-part entities such as mime sections, attachments, and embedded objects/images...

			#region Body...

			// A root that is neither multipart nor an attachment supplies the whole body, and the
			// method returns before any part is examined.
			if (isMultipart == false && messageComponent.IsAttachment() == false)
			{
				#region Single-part messages... *no text components

				try
				{
					// Base64 content is stored still encoded; every other encoding goes through
					// GetBodyText's decoding.
					if (mainContentPartEncoding == aspNetEmail.MailEncoding.Base64)
					{
						emailMessage.Body = messageComponent.Content;
					}
					else
					{
						emailMessage.Body = messageComponent.GetBodyText();
					}
				}
				catch (System.Exception ex)
				{
					if (parseStrict == true)
					{
						throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒫᓘᓍᓢ"), ex.ToString()), ex);
					}
				}

				return emailMessage;

				#endregion
			}
			else
			{
				#region Multi-part messages...
				
				// A root that is an attachment with no parts but one of the two exact text types
				// skipped the attachment step above. Its content therefore becomes the body, and
				// its disposition header is copied onto the message.
				if (mimeParts.Count == 0 && messageComponent.IsAttachment() == true)
				{
					if (component == StringDecoder.Decode("ᓝᓎᓡᓝᒘᓙᓕᓊᓒᓗ") || component == StringDecoder.Decode("ᓝᓎᓡᓝᒘᓑᓝᓖᓕ"))
					{
						if (mainContentPartEncoding == aspNetEmail.MailEncoding.Base64)
						{
							emailMessage.Body = messageComponent.Content;
						}
						else
						{
							emailMessage.Body = messageComponent.GetBodyText();
						}

						header = messageComponent.FindHeader(StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓍᓒᓜᓙᓘᓜᓒᓝᓒᓘᓗ"));

						if (header != null && header.Value != null)
						{
							emailMessage.AddHeader(StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓍᓒᓜᓙᓘᓜᓒᓝᓒᓘᓗ"), header.Value);
						}

						return emailMessage;
					}
				}

				try
				{
					// Each found body part is removed from mimeParts, so the attachment loop below
					// does not process it again.
					MimePart body = AddressParser2.FindPart(mimeParts, StringDecoder.Decode("ᒘᓙᓕᓊᓒᓗ"));

					aspNetEmail.MimeBodyPart inlineText = AddressParser2.CreateMimeBodyPart(body);

					if (inlineText != null)
					{
						emailMessage.AddMimeBodyPart(inlineText);
						mimeParts.Remove(body);
					}
				}
				catch (System.Exception ex)
				{
					if (parseStrict == true)
					{
						throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒹᓕᓊᓒᓗᒉᒽᓎᓡᓝᒉᒶᓒᓖᓎᒹᓊᓛᓝ"), ex.ToString()), ex);
					}
				}

				// htmlBody stays null only if FindPart returned null or threw; a part found whose
				// body-part creation returned null still blocks the fallback below.
				MimePart htmlBody = null;

				try
				{
					htmlBody = AddressParser2.FindPart(mimeParts, StringDecoder.Decode("ᒘᓑᓝᓖᓕ"));

					aspNetEmail.MimeBodyPart inlineText = AddressParser2.CreateMimeBodyPart(htmlBody);

					if (inlineText != null)
					{
						emailMessage.AddMimeBodyPart(inlineText);
						mimeParts.Remove(htmlBody);
					}
				}
				catch (System.Exception ex)
				{
					if (parseStrict == true)
					{
						throw new aspNetEmail.EmailParseException(string.Format(errorMessage, StringDecoder.Decode("ᒱᒽᒶᒵᒉᒶᓒᓖᓎᒹᓊᓛᓝ"), ex.ToString()), ex);
					}
				}

				// When no HTML body was found, the first remaining part is used as the HTML body
				// if its ContentType matches the HTML type and its Disposition is empty.
				if (htmlBody == null && mimeParts.Count > 0)
				{
					MimePart firstPart = mimeParts[0] as MimePart;

					// The first remaining part must match the HTML type exactly after trimming and
					// lowercasing, and must have no disposition.
					if (firstPart.ContentType != null && firstPart.ContentType.Trim().ToLower() == StringDecoder.Decode("ᓝᓎᓡᓝᒘᓑᓝᓖᓕ"))
					{
						if (firstPart.Disposition == null || firstPart.Disposition.Trim().Length == 0)
						{
							aspNetEmail.MimeBodyPart inlineText = AddressParser2.CreateMimeBodyPart(firstPart);

							if (inlineText != null)
							{
								emailMessage.AddMimeBodyPart(inlineText);
								mimeParts.Remove(firstPart);
							}
						}
					}
				}
				#endregion
			}

			#endregion

			#region Attachments...

			// This loop has no try block, so an exception from the Create calls propagates even
			// when parseStrict is false.
			for (int i = 0; i < mimeParts.Count; i++)
			{
				MimePart m = (MimePart)mimeParts[i];

				if (m.IsAttachment())
				{
					// An image part is embedded only when its disposition contains the shared
					// token but not the attachment token, and it has a content id or location;
					// every other attachment-like part becomes an attachment.
					if (m.IsInline() && m.IsImage())
					{
						#region Inline embedded objects...

						aspNetEmail.EmbeddedObject obj = AddressParser2.CreateEmbeddedObject(m);

						if (obj != null)
						{
							// The EmbeddedObjects list is created only on first use, so it remains
							// null for a message with no embedded parts.
							if (emailMessage.EmbeddedObjects == null)
							{
								emailMessage.EmbeddedObjects = new System.Collections.ArrayList();
							}

							emailMessage.EmbeddedObjects.Add(obj);
						}

						#endregion
					}
					else
					{
                        #region Attachments...

                        aspNetEmail.Attachment att = AddressParser2.CreateAttachment(m);

						if (att != null)
						{
							if (att.Name == null)
							{
								// An unnamed attachment gets a name built from its index in the
								// list that remains after body parts were removed, formatted with
								// a fixed pattern between a fixed prefix and suffix.
								att.Name = StringDecoder.Decode("ᒪᓝᓝᓊᓌᓑᓖᓎᓗᓝᓈ") + i.ToString(StringDecoder.Decode("ᒙᒙᒙᒙ")) + StringDecoder.Decode("ᒗᓍᓊᓝ");
							}
                
							emailMessage.AddAttachment(att);
						}
					    #endregion
                    }
				}
				else if (m.IsInline())
				{
					#region Referenced embedded objects (ie: via img tag)...
					#region Embedded objects...

					// A part that is not an attachment but has a content id or location becomes an
					// embedded object; parts that are neither inline nor attachments are dropped.
					aspNetEmail.EmbeddedObject obj = AddressParser2.CreateEmbeddedObject(m);

					if (obj != null)
					{
						if (emailMessage.EmbeddedObjects == null)
						{
							emailMessage.EmbeddedObjects = new System.Collections.ArrayList();
						}

						emailMessage.EmbeddedObjects.Add(obj);
					}

					#endregion
					#endregion
				}
			}

			#endregion
			
			#endregion

			return emailMessage;
		}
	}
}

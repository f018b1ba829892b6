using System;
using System.Web;
using System.Collections;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using System.IO;
using System.Globalization;
using System.Net.Sockets;
using System.Resources;
using System.Net.Security;
using System.Xml.Serialization;
using System.Web.Caching;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Net.Mime;
using aspNetEmailInternal;

namespace aspNetEmail
{
	public partial class EmailMessage : IDisposable
	{

		#region Methods

		/// <summary/>
		public void AddvCard(aspNetEmail.vCardWriter.vCard vCard)
		{
			Attachment att = vCard.ToAttachment();
			this.AddAttachment(att);
		}
		/// <summary/>
		public void AddXHeader(string name, string value)
		{
			// The collection is created on first use. Setting the same name again overwrites the
			// earlier value instead of adding a second header.
			if (additionalHeaders == null)
				additionalHeaders = new NameValueCollection();
			additionalHeaders[name] = value;
		}

		/// <summary > 
		/// Appends a file to the body
		/// </summary>
		/// <param name="filePathAndName">the physical file path and name of the file to append to the body</param>
		/// <returns>bool:  true if the file was appended, false otherwise</returns>
		/// <remarks>This method appends the contents of a file to the body of the message to be sent.  Note: the file may only contain characters from value 0-255 in the ASCII character set.</remarks>
		public bool AppendBodyFromFile(string filePathAndName)
		{
			bool retVal = false;
			retVal = AppendBodyFromFile(filePathAndName, System.Text.Encoding.Default);
			return retVal;
		}

		/// <summary > 
		/// Appends a file to the body
		/// </summary>
		/// <param name="filePathAndName">the physical file path and name of the file to append to the body</param>
		/// <param name="encoding">the character set that represents the encoding of the file which is to be appended.</param>
		/// <returns>bool:  true if the file was appended, false otherwise</returns>
		/// <remarks>This method appends the contents of a file to the body of the message to be sent.</remarks>
		public bool AppendBodyFromFile(string filePathAndName, Encoding encoding)
		{
			bool retVal = false;
			// Slashes in the path are normalised before the existence check.
			filePathAndName = ByteFormatter.ReplaceForwardSlashesInPath(filePathAndName);
			if(File.Exists(filePathAndName))
			{
				try
				{
					StreamReader sr = new StreamReader(filePathAndName, encoding);
					// A null bodyText joins as an empty string, so the first append simply sets
					// the body.
					this.bodyText = this.bodyText + sr.ReadToEnd();
					sr.Close();
					sr = null;
					retVal = true;
				}
				catch(Exception ex)
				{
					retVal = false;
					this.HandleError(StringDecoder.Decode("ᓎᓛᓛᓘᓛᒉᓊᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᓝᓘᒉᓛᓎᓊᓍᒉᓏᓒᓕᓎᒣᒉ")  +filePathAndName, ex);
				}
			}
			else
			{
				// A missing file does not throw directly. It goes to HandleError with a new
				// exception, and the method returns false.
				this.HandleError(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓒᓕᓎᒣᒉ")  +filePathAndName+StringDecoder.Decode("ᓍᓘᓎᓜᒉᓗᓘᓝᒉᓎᓡᓒᓜᓝᒗ"), new Exception(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓒᓕᓎᒣᒉ")  +filePathAndName+StringDecoder.Decode("ᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓎᓡᓒᓜᓝᒗ")));
			}
			return retVal;
		}

		/// <summary > 
		/// Appends a URL to the body
		/// </summary>
		/// <param name="url">the complete URL to append</param>
		/// <returns>bool:  true if the URL was appended, false otherwise</returns>
		/// <remarks>This method appends the contents of a URL to the body of the message to be sent.  Images referenced in img tags will not be automatically embedded.</remarks>
		public bool AppendBodyFromUrl(string url)
		{
			string tempVal = string.Empty;
			bool retVal = false;
			if(url == null || url.Trim().Length == 0)
			{throw (new ArgumentNullException(StringDecoder.Decode("ᓞᓛᓕ"), StringDecoder.Decode("ᓞᓛᓕᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ")));}

			// The URL is trimmed before the prefix check, and a matching prefix gets a scheme
			// added in front.
			url = url.Trim();
			if (url.ToLower().StartsWith(StringDecoder.Decode("ᓠᓠᓠ"))) 
			{url = StringDecoder.Decode("ᓑᓝᓝᓙᒣᒘᒘ") + url;}
			try
			{
				tempVal = this.FetchUrlContent(url);
				if(this.bodyText == null)
				{
					this.bodyText = tempVal;
				}
				else
				{
					this.bodyText += tempVal;
				}	
				retVal = true;
			}
			catch{}
			return retVal;}

		/// <summary > 
		/// Appends a URL to the body
		/// </summary>
		/// <param name="url">the complete URL to append</param>
		/// <param name="followRedirects">boolean: When set to true, the web request for the remove URL will be followed to its logical end.</param>
		/// <returns>bool:  true if the URL was appended, false otherwise</returns>
		/// <remarks>This method appends the contents of a URL to the body of the message to be sent.  Images referenced in img tags will not be automatically embedded.</remarks>
		public bool AppendBodyFromUrl(string url, bool followRedirects) 
		{
			bool retVal = false;
			// The charset and transfer encoding are saved before the call and put back afterwards,
			// because the overload below sets bodyEncoding to quoted-printable. Changes to the
			// body and format stay in place.
			string origCharSet = charsetName;
			MailEncoding origContentTransferEncoding = bodyEncoding;
			retVal = this.AppendBodyFromUrl(url, followRedirects, false);
			charsetName = origCharSet;
			bodyEncoding = origContentTransferEncoding;
			return retVal;
		}

		/// <summary > 
		/// Appends a URL to the body
		/// </summary>
		/// <param name="url">the complete URL to append</param>
		/// <param name="followRedirects">boolean: When set to true, the web request for the remove URL will be followed to its logical end.</param>
		/// <param name="autoEmbedImages">boolean: When true, image files referenced with HTML img tags will automatically be embedded and referenced with a Content-ID header.</param>
		/// <returns>bool:  true if the URL was appended, false otherwise</returns>
		/// <remarks>This method appends the contents of a URL to the body of the message to be sent.</remarks>
		public bool AppendBodyFromUrl(string url, bool followRedirects, bool autoEmbedImages) 
		{
			this.bodyFormatValue = MailFormat.Html;
			// Base tags are added only when images are not embedded, so that relative image links
			// in the page still resolve in the mail.
			bool setHtmlBaseTags = (!autoEmbedImages);
			return this.AppendBodyFromUrl(url, followRedirects, true, setHtmlBaseTags, MailEncoding.QuotedPrintable, autoEmbedImages, EmbedImageOption.ContentLocation);
		}

		/// <summary > 
		/// Appends a URL to the body
		/// </summary>
		/// <param name="url">the complete URL to append</param>
		/// <param name="followRedirects">boolean: When set to true, the web request for the remove URL will be followed to its logical end.</param>
		/// <param name="setUrlContentBase">boolean: When set to true, the UrlContentBase property will be set to the base URL of the referenced page.</param>
		/// <param name="setHtmlBaseTag">boolean: When set to true, if no HTML base tag exists in the HTML of the referenced page, the base URL of the referenced page will be added to the message body.</param>
		/// <param name="contentTransferEncoding">MailEncoding: Specifies what type of encoding will be used in the message body, this is also used when embedding images in the message body of AutoEmbedImages is set to true.</param>
		/// <param name="autoEmbedImages">boolean: When true, image files referenced with HTML img tags will automatically be embedded and referenced with a Content-ID header.</param>
		/// <param name="embedImageOption">EmbedImageOption: Sets the embedding options, Content-IDs or Content-Locations</param>
		/// <returns>bool:  True if the URL was appended, false otherwise</returns>
		/// <remarks>This method appends the contents of a URL to the body of the message to be sent.  Images referenced in img tags will automatically be retrieved and embedded in the body of the message.</remarks>
		public bool AppendBodyFromUrl(string url, bool followRedirects, bool setUrlContentBase, bool setHtmlBaseTag, MailEncoding contentTransferEncoding, bool autoEmbedImages, EmbedImageOption embedImageOption) 
		{
			this.bodyFormatValue = MailFormat.Html;
			bool retVal = true;
			try
			{
				// The message's own Encoding wins. Otherwise the encoding is looked up by charset
				// name, and an unknown name falls back to the system default.
				Encoding enc = null;
				if(this.encoding != null)
				{
					enc = this.encoding;
				}
				else
				{
					try
					{
						enc = System.Text.Encoding.GetEncoding(charsetName);
					}
					catch{
						enc = System.Text.Encoding.Default;
					}
				}
				this.bodyEncoding = contentTransferEncoding;
				HtmlUtility utility = new HtmlUtility();
				// When autoEmbedImages is false, the embedding option is forced to None whatever
				// the caller passed.
				if(!autoEmbedImages)
				{
					embedImageOption = EmbedImageOption.None;
				}
				utility.FollowHttpRedirects = followRedirects;
				utility.SetUrlContentBase = setUrlContentBase;
				utility.SetHtmlBaseTag = setHtmlBaseTag;
				utility.CharSet = this.charsetName;
				utility.ParentMessage = this;
				utility.LoadUrl(url);
				utility.Render(embedImageOption, false);
				// Images are added to the embedded list only when embedding was asked for and the
				// render produced some.
				if(autoEmbedImages && utility.EmbeddedImages != null && utility.EmbeddedImages.Length > 0)
				{
					this.EmbedObject(utility.EmbeddedImages);
				}
				string tempContent = string.Empty;
				// With Base64 transfer encoding, the HTML is encoded here before it is appended,
				// using the encoding chosen above.
				if(contentTransferEncoding == MailEncoding.Base64)
				{
					tempContent = this.Base64Encode(utility.RenderedHtmlContent, enc);
				}
				else
				{
					tempContent = utility.RenderedHtmlContent;
				}
				this.BodyFormat = MailFormat.Html;
				if(this.bodyText == null)
				{
					this.bodyText = tempContent;
				}
				else
				{
					this.bodyText += tempContent;
				}
				if(setUrlContentBase)
				{
					this.BaseUrl = utility.UrlContentBase;
				}
				// An existing content location is kept, so with several appended URLs the first
				// one's location stays.
				if(this.contentLocationText==null)
				{
					this.contentLocationText = utility.ContentLocation;
				}
			}
			catch(Exception ex)
			{
				this.HandleError(string.Empty, ex);
				retVal = false;
			}
			return retVal;
		}

		/// <summary > 
		/// Appends the conents of a user control to the body of the message.
		/// </summary>
		/// <param name="control">System.Web.UI.Control:  The ASP.NET user control</param>
		/// <returns>bool:  true:  the control was appended to the body, false otherwise</returns>
		/// <remarks>This method appends the HTML contents of a user control to the body of the email message.  Image files referenced with the img HTML tags will not automatically be embedded in the email.</remarks>
		public bool AppendControlToBody(Control control) 
		{
			if(control==null)
			{throw (new ArgumentNullException(StringDecoder.Decode("ᓌᓘᓗᓝᓛᓘᓕ"), StringDecoder.Decode("ᒽᓑᓎᒉᓌᓘᓗᓝᓛᓘᓕᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ")));}
			bool retVal = false;
			string viewContents = ByteFormatter.ContentLoader.RenderControl(control);
			// Appending to a null body starts it with the control's content.
			this.bodyText += viewContents;
			this.bodyFormatValue = MailFormat.Html;
			retVal = true;
			return retVal;
		}

		/// <summary > 
		/// Appends the contents of an ASP.NET user control to the message body
		/// </summary>
		/// <param name="control">System.Web.UI.Control:  The ASP.NET user control</param>
		/// <returns>bool: true if the contents were appended successfully, false otherwise</returns>
		/// <remarks>This method appends the contents of an ASP.NET user control to the message body.  It will automatically format the result into HTML format.</remarks>
		public bool AppendControlToBody(Control control, string placeHolder) 
		{
			if (control == null) 
			{
				throw (new ArgumentNullException(StringDecoder.Decode("ᓌᓘᓗᓝᓛᓘᓕ"), StringDecoder.Decode("ᒽᓑᓎᒉᓌᓘᓗᓝᓛᓘᓕᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ")));
			}
			if (placeHolder == null  ||  placeHolder.Length == 0) 
			{
				throw (new ArgumentNullException(StringDecoder.Decode("ᓙᓕᓊᓌᓎᒱᓘᓕᓍᓎᓛ"), StringDecoder.Decode("ᓙᓕᓊᓌᓎᒱᓘᓕᓍᓎᓛᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ")));
			}
			this.bodyFormatValue = MailFormat.Html;
			// With no body there is nothing to replace into, so this returns false. The format has
			// already been switched to HTML at this point. Every occurrence of the placeholder is
			// replaced.
			if(this.bodyText == null)
			{
				return false;
			}
			string viewContents = ByteFormatter.ContentLoader.RenderControl(control);
			this.bodyText = this.bodyText.Replace(placeHolder, viewContents);
			return true;
		}

		/// <summary > 
		/// Add a mime body part to the message
		/// </summary>
		/// <param name="part">The MimeBodyPart object to add to the messages' alternate views</param>
		/// <remarks>By adding multipart/alternative mime body parts you can send a message that will display a certain body part according to the capabilities of the email client (i.e. text for text clients, html for html clients)</remarks>
		public int AddMimeBodyPart(MimeBodyPart part)
		{
			int retVal = -1;
			// Parts are keyed by their upper-cased format. A part whose format matches an existing
			// one replaces it in place and keeps its index, so the list holds at most one part per
			// format. The return value is the index the part sits at.
			string header = part.GetUpperFormat();
			if(this.mimeParts==null)
			{
				this.mimeParts = new ArrayList();
				retVal = this.mimeParts.Add(part);
			}
			else
			{
				int col = this.mimeParts.Count;
				bool added = false;
				for(int l=0;l<col;l++)
				{
					if(header == ((MimeBodyPart)this.mimeParts[l]).GetUpperFormat())
					{
						this.mimeParts[l] = part;
						added = true;
						retVal = l;
						break;
					}
				}
				if(!added)
				{
					retVal = this.mimeParts.Add(part);
				}
			}
			return retVal;
		}

		/// <summary > 
		/// Add to the text or html body of the message.
		/// </summary>
		/// <param name="text">The text to add</param>
		/// <param name="bodyFormat">Indicates whether the text is text or html</param>
		public void AppendBodyPartText(string text, MailFormat bodyFormat)
		{
			this.AppendBodyPartText(text, bodyFormat, false);
		}

		/// <summary > 
		/// Add to the text or html body of the message.
		/// </summary>
		/// <param name="text">The text to add</param>
		/// <param name="bodyFormat">Indicates whether the text is text or html</param>
		/// <param name="convertHtml">Indicted whether HTML in the text to be added should be converted to text if the format is html</param>
		public void AppendBodyPartText(string text, MailFormat bodyFormat, bool convertHtml)
		{
			// Null or empty text does nothing, which leaves both body parts as they were.
			if(text==null){return;}
			if (text.Length==0) {return;}
			if(bodyFormat==MailFormat.Text)
			{
				this.TextBodyPart = this.TextBodyPart + text;
				return;
			}
			else
			{
				// With convertHtml set, a plain-text copy goes into the text part and the HTML is
				// still added to the HTML part below, so both alternatives grow together.
				if(convertHtml)
				{
					string plainText = HtmlToPlainText(text);
					this.TextBodyPart = this.TextBodyPart + plainText;
				}
				string htmlBodyText = this.HtmlBodyPart;
				if(htmlBodyText!=null)
				{
					// If the pattern matches, the new text is inserted at the match position
					// instead of appended, so it goes in front of the matched content. With no
					// match, the text is appended to the end.
					Match m = MailPatterns.AppendPointMatcher.Match(htmlBodyText);
					if(m.Success && m.Index > -1)
					{
						htmlBodyText = htmlBodyText.Insert(m.Index, text);
					}
					else
					{
						htmlBodyText = htmlBodyText + text;
					}
				}
				else
				{
					htmlBodyText = text;
				}

				// Setting HtmlBodyPart may also fill TextBodyPart. If there was no text part
				// before, it is reset to null afterwards, so appending HTML alone never creates a
				// text part.
				bool nullify = false;
				if(this.TextBodyPart==null){nullify=true;}
				this.HtmlBodyPart = htmlBodyText;
				if(nullify)
				{
					this.TextBodyPart = null;
				}
			}
		}

		/// <summary > 
		/// Base64 encodes bytes
		/// </summary>
		/// <param name="data">byte[]: the data to be encoded</param>
		/// <remarks>Base64 encodes an array of bytes</remarks>
		public string Base64Encode(byte[] data)
		{
			return ByteFormatter.EncodeBase64(data);     
		}

		/// <summary > 
		/// Base64Encodes a string correctly for the body of an email message.
		/// </summary>
		/// <param name="content">string:  The text to be encoded</param>
		/// <returns>string : the Base64Encoded string</returns>
		/// <remarks>This method base64's a string for the body or attachment of an email message.  Use this function if you wish to provide the text for an attachment.  (The System.Convert.ToBase64 method does not correctly encode strings for emails)</remarks>
		public string Base64Encode(string content) 
		{
			Encoding enc = Encoding.Default;
			try
			{
				if(this.charsetName != null)
				{
					enc = System.Text.Encoding.GetEncoding(charsetName);
				}
			}
			catch
			{
				enc = Encoding.Default;
			}
			return Base64Encode(content, enc);
		}

		/// <summary > 
		/// Base64Encodes a string correctly for the body of an email message.
		/// </summary>
		/// <param name="content">String:  The string that is to be encoded</param>
		/// <param name="encodingType">System.Text.Encoding: The character set that is be used to determine the bytes to be encoded</param>
		/// <returns>String: The encoded string</returns>
		/// <remarks>This methid base64 encodes a string for the body or attachment of an email message.  Use this function if you wish to provide the text for an attachment.  (The System.Convert.ToBase64 method does not correctly encode strings for emails)</remarks>
		public string Base64Encode(string content, System.Text.Encoding encodingType)
		{
			byte[] bytes = encodingType.GetBytes(content);
			return ByteFormatter.EncodeBase64(bytes);
		}

		/// <summary > 
		/// Clears the attachments
		/// </summary>
		/// <remarks>This method clears any attachments from the outbound email message.</remarks>
		public void ClearAttachments()
		{
			this.attachmentList = null;
		}

		/// <summary > 
		/// Clears any iCalendars added as attachments.
		/// </summary>
		public void ClearCalendars()
		{
			string name = null;
			this.ClearCalendar(name);
		}

		/// <summary > 
		/// Clears a specific iCalendar by searching for its name.  
		/// </summary>
		public void ClearCalendar(aspNetEmail.Calendaring.iCalendar calendar)
		{
			if(this.mimeParts == null)
			{
				return;
			}
			// A null calendar falls back to the by-name overload with a null name, which clears
			// all calendars.
			if(calendar == null)
			{
				string name = null;
				this.ClearCalendar(name);
				return;
			}
			this.ClearCalendar(calendar.Name);
		}

		/// <summary > 
		/// Clears a specific iCalendar by searching for its name.  
		/// </summary>
		public void ClearCalendar(string calendarName)
		{
			if(this.mimeParts == null)
			{
				return;
			}
			// The loop runs backwards so that RemoveAt does not shift the items still to be
			// checked.
			for(int ctr = this.mimeParts.Count - 1; ctr >= 0; ctr--)
			{
				MimeBodyPart part = (MimeBodyPart)this.mimeParts[ctr];
				// A null name removes every calendar part and summary part. Otherwise parts are
				// matched by display name, trimmed and without regard to case, and every match is
				// removed, not only the first.
				if(calendarName == null)
				{
					if(part.GetDisplayName() != null)
					{
						this.mimeParts.RemoveAt(ctr);
					}
					continue;	
				}
				if(part.GetDisplayName() != null && part.GetDisplayName().Trim().ToLower(System.Globalization.CultureInfo.CurrentCulture) == calendarName.Trim().ToLower(System.Globalization.CultureInfo.CurrentCulture))
				{
					this.mimeParts.RemoveAt(ctr);
				}
			}
		}
		
		/// <summary > 
		/// Clears the embedded objects
		/// </summary>
		public bool ClearEmbeddedObjects()
		{
			this.embeddedObjectList = null;
			return true;
		}

		/// <summary > 
		/// Clears a mime body part
		/// </summary>
		/// <param name="index">int:  the index of the part to be removed</param>
		/// <remarks>This method removes a mime body part from the message alternate views collection</remarks>
		public bool ClearMimeBodyPart(int index)
		{
			bool retVal = false;
			try
			{
				// A null list or an index out of range ends up in HandleError, and the method
				// returns false.
				this.mimeParts.RemoveAt(index);
				retVal = true;
			}
			catch(Exception ex)
			{
				this.HandleError(string.Empty, ex);
				retVal = false;
			}
			return retVal;
		}

		/// <summary > 
		/// Clears a mime body part
		/// </summary>
		/// <param name="contentType">string:  the body part</param>
		/// <remarks>This method removes a mime body part from the message alternate views collection</remarks>
		public bool ClearMimeBodyPart(string contentType)
		{
			bool retVal = false;
			if(this.mimeParts != null)
			{
				int col = this.mimeParts.Count;	
				// Only the first part whose format matches is removed. AddMimeBodyPart keeps
				// formats unique, so there is at most one. A null contentType throws when the list
				// is not null.
				for(int l=0;l<col;l++)
				{
					if(contentType.ToUpper(System.Globalization.CultureInfo.CurrentCulture)==((MimeBodyPart)this.mimeParts[l]).GetUpperFormat())
					{
						this.mimeParts.RemoveAt(l);
						retVal = true;
						break;
					}
				}
			}
			return retVal;
		}

		/// <summary > 
		/// Clears a mime body part
		/// </summary>
		/// <param name="bodyFormat">the body part</param>
		/// <remarks>This method removes a mime body part from the message alternate views collection</remarks>
		public bool ClearMimeBodyPart(MailFormat bodyFormat)
		{
			return this.ClearMimeBodyPart(ByteFormatter.MailFormatToMessageType(bodyFormat));
		}

		/// <summary > 
		/// Clear the mime body parts
		/// </summary>
		/// <remarks>This method clears the message's alternate views collection</remarks>
		public void ClearMimeBodyParts()
		{
			this.mimeParts = null;
		}

		/// <summary > 
		/// Clears the headers that have been added to the message
		/// </summary>
		/// <remarks>This method clears any headers that have been manually added to the message</remarks>
		public void ClearHeaders()
		{
			this.CustomHeaders = null;
		}
		
		/// <summary > 
		/// Clears the extended headers that have been added to the message
		/// </summary>
		/// <remarks>This method clears any extended headers that have been manually added to the message</remarks>
		public void ClearXHeaders()
		{
			this.additionalHeaders = null;
		}

		/// <summary > 
		/// Clears the addressees that are bcced from the message
		/// </summary>
		/// <remarks>This method clears any recipients that appear in the bcc line of the email message.</remarks>
		public void ClearBccs()
		{
			this.BccAddresses = null;
		}

		/// <summary > 
		/// Clears the body of the message
		/// </summary>
		/// <remarks>This method clears the body of the message.</remarks>
		public void ClearBody()
		{
			this.bodyText = null;
			// Clearing the body also resets ReplyTo2.
			this.ReplyTo2 = null;
		}

		/// <summary > 
		/// Clears the ccs
		/// </summary>
		public void ClearCcs()
		{
			this.CarbonCopyAddresses = null;
		}

		/// <summary > 
		/// Clears the transaction log for the email message
		/// </summary>
		/// <remarks>This method clears the transaction log from the email message.  The transaction log stores the sent messages for the length of the connection to the mail server or end of the tcp session.</remarks>
		public void ClearLog()
		{
				this.log = new StringBuilder();
		}
		
		/// <summary > 
		/// Clears the email message tos
		/// </summary>
		/// <remarks>This method clears any recipients that are on the to line of the email message.</remarks>
		public void ClearTos()
		{
			// ClearTos resets CcAddresses, while ClearCcs resets CarbonCopyAddresses.
			// ClearRecipients calls all three.
			this.CcAddresses = null;
		}

		/// <summary > 
		/// Clears all recipients on the email message
		/// </summary>
		/// <remarks>This method clears the recipients found in the to, cc, and bcc lines of the email message.</remarks>
		public void ClearRecipients()
		{
			this.ClearBccs();
			this.ClearCcs();
			this.ClearTos();
		}

		/// <summary>
		/// Clears a specific vCard attachment.
		/// </summary>
		public void ClearvCard(string filename)
		{
			if(this.attachmentList == null || this.attachmentList.Count == 0)
			{
				return;
			}
			// The loop runs backwards so removals do not skip entries. An exact match is tried
			// first so that two null file names also match. After that the names are compared
			// without regard to case.
			for(int ctr = this.attachmentList.Count - 1; ctr >= 0; ctr--)
			{
				Attachment att = (Attachment)this.attachmentList[ctr];
				if(att.GetContentType() != null)
				{
					if(filename == att.GetContentType().FileName)
					{
						this.attachmentList.RemoveAt(ctr);
						continue;
					}
					if(filename != null && att.GetContentType().FileName != null)
					{
						if(filename.ToLower(System.Globalization.CultureInfo.CurrentCulture) == att.GetContentType().FileName.ToLower(System.Globalization.CultureInfo.CurrentCulture))
						{
							this.attachmentList.RemoveAt(ctr);
							continue;
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes all vCard attachments from the message.
		/// </summary>
		public void ClearvCards()
		{
			if(this.attachmentList == null || this.attachmentList.Count == 0)
			{
				return;
			}
			// Every attachment that reports a content type is removed, not only vCards.
			for(int ctr = this.attachmentList.Count - 1; ctr >= 0; ctr--)
			{
				Attachment att = (Attachment)this.attachmentList[ctr];
				if(att.GetContentType() != null)
				{
					this.attachmentList.RemoveAt(ctr);
				}
			}
		}
		/// <summary > 
		/// Explicitly connects to the email server
		/// </summary>
		/// <remarks>This method uses the connection settings made in the web config to setup the connection to the server</remarks>
		public void Connect() 
		{
			// Connecting is delegated to ConnectToServer.
			this.ConnectToServer();
		}

		/// <summary > 
		/// Disconnects from the mail server
		/// </summary>
		/// <remarks>This method disconnects from the mail server.  It will not raise an error if the connection has already been closed.</remarks>
		public void Disconnect() 
		{
			this.CloseConnection();
		}

		#region IDisposable Members

		public virtual void Dispose()
		{
			// Dispose runs only once. Errors from closing the connection are ignored, and the
			// object is still marked disposed, with finalization suppressed.
			if (!this.disposed) 
			{
				try 
				{
					try 
					{
						if (this.connection != null) 
						{
							this.connection.Close();
						}
					}
					catch 
					{
					}
				}
				finally 
				{
					this.disposed = true;
					// tell the CLR not to call the finalizer, since we've
					//	just
					// cleaned up after ourselves:
					GC.SuppressFinalize(this);
				}
			}
		}

		#endregion

		/// <summary>
		/// Embeds an image file in the message.
		/// </summary>
		public bool EmbedImage(string contentId, string filePathOrUrl)
		{
			bool retVal = true;
			// Both arguments are checked before returning, so each one that is missing is reported
			// separately.
			if(contentId==null || contentId.Length==0)
			{
				this.HandleError(string.Empty, new EmailException(StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒲᓍᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ")));
				retVal = false;
			}
			if(filePathOrUrl==null || filePathOrUrl.Length==0)
			{
				this.HandleError(string.Empty,  new EmailException(StringDecoder.Decode("ᒯᓒᓕᓎᒹᓊᓝᓑᒪᓗᓍᒷᓊᓖᓎᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ")));
				retVal = false;
			}
			if(retVal==false)
			{
				return false;}
			if(this.embeddedObjectList == null)
			{
				this.embeddedObjectList = new ArrayList();
			}
			EmbeddedObject temp = null;
			// The source is treated as a URL only when it starts with one of these prefixes,
			// ignoring case. Anything else is read as a file path.
			if(filePathOrUrl.ToLower(System.Globalization.CultureInfo.CurrentCulture).StartsWith(StringDecoder.Decode("ᓑᓝᓝᓙᒣᒘᒘ")) || filePathOrUrl.ToLower(System.Globalization.CultureInfo.CurrentCulture).StartsWith(StringDecoder.Decode("ᓑᓝᓝᓙᓜᒣᒘᒘ")))
			{
				try
				{
					temp = EmbeddedObject.ParseUrl(contentId, filePathOrUrl);
				}
				catch(Exception ex)
				{
					retVal = false;
					this.HandleError(StringDecoder.Decode("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓎᓖᓋᓎᓍᓍᓒᓗᓐᒣᒉ")+filePathOrUrl+StringDecoder.Decode("ᒗ"), ex);
				}
			}
			else
			{
				try
				{
					temp = EmbeddedObject.ParseFile(contentId, filePathOrUrl);
				}
				catch(FileNotFoundException fnfEx)
				{
					retVal = false;
					this.HandleError(StringDecoder.Decode("ᒬᓊᓗᓗᓘᓝᒉᓕᓘᓌᓊᓝᓎᒉᓏᓒᓕᓎᒣᒉ")+filePathOrUrl,  fnfEx);
				}
				catch(Exception ex)
				{
					retVal = false;
					this.HandleError(StringDecoder.Decode("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓎᓖᓋᓎᓍᓍᓒᓗᓐᒣᒉ")+filePathOrUrl+StringDecoder.Decode("ᒗ"), ex);
				}
			}
			// An object is added, and the format switched to HTML, only when parsing succeeded. On
			// failure the list may already exist but stays unchanged.
			if(retVal)
			{
				this.bodyFormatValue = MailFormat.Html;
				this.embeddedObjectList.Add(temp);
			}
			return retVal;
		}

		/// <summary>
		/// Embeds an object in the email message.
		/// </summary>
		public bool EmbedObject(string contentId, string filePathAndName)
		{
			return(this.EmbedImage(contentId, filePathAndName));
		}

		/// <summary>
		/// Embeds an object in the email message.
		/// </summary>
		public bool EmbedObject(EmbeddedObject embeddedObject)
		{
			// An object needs a content ID or a content location before it can be referenced from
			// the body.
			if(embeddedObject.ContentID == null || embeddedObject.ContentID.Length == 0)
			{
				if(embeddedObject.ContentLocation == null || embeddedObject.ContentLocation.Length == 0)
				{
					this.HandleError(string.Empty, new EmailException(StringDecoder.Decode("ᒪᒉᒬᓘᓗᓝᓎᓗᓝᒲᒭᒉᓘᓛᒉᒬᓘᓗᓝᓎᓗᓝᒵᓘᓌᓊᓝᓒᓘᓗᒉᓒᓜᒉᓛᓎᓚᓞᓒᓛᓎᓍᒉᓏᓘᓛᒉᓊᓗᒉᒮᓖᓋᓎᓍᓍᓎᓍᒸᓋᓓᓎᓌᓝᒉᓋᓎᓏᓘᓛᓎᒉᓒᓝᒉᓌᓊᓗᒉᓋᓎᒉᓎᓖᓋᓎᓍᓍᓎᓍᒉᓒᓗᒉᓊᓗᒉᓎᓖᓊᓒᓕᒗ")));
					return false;
				}
			}
			if(embeddedObject.Contents == null && embeddedObject.FilePath == null)
			{
				this.HandleError(string.Empty,  new EmailException(StringDecoder.Decode("ᒽᓑᓎᒉᒯᓒᓕᓎᒹᓊᓝᓑᒉᓏᓘᓛᒉᓊᓗᒉᓎᓖᓋᓎᓍᓍᓎᓍᒉᓘᓋᓓᓎᓌᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ")));
				return false;
			}
			// An object that already has contents skips the file check, so FilePath may point
			// anywhere or be null.
			if(embeddedObject.Contents == null && File.Exists(embeddedObject.FilePath) == false)
			{
				this.HandleError(string.Empty,  new EmailException(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓒᓕᓎᒉᒐ")+embeddedObject.FilePath+StringDecoder.Decode("ᒐᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓎᓡᓒᓜᓝᒉᓏᓘᓛᒉᓝᓑᓎᒉᓎᓖᓋᓎᓍᓍᓎᓍᒉᓘᓋᓓᓎᓌᓝᒗ")));
				return false;
			}
			if(this.embeddedObjectList == null)
			{
				this.embeddedObjectList = new ArrayList();
			}
			bool retVal = true;
			if(embeddedObject.Contents==null)
			{
				int length = 0;
				string encoded = null;
				string fileName = string.Empty;
				byte[] fileContent;
				string outVal;
				string extension=string.Empty;
				try
				{
					System.IO.FileInfo file = new System.IO.FileInfo(embeddedObject.FilePath);
					fileName = file.Name;
					extension = file.Extension;
					// The file name and MIME type from the extension fill in only blank values.
					// Values the caller set are kept.
					if(embeddedObject.Name == null || embeddedObject.Name.Length == 0)
					{
						embeddedObject.Name = fileName;
					}
					if(embeddedObject.ContentType == null || embeddedObject.ContentType.Length==0)
					{
						embeddedObject.ContentType = ByteFormatter.GetMimeType(extension);
					}
				}
				catch(Exception ex)
				{
					this.HandleError(StringDecoder.Decode("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓝᓛᓢᓒᓗᓐᒉᓝᓘᒉᓛᓎᓊᓍᒉᓝᓑᓎᒉᓏᓒᓕᓎ"),  ex);
					retVal = false;	
				}
				try
				{
					fileContent = ByteFormatter.GetFileContent(embeddedObject.FilePath);
					encoded = Convert.ToBase64String(fileContent, 0, fileContent.Length);
					length = encoded.Length;
				}
				catch(Exception ex)
				{
					this.HandleError(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓛᓎᓊᓍᒉᓏᓒᓕᓎᒣᒉ")+embeddedObject.FilePath, ex);
					retVal = false;
				}
				// Encoding runs only if reading the file succeeded. A failure when reading the
				// name or type alone also blocks it, because retVal is shared.
				if(retVal)
				{
					try
					{
						// Text no longer than one chunk is used as it is, with no breaks.
						if(length > ConfigStrings.NumberTwo)
						{
							// Counts how many line breaks to insert: one after every
							// ConfigStrings.NumberTwo characters of the Base64 text, rounded down.
							// For example, with a chunk width of 76 and 200 encoded characters,
							// 200 / 76 = 2 breaks are inserted.
							int i = length / ConfigStrings.NumberTwo;
							StringBuilder output = new StringBuilder(encoded);
							string replacement = this.lineBreak;
							int boundLength = replacement.Length;
							// The first break follows the first full chunk. When the length is an
							// exact multiple of the width, the last break ends up at the very end
							// of the text.
							int start = ConfigStrings.NumberTwo;
							while ( i >= 1 )
							{
								output.Insert(start, replacement);
								// Each insert lengthens the builder, so the next position skips
								// the chunk width plus the break just added. With a width of 76
								// and a two-character break, breaks go at 76, 154, 232 and so on.
								start = start + boundLength + ConfigStrings.NumberTwo;
								i-=1;
							}
							outVal = output.ToString();
						}
						else
						{
							outVal = encoded;
						}
						this.bodyFormatValue = MailFormat.Html;
						embeddedObject.Contents = outVal;
					}
					catch(Exception ex)
					{
						retVal = false;
						this.HandleError(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓎᓖᓋᓎᓍᒉᓘᓋᓓᓎᓌᓝᒉᓏᓘᓛᒉ")+embeddedObject.FilePath, ex);
					}
				}
			}
			else if(embeddedObject.ContentID != null && embeddedObject.ContentID.Length > 0)
			{
				for(int i=0; i < this.embeddedObjectList.Count; i++)
				{
					EmbeddedObject tempObject = (EmbeddedObject)this.embeddedObjectList[i];
					if(tempObject.ContentID != null && tempObject.ContentID.Length > 0
						&& tempObject.ContentID.ToLower() == embeddedObject.ContentID.ToLower())
					{
						this.embeddedObjectList[i] = embeddedObject;
						return retVal;
					}
				}
				
			}
			this.embeddedObjectList.Add(embeddedObject);
			return retVal;
		}

		public bool EmbedObject(EmbeddedObject[] objects)
		{
			bool retVal = true;
			if(objects==null)
			{
				return false;
			}
			// Every object is tried even after a failure. The result is false if any one of them
			// failed.
			for(int i = 0; i < objects.Length; i++)
			{
				bool ret = this.EmbedObject(objects[i]);
				if(!ret)
				{
					retVal = false;
				}
			}
			return retVal;
		}

		/// <summary > 
		/// Gets the expiration date of the licensed software
		/// </summary>
		/// <returns>string: the expiration date of the software as ISO 9601</returns>
		public string ExpirationDate() 
		{
			// The license is validated before the date is read.
			ValidateLicense();
			return Bootstrapper.GetExpirationDateAsString(SharedMimeHelper);
		}

		/// <summary > 
		/// Formats the current exception and optionally sends the error report
		/// </summary>
		/// <remarks>This method formats the current exception in the HttpContext.Current.Server.GetLastError() method and optionally sends an html formated error report.</remarks>
		public void FormatException()
		{
			// Outside an HTTP request there is no server error to read, so this does nothing.
			if(HttpContext.Current==null){return;}
			this.FormatException(HttpContext.Current.Server.GetLastError());
		}

		/// <summary > 
		/// Formats the passed in exception and optionally sends the error report
		/// </summary>
		/// <param name="exception">The exception that was thrown</param>
		/// <remarks>This method formats the passed in exception and optionally sends an html formatted error report.</remarks>
		public void FormatException(Exception exception)
		{
			this.FormatException(this.BodyFormat, exception, true, new ServerErrorSection[]{ServerErrorSection.All});
		}

		/// <summary > 
		/// Formats the passed in exception and optionally sends the error report
		/// </summary>
		/// <param name="mailFormat">The format in which the body of the message should be formated</param>
		/// <param name="exception">The exception that was thrown</param>
		/// <param name="send">Indicates whether or not the report should be sent to the recipients provided</param>
		/// <remarks>This method formats the exception and sends the error report if the user desires.</remarks>
		public void FormatException(MailFormat mailFormat, Exception exception, bool send, params ServerErrorSection[] sections)
		{
			this.FormatException(mailFormat, exception, send, false, sections);
		}

		/// <summary > 
		/// Formats the passed in exception and optionally sends the error report
		/// </summary>
		/// <param name="mailFormat">The format in which the body of the message should be formated</param>
		/// <param name="exception">The exception that was thrown</param>
		/// <param name="send">Indicates whether or not the report should be sent to the recipients provided</param>
		/// <param name="attachException">Indicates whether or not to attach the exception as an attachment</param>
		/// <remarks>This method formats the exception and sends the error report if the user desires.</remarks>
		public void FormatException(MailFormat mailFormat, Exception exception, bool send, bool attachException, params ServerErrorSection[] sections)
		{
			// A null exception or null sections list is only logged, and formatting goes on with
			// them.
			if(exception==null)
			{
				this.WriteLog(StringDecoder.Decode("ᒮᓡᓌᓎᓙᓝᓒᓘᓗᒉᓒᓜᒉᒷᓞᓕᓕᑶᑳ"));
			}
			if(sections == null)
			{
				this.WriteLog(StringDecoder.Decode("ᒯᓘᓛᓖᓊᓝᒮᓡᓌᓎᓙᓝᓒᓘᓗᒣᒉᓜᓎᓌᓝᓒᓘᓗᓜᒉᓊᓛᓎᒉᓗᓞᓕᓕ"));
			}
			this.BodyFormat = mailFormat;
			string body = string.Empty;
			ServerErrorReporter error;
			try
			{
				error = new ServerErrorReporter(this);
				body = error.Render(mailFormat, exception, sections);
			}
			catch(Exception ex)
			{
				this.WriteLog(StringDecoder.Decode("ᒮᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓒᓗᒉᒯᓘᓛᓖᓊᓝᒮᓡᓌᓎᓙᓝᓒᓘᓗᒑᒗᒗᒗᒒᑶᑳ"));
				this.HandleError(string.Empty, ex);
			}
			if(this.Body == null)
			{
				this.Body = body;
			}
			else
			{
				this.Body = this.Body + body;
			}
			string url = string.Empty;
			try
			{
				if(HttpContext.Current!=null && HttpContext.Current.Request!=null && HttpContext.Current.Request.Url!=null)
				{
					url = Convert.ToString(HttpContext.Current.Request.Url.AbsoluteUri);
				}
			}
			catch
			{}
			try
			{
				if((this.Subject == null) || (this.Subject.Trim().Length == 0))
				{
					this.Subject = StringDecoder.Decode("ᒼᓎᓛᓟᓎᓛᒉᒮᓛᓛᓘᓛᒉᓒᓗᒉ") + url;
				}
				else
				{
					// A subject that is already set keeps its text, with the placeholder token
					// replaced by the request URL. An empty subject gets a default prefix followed
					// by the URL, which may be empty outside a request.
					this.Subject = this.Subject.Replace(StringDecoder.Decode("ᓤᒙᓦ"), url);
				}
			}
			catch(Exception ex)
			{
				this.WriteLog(StringDecoder.Decode("ᒮᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓒᓗᒉᒯᓘᓛᓖᓊᓝᒮᓡᓌᓎᓙᓝᓒᓘᓗᒑᒗᒗᒗᒒᑶᑳ"));
				this.HandleError(string.Empty, ex);
			}
			if(attachException)
			{
				// The attachment is built from the exception even when it is null.
				this.AddAttachment(Attachment.CreateFromException(exception));
			}
			if(send)
			{
				this.Send();
			}
		}
		/// <summary > 
		/// Gets the body content from a file
		/// </summary>
		/// <param name="filePath">string: the physical file path to the text file from which you want the body content of the message to be comprised of.</param>
		/// <returns>bool: true if the file could be read</returns>
		/// <remarks>This method reads an external file for the body message content.</remarks>
		public bool GetBodyFromFile(string filePath)
		{
			bool retVal = false;
			if(File.Exists(filePath))
			{
				try
				{
					System.IO.TextReader reader = System.IO.File.OpenText(filePath);
					// This replaces the whole body instead of appending, and reads with
					// File.OpenText's UTF-8 default, not the message charset.
					this.bodyText = reader.ReadToEnd();
					reader.Close();
					retVal = true;
				}
				catch(Exception ex)
				{
					retVal = false;
					this.HandleError(StringDecoder.Decode("ᓎᓛᓛᓘᓛᒉᓊᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᓝᓘᒉᓛᓎᓊᓍᒉᓏᓒᓕᓎᒣᒉ") + filePath, ex);
				}
			}
			else
			{
				this.HandleError(string.Empty, new Exception(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓒᓕᓎᒣᒉ") + filePath + StringDecoder.Decode("ᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓎᓡᓒᓜᓝᒗ")));
			}
			return retVal;
		}

		/// <summary > 
		/// Gets the body content from URL
		/// </summary>
		/// <param name="url">string: the complete URL from which you want the body content of the message to be comprised of.</param>
		/// <returns>bool: true if the content could be retrieved</returns>
		/// <remarks>This method reads the content from an external URL for the body message content.</remarks>
		public bool GetBodyFromURL(string url)
		{
			bool retVal = false;
			try
			{
				// This replaces the whole body. On failure the body is left as it was and false is
				// returned.
				this.bodyText = this.FetchUrlContent(url);
				retVal = true;
			}
			catch(EmailException urlNotFound)
			{
				retVal = false;
				this.HandleError(StringDecoder.Decode("ᒬᓘᓞᓕᓍᒉᓗᓘᓝᒉᓌᓘᓗᓗᓎᓌᓝᒉᓝᓘᒉᓝᓑᓎᒉᓞᓛᓕᒉ") + url + StringDecoder.Decode("ᒉᓠᓑᓎᓗᒉᓝᓛᓢᓒᓗᓐᒉᓝᓘᒉᒰᓎᓝᒫᓘᓍᓢᒯᓛᓘᓖᒾᒻᒵᒑᒒᒗ"), urlNotFound);
			}
			catch(Exception ex)
			{
				retVal = false;
				this.HandleError(StringDecoder.Decode("ᒬᓘᓞᓕᓍᒉᓗᓘᓝᒉᓌᓘᓗᓗᓎᓌᓝᒉᓝᓘᒉᓝᓑᓎᒉᓞᓛᓕᒉ") + url + StringDecoder.Decode("ᒉᓠᓑᓎᓗᒉᓝᓛᓢᓒᓗᓐᒉᓝᓘᒉᒰᓎᓝᒫᓘᓍᓢᒯᓛᓘᓖᒾᒻᒵᒑᒒᒗ"), ex);
			}
			return retVal;
		}

		/// <summary > 
		/// Gets the transaction log from the email message
		/// </summary>
		/// <returns>string:  The transaction log</returns>
		/// <remarks>This method gets the transaction log from the email message.  It stores all bytes sent to the mail server, along with basic time information.</remarks>
		public string GetLog()
		{
			return this.GetLog(false);
		}

		/// <summary > 
		/// Gets the log of the email transmission
		/// </summary>
		/// <param name="htmlEncode">bool:  true to HtmlEncode the transaction log in html format</param>
		/// <returns>string:  The transaction log from the email message</returns>
		/// <remarks>This method retrieves the transaction log stored inside the email message.  You can optionally Html encode the log.</remarks>
		public string GetLog(bool htmlEncode)
		{
			// With no log builder, a fixed message is returned instead of null.
			if(this.log!=null)
			{
				if(htmlEncode)
				{
					return StringDecoder.Decode("ᒥᓙᓛᓎᒧ") + HttpUtility.HtmlEncode(this.log.ToString()) + StringDecoder.Decode("ᒥᒘᓙᓛᓎᒧ");
				}
				return this.log.ToString();
			}
			return StringDecoder.Decode("ᒵᓘᓐᓐᓒᓗᓐᒉᓒᓜᒉᓗᓘᓝᒉᓎᓗᓊᓋᓕᓎᓍᒉᓄᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒗᒵᓘᓐᓐᓒᓗᓐᒉᒦᓏᓊᓕᓜᓎᒕᒉᓘᓛᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒗᒵᓘᓐᒲᓗᒶᓎᓖᓘᓛᓢᒦᓏᓊᓕᓜᓎᒉᓆᒗ");
		}

		#endregion
	}
}

using System;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography;
using System.Collections.Specialized;
using System.Globalization;
using aspNetEmailInternal;
using aspNetEmail.Calendaring;

namespace aspNetEmail
{
	/// <summary>
	/// Represents a body part in a multipart MIME message.
	/// </summary>
	/// <remarks>
	/// <para>EmailMessage's contain one or more </para>
	/// </remarks>
	[Serializable]
	[System.CLSCompliant (true)]
	public class MimeBodyPart
	{
		#region Calendar and display name

		private iCalendar calendar;
		private string displayName;

		internal iCalendar GetCalendar()
		{
			return calendar;
		}

		internal void SetCalendar(iCalendar value)
		{
			calendar = value;
		}

		/// <summary>
		/// An explicit display name wins over the calendar's name. Null is returned when neither is
		/// set.
		/// </summary>
		internal string GetDisplayName()
		{
			if (displayName != null)
				return displayName;

			if (calendar != null)
				return calendar.Name;

			return null;
		}

		internal void SetDisplayName(string value)
		{
			displayName = value;
		}

		#endregion
		
		#region private instance variables
		private string body;
		private string charSet;
		private string contentType;
		private string urlContentBase;
		private string formatForUpperCaseContentType;
		private string contentLocation;
		private NameValueCollection headers;
		private MailFormat format = MailFormat.Text;
		private MailEncoding contentTransferEncoding = MailEncoding.Bit7;
		private int wordWrapLen = -1;
		/// <summary>
		/// Becomes true on any write to ContentTransferEncoding, including the automatic switch in
		/// the CharSet setter. ToString uses it to choose between the auto and explicit branches.
		/// </summary>
		internal Boolean encodingSpecified = false;
		#endregion


		#region public properties

		/// <summary>
		/// The content or text contents of the message body part. This property may not apply if the MailMessage HasAttachments property is set to true.
		/// </summary>
		public string Body
		{
			get 
			{
				return body;
			}
			set
			{
				body = value;
			}
		}

		/// <summary>
		/// The format of the message.  This property may not apply if the MailMessage HasAttachments property is set to true.
		/// </summary>
		public MailFormat BodyFormat
		{
			get{ return format; }
			// Keeps the cached upper-case type in step with the format. ContentType itself is not
			// changed.
			set
			{
				format = value;
				// set the content-type based on the value.  
				formatForUpperCaseContentType = ByteFormatter.MailFormatToMessageType(value).ToUpper(CultureInfo.CurrentCulture);
			}
		}

		/// <summary>
		/// The MIME charset parameter.  These are the same settings as are used in generic System.Text.Encoding.GetEncoding method.
		/// </summary>
		public string CharSet
		{
			get 
			{
				return charSet;
			}
			set
			{
				charSet = value;
				// Any charset other than us-ascii, matched case-insensitively as a substring,
				// moves a part that is still Bit7 to quoted-printable, e.g. "utf-8". An encoding
				// already set to something other than Bit7 is kept. To force a specific encoding,
				// set it after the charset.
				if (value != null && value.ToLower(CultureInfo.CurrentCulture).IndexOf("us-ascii") < 0
					&& ContentTransferEncoding == MailEncoding.Bit7)
				{
					// This goes through the property, so it also marks the encoding as specified.
					ContentTransferEncoding = MailEncoding.QuotedPrintable;
				}
			}
		}

		/// <summary>
		/// The value of the Content-Location header.
		/// </summary>
		public string ContentLocation
		{
			get
			{
				return contentLocation;
			}
			set
			{
				contentLocation = value;
			}
		}

		/// <summary>
		/// The value of the content-type header.  The default is set based on the BodyFormat property.
		/// The BodyFormat property will change it's value to the corresponding MIME type.  Therefore
		/// use BodyFormat for Text and HTML messages and use ContentType for all other types.
		/// </summary>
		public string ContentType
		{
			get
			{
				return contentType;
			}
			set
			{
				contentType = value;
				// The cached upper-case value follows whichever of ContentType or BodyFormat was
				// set last.
				formatForUpperCaseContentType = (value != null) ? value.ToUpper(CultureInfo.CurrentCulture) : ByteFormatter.MailFormatToMessageType(format).ToUpper(CultureInfo.CurrentCulture);
			}
		}

		/// <summary>
		/// The mode of content-transfer-encoding to use when sending the message body.  Seven-bit encoding
		/// is the default.  Set this property to Mail.Encoding.Base64 to send a message body that is base64 encoded.
		/// </summary>
		public MailEncoding ContentTransferEncoding
		{
			get
			{
				return contentTransferEncoding;
			}
			set
			{
				encodingSpecified = true;
				contentTransferEncoding = value;
			}
		}

		/// <summary>
		/// A collection of name value pair headers.  For non email-related applications, this collection can contain any values.  Always call ClearHeaders() to insure that the collection is not null.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore()]
		public NameValueCollection Headers
		{
			get
			{
				// Created on first read, so callers never get null from this property.
				if (headers == null)
				{
					headers = new NameValueCollection();
				}

				return headers;
			}
		}

		/// <summary>
		/// The url is available if the message part was populated using AppendBodyFromUrl or <see cref="MailMessage.Load(string url, bool followRedirects, bool autoEmbedImages)"/> methods.
		/// </summary>
		public string UrlContentBase
		{
			get
			{
				return urlContentBase;
			}
			set
			{
				urlContentBase = value;
			}
		}

		/// <summary>
		/// Automatically line-wrap the message body at the set number of characters.  Line wrapping is useful for mail clients that cannot automatically wrap long lines. 
		/// The default value is -1.  -1 indicates that the WordWrap method of System.Web.Mail is used.
		/// </summary>
		public int WordWrapLen
		{
			get
			{
				return wordWrapLen;
			}
			set
			{
				wordWrapLen = value;		
			}
		}
		#endregion

		#region internal accessors

		internal string GetUpperFormat()
		{
			return formatForUpperCaseContentType;
		}

		internal void SetUpperFormat(string value)
		{
			formatForUpperCaseContentType = value;
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Creates an instance of the MimeBodyPart class.
		/// </summary>
		public MimeBodyPart()
		{
			// The cached upper-case type has to be derived from the format before the part is
			// used, so every constructor calls this.
			InitMimeBodyPart();
		}

		/// <summary>
		/// Creates an instance of the MimeBodyPart class. Sets the body contents.
		/// </summary>
		/// <param name="bodyContents"></param>
		public MimeBodyPart(string bodyContents)
		{
			body = bodyContents;
			InitMimeBodyPart();
		}


		/// <summary>
		/// Creates an instance of the MimeBodyPart class. Sets the body contents and the body format.
		/// </summary>
		/// <param name="bodyContents"></param>
		/// <param name="format"></param>
		public MimeBodyPart(string bodyContents, MailFormat format)
		{
			this.body = bodyContents;
			// The field is set directly and not through BodyFormat, so InitMimeBodyPart must run
			// afterwards to derive the upper-case type.
			this.format = format;
			InitMimeBodyPart();
		}
		#endregion

		#region AppendBodyFromFile method
		/// <summary>
		/// Reads text file from the specified file (local path, UNC or http protocol) into the MailMessage Text or Html body.
		/// </summary>
		/// <remarks>
		/// This method is useful for text/html newsletters where the text body is read in from a file.  The file may be produced
		/// from Microsoft Word, Notepad or any other program, as long as the file is a text file (not binary).
		/// </remarks>
		/// <param name="filePath">The path to the file.  Can be a local path, UNC or http location.</param>
		/// <returns>True if path was valid and text was added to either the Html or Body property, otherwise false.</returns>
		public bool AppendBodyFromFile (string filePath)
		{
			// An unknown charset name makes GetEncoding throw before the file is opened.
			if (charSet != null)
				return this.AppendBodyFromFile(filePath, System.Text.Encoding.GetEncoding(charSet));
			else
				return this.AppendBodyFromFile(filePath, System.Text.Encoding.Default);
		}

		/// <summary>
		/// Reads text file from the specified file (local path, UNC or http protocol) into the MailMessage Text or Html body.
		/// </summary>
		/// <remarks>
		/// This method is useful for text/html newsletters where the text body is read in from a file.  The file may be produced
		/// from Microsoft Word, Notepad or any other program, as long as the file is a text file (not binary).
		/// </remarks>
		/// <param name="filePath">The path to the file.  Can be a local path, UNC or http location.</param>
		/// <param name="encoding">An encoding to use when reading the file.  For example System.Text.Encoding.UTF8.</param>
		/// <returns>True if path was valid and text was added to either the Html or Body property, otherwise false.</returns>
		public bool AppendBodyFromFile (string filePath, Encoding encoding)
		{
			bool ret = false;
			
			// Text is appended to the existing body; a null body simply becomes the file text. The
			// method returns true or throws, and never returns false.
			filePath = ByteFormatter.ReplaceForwardSlashesInPath(filePath);

			using (StreamReader sr = new StreamReader(filePath, encoding))
			{
				body += sr.ReadToEnd();
				sr.Close();
				ret = true;
			}

			return ret;
		}
		#endregion
		
		#region AddHeader method
		/// <summary>
		/// Adds a MIME header to this body part's Headers collection.
		/// </summary>
		/// <param name="headerName">The name of the header</param>
		/// <param name="headerValue">The value to set the header to.</param>
		public void AddHeader(string headerName, string headerValue)
		{
			if (headers == null)
			{
				headers = new NameValueCollection();
			} 

			headers[headerName] = headerValue;
		}
		#endregion

		#region ClearHeaders method
		/// <summary>
		/// Clears the collection of name value pair headers.  
		/// </summary>
		/// <remarks>
		/// <t>This method creates a new Headers collection.  You can also use the Clear method from the Headers collection itself.</t>
		/// <t>The Headers collection is not null.</t></remarks>
		public void ClearHeaders()
		{
			// Only an existing collection is replaced. A null collection stays null until it is
			// read through Headers or filled by AddHeader.
			if (headers != null)
			{
				headers = new NameValueCollection();
			}
		}
		#endregion

		#region AppendBodyFromUrl method
		/// <summary>
		/// Downloads a specified web page and appends the contents to the body of the message.
		/// </summary>
		/// <remarks>
		/// Downloads a specified web page and appends the contents to the body of the message.  The raw html  (the http://site.com/page.asp?qs=var part) is 
		/// retrieved from the specified url and read into the Body or HtmlBody properties of the message depending on whether <paramref name="sendAsHtml"/> is set.
		/// <para>Use the AppendBodyFromUrl overload which specifies an HTML charSet to ensure that your web page is read into the message body correctly.</para>
		/// </remarks>		
		/// <returns>True if the remote page was successfully retrieved and appended to the message body; otherwise false</returns>
		public bool AppendBodyFromUrl(string url)
		{
			bool ret = true;
		
			// The embedded images array is discarded, and this overload returns true whenever no
			// exception is thrown.
			AppendBodyFromUrl(url, false, false);
				
			return ret;
		}

		/// <summary>
		/// Downloads and appends the contents contents of the website specified by <paramref name="url"/> to the body of the message.
		/// </summary>
		/// <remarks>
		/// Downloads a specified web page and appends the contents to the body of the message.  The raw html  (the http://site.com/page.asp?qs=var part) is 
		/// retrieved from the specified url and read into the Body or HtmlBody properties of the message depending on whether <paramref name="sendAsHtml"/> is set.  If the message's properties already contains a value, specified text is appended to the end of the current value for the body line being appended.
		/// If the message body line is null a new value is created.  If <paramref name="sendAsHtml" /> is set the Html body is appended, <otherwise you can use the <see cref="Html" /> property> thereafter.
		/// </remarks>		
		/// <param name="url">The URL to download and read into the body of the message</param>
		/// <param name="followRedirects">By setting this to true, you tells the Mailer object to follow any HTTP redirects specified by the external web sense and follow them.</param>
		/// <param name="autoEmbedImages">By setting this property to true, aspNetEmail automatically searches for img SRC html tags and import the specified images to the mail message and set the source to contentId.  This can be usefull for mail message compositions where the mail message is based on a template and the images are on external sites.</param>
		/// <returns>an array of EmbeddedObject 's that were automatically embedded.</returns>
		public EmbeddedObject[] AppendBodyFromUrl(string url, bool followRedirects, bool autoEmbedImages)
		{
			// The part is switched to Html before loading, and the part's own CharSet is used as
			// the page charset.
			this.BodyFormat = MailFormat.Html;
			return AppendBodyFromUrl(url, followRedirects, autoEmbedImages, this.CharSet);
		}

		/// <summary>
		/// Downloads and appends the contents contents of the website specified by <paramref name="url"/> to the body of the message.
		/// </summary>
		/// <remarks>
		/// Downloads a specified web page and appends the contents to the body of the message.  The raw html  (the http://site.com/page.asp?qs=var part) is 
		/// retrieved from the specified url and read into the Body or HtmlBody properties of the message depending on whether <paramref name="sendAsHtml"/> is set.  If the message's properties already contains a value, specified text is appended to the end of the current value for the body line being appended.
		/// If the message body line is null a new value is created.  If <paramref name="sendAsHtml" /> is set the Html body is appended, <otherwise you can use the <see cref="Html" /> property> thereafter.
		/// </remarks>		
		/// <param name="url">The URL to download and read into the body of the message</param>
		/// <param name="followRedirects">By setting this to true, you tells the Mailer object to follow any HTTP redirects specified by the external web sense and follow them.</param>
		/// <param name="autoEmbedImages">By setting this property to true, aspNetEmail automatically searches for img SRC html tags and import the specified images to the mail message and set the source to contentId.  This can be usefull for mail message compositions where the mail message is based on a template and the images are on external sites.</param>
		/// <param name="webPageCharSet">The charset of the specified web page.  For example utf-8 or iso-8859-1, iso-8859-5, etc.  This property is used to ensure that the webpage is read correctly.  Use the current value from the html page itself or a value from the Response.Info.HtmlCharSet. CharSet properties.</param>
		/// <returns>an array of EmbeddedObject 's that were automatically embedded.</returns>
		public EmbeddedObject [] AppendBodyFromUrl(string url, bool followRedirects, bool autoEmbedImages, string webPageCharSet)
		{
			return AppendBodyFromUrl(url, followRedirects, autoEmbedImages, webPageCharSet, EmbedImageOption.ContentLocation);
		}

		/// <summary>
		/// Downloads and appends the contents contents of the website specified by <paramref name="url"/> to the body of the message.
		/// </summary>
		/// <remarks>
		/// Downloads a specified web page and appends the contents to the body of the message.  The raw html  (the http://site.com/page.asp?qs=var part) is 
		/// retrieved from the specified url and read into the Body or HtmlBody properties of the message depending on whether <paramref name="sendAsHtml"/> is set.  If the message's properties already contains a value, specified text is appended to the end of the current value for the body line being appended.
		/// If the message body line is null a new value is created.  If <paramref name="sendAsHtml" /> is set the Html body is appended, <otherwise you can use the <see cref="Html" /> property> thereafter.
		/// </remarks>		
		/// <param name="url">The URL to download and read into the body of the message</param>
		/// <param name="followRedirects">By setting this to true, you tells the Mailer object to follow any HTTP redirects specified by the external web sense and follow them.</param>
		/// <param name="autoEmbedImages">By setting this property to true, aspNetEmail automatically searches for img SRC html tags and import the specified images to the mail message and set the source to contentId.  This can be usefull for mail message compositions where the mail message is based on a template and the images are on external sites.</param>
		/// <param name="webPageCharSet">The charset of the specified web page.  For example utf-8 or iso-8859-1, iso-8859-5, etc.  This property is used to ensure that the webpage is read correctly.  Use the current value from the html page itself or a value from the Response.Info.HtmlCharSet. CharSet properties.</param>
		/// <param name="embedImageOption">Use the method <see cref="EmbedImages"/> to override the method of which external images should be embedded.</param>
		/// <returns>an array of EmbeddedObject 's that were automatically embedded.</returns>
		public EmbeddedObject [] AppendBodyFromUrl(string url, bool followRedirects, bool autoEmbedImages, string webPageCharSet, EmbedImageOption embedImageOption)
		{	
			BodyFormat = MailFormat.Html;
			HtmlUtility htmlUtility = new HtmlUtility();

			// When auto-embedding is off, the option is forced to None whatever the caller passed.
			if (autoEmbedImages == false)
				embedImageOption = EmbedImageOption.None;

			// A base tag is set on the downloaded HTML.
			htmlUtility.SetHtmlBaseTag = true;
			htmlUtility.FollowHttpRedirects = followRedirects;
			
			if (webPageCharSet != null)
				htmlUtility.CharSet = webPageCharSet;

			htmlUtility.EmbedImageOption = embedImageOption;

			htmlUtility.LoadUrl(url);
			htmlUtility.Render();

			string newBody = htmlUtility.RenderedHtmlContent;
			// The rendered HTML is appended to any existing body rather than replacing it.
			if (body == null)
				this.body = newBody;
			else
				body += newBody;

			this.urlContentBase = htmlUtility.UrlContentBase;

			// An empty array is returned instead of null, so callers can loop over the result
			// without checking.
			if (htmlUtility.EmbeddedImages != null)
				return htmlUtility.EmbeddedImages;
			else
				return new EmbeddedObject [] { };
		}
		#endregion

		#region AppendControlToBody method
		/// <summary>
		/// Appends the rendered control to the Html body of the message.
		/// </summary>
		/// <param name="control">A valid control to be appended to the Html body of the message.</param>
		/// <returns>True if the contents of the control were added to the Html body of the message; otherwise false.</returns>
		public bool AppendControlToBody (System.Web.UI.Control control)
		{
			if ( control == null )
				throw new ArgumentNullException ( "control", "control can not be null" );

			bool ret = false;

			string controlBody = ByteFormatter.ContentLoader.RenderControl (control);
			
			body += controlBody;
			// The field is set directly, so unlike the BodyFormat setter this does not refresh the
			// cached upper-case type.
			format = MailFormat.Html;
					
			ret = true;

			return ret;
		}

		/// <summary>
		/// Appends the rendered control to the Html body of the message.
		/// </summary>
		/// <remarks>
		/// This method exists in aspNetEmail because System.Web.Mail doesn't have the capability to replace a specified token in the message body with the rendered contents of the control.  This method is useful when a user selects an option, 
		/// and an ASP.NET message template (based on the selection) is generated.  For instance, if one selects "Ski" from a dropdownlist, a newsletter template may generate that can receive ongoings with placeholders 
		/// (like &#60;#region#&#62;) that can then be replaced with the rendered conotrols with this method.  Also, the method can be used for searching the entire message body and replacing the placeholder with 
		/// the output control in bulk.  (for example, when you have multiples &#60;#region#&#62;'s within the body contents, then each of those instances of &#60;#region#&#62; will be replaced with the rendered control).
		/// </remarks>
		/// <param name="control">A valid control to be appended to the Html body of the message.</param>
		/// <param name="placeHolder">The string placeHolder value to be replaced by the control.</param>
		/// <returns>True if the contents of the control were added to the Html body of the message; otherwise false.</returns>
		public bool AppendControlToBody (System.Web.UI.Control control, string placeHolder)
		{
			if (control == null)
				throw new ArgumentNullException ("control", "control can not be null");

			if (placeHolder == null || placeHolder.Length == 0)
				throw new ArgumentNullException ("placeHolder", "placeHolder can not be null or empty.");

			// With no body there is nothing to replace. The method returns false and leaves the
			// format unchanged.
			if (body == null)
				return false;

			format = MailFormat.Html;

			string controlBody = ByteFormatter.ContentLoader.RenderControl (control);
			// Every occurrence is replaced. The method returns true even when the placeholder does
			// not appear in the body.
			body = body.Replace(placeHolder, controlBody);
			
			return true;
		}
		#endregion

		#region internal properties

		/// <summary>
		/// True if the MimeBodyPart is a iCalendar object.
		/// </summary>
		internal bool HasCalendar()
		{
			if (calendar != null)
				return true;

			return false;
		}

		#endregion
		
		#region ToString method

		/// <summary>
		/// Converts the MimeBodyPart class to a message component which can be attached to the overall message or a multi/part message.
		/// </summary>
		/// <returns>A formatted message component.</returns>
		public override string ToString()
		{
			return this.ToString(null);
		}
		#endregion
		
		#region ToString(string parentCharSet) method

		/// <summary>
		/// Converts the MimeBodyPart class to a message component which can be attached to the overall message or a multi/part message.
		/// </summary>
		/// <param name="parentCharSet">The charset to use when this body part has no charset of its own.</param>
		/// <returns>A formatted message component.</returns>
		public string ToString (string parentCharSet)
		{	
			string tempHeader = string.Empty;

			// Write MIME part to string	
			StringBuilder sb = new StringBuilder();

			// Charset order: the part's own charset, then the parent's non-empty charset, then
			// us-ascii.
			string bodyCharSet = this.CharSet;

			if (bodyCharSet == null)
			{
				if (parentCharSet != null && parentCharSet.Length > 0)
				{
					bodyCharSet = parentCharSet;
				}
				else
				{
					// sets default
					bodyCharSet = "us-ascii";
				}
			}
					
			Encoding bodyCharSetEncoding = Encoding.Default;
 
			try 
			{
				// An unsupported name falls back to the platform default encoding for the byte
				// conversion, but the header still names the requested charset.
				bodyCharSetEncoding = Encoding.GetEncoding(bodyCharSet);
			}
			catch 
			{
				// this can happen if the encoding is not supported.
				bodyCharSetEncoding = Encoding.Default;
			}


			// Main Content-Type	
			if (ContentType != null && ContentType.Length > 0)
			{	
				tempHeader = ConfigStrings.Text11 + " " + ContentType + ";" + ConfigStrings.LineBreak;
			}
			else
			{
				tempHeader = "Content-Type: " + ByteFormatter.MailFormatToMessageType(this.BodyFormat) + ";" + ConfigStrings.LineBreak;
			}

			// The header names the part's own charset when it is non-empty, otherwise the resolved
			// charset.
			if (this.CharSet != null && this.CharSet.Length > 0)
			{
				tempHeader = tempHeader + ConfigStrings.Text19 + ConfigStrings.Text07 + @"=""" + this.CharSet + @"""";
			}
			else
			{
				tempHeader = tempHeader + ConfigStrings.Text19 + ConfigStrings.Text07 + @"=""" + bodyCharSet + @"""";
			}

			tempHeader += ConfigStrings.LineBreak;
			sb.Append(tempHeader);

			if (UrlContentBase != null && UrlContentBase.Trim().Length > 0)
			{
				string urlContentBase = this.UrlContentBase.Trim();
                urlContentBase = ByteFormatter.FoldHeader(urlContentBase, 14);
                sb.Append("Content-Base: " + this.UrlContentBase.Trim() + "\r\n");
			}
			
			// The trimmed location is parsed before it is written as a header.
			if (ContentLocation != null && ContentLocation.Trim().Length > 0)
			{
				string contentLocation = this.ContentLocation.Trim();
                contentLocation = ByteFormatter.FoldHeader(contentLocation, 16);
                sb.Append("Content-Location: " + contentLocation + "\r\n");
			}

			// Alternate MIME Headers
			AppendHeaders (headers, sb);

			// Calendar headers follow the part's headers. The body is overwritten with the
			// calendar text every time the part is rendered.
			if (this.calendar != null)
			{
				AppendHeaders(this.calendar.Headers, sb);
				body = this.calendar.ToString();
			}

			// Auto mode writes no transfer-encoding header for Bit7. The explicit branch below
			// always writes one.
			if (!encodingSpecified) //autoencoding mode
			{
				if (contentTransferEncoding != MailEncoding.Bit7)
					sb.Append(ByteFormatter.GetTransferEncodingHeader(contentTransferEncoding));
				
		
				if (body != null && body.Length > 0)
				{
					// Quoted-Printable or Base64 or UUEncode has to be wrapped appropriately.
					if (contentTransferEncoding == MailEncoding.QuotedPrintable || contentTransferEncoding == MailEncoding.QuotedPrintableRelaxed || contentTransferEncoding == MailEncoding.QuotedPrintableMinimal)
					{
						// Quoted-printable lines wrap at wordWrapLen when it is positive,
						// otherwise at 72.
						if (wordWrapLen > 0)
							sb.Append(ConfigStrings.LineBreak + ByteFormatter.EncodeQuotedPrintable(body, bodyCharSetEncoding, wordWrapLen, contentTransferEncoding) + ConfigStrings.LineBreak);
						else
							sb.Append(ConfigStrings.LineBreak + ByteFormatter.EncodeQuotedPrintable(body, bodyCharSetEncoding, 72, contentTransferEncoding) + ConfigStrings.LineBreak);
					}
					else if (wordWrapLen > 0 || this.WordWrapLen > 0) // WordWrapLen is specific to the MimeBodyPart only
					{
						// if the user has set the WordWrapLen property, do not default to the 78

						int wrap_length = wordWrapLen;
						
						if (wrap_length <= 0)
							wrap_length = this.wordWrapLen;

						sb.Append(ConfigStrings.LineBreak + EmailMessage.WrapLines(body, wrap_length) + ConfigStrings.LineBreak);
					}
					else
						sb.Append(ConfigStrings.LineBreak + body + ConfigStrings.LineBreak);
				}
			}
			else 
			{
				// Explicit mode always writes the transfer-encoding header, including for Bit7.
				sb.Append(ByteFormatter.GetTransferEncodingHeader(this.ContentTransferEncoding));

				if (body != null && body.Length > 0)
				{
					// Quoted-Printable or Base64 or UUEncode has to be wrapped appropriately.
					if (this.ContentTransferEncoding == MailEncoding.QuotedPrintable || this.ContentTransferEncoding == MailEncoding.QuotedPrintableRelaxed || this.ContentTransferEncoding == MailEncoding.QuotedPrintableMinimal)
					{
						if (wordWrapLen > 0)
							sb.Append(ConfigStrings.LineBreak + ByteFormatter.EncodeQuotedPrintable(body, bodyCharSetEncoding, wordWrapLen, this.ContentTransferEncoding) + ConfigStrings.LineBreak);
						else
							sb.Append(ConfigStrings.LineBreak + ByteFormatter.EncodeQuotedPrintable(body, bodyCharSetEncoding, 72, this.ContentTransferEncoding) + ConfigStrings.LineBreak);
					}
					else if (wordWrapLen > 0 || this.WordWrapLen > 0) // WordWrapLen is specific to the MimeBodyPart only
					{
						// if the user has set the WordWrapLen property, do not default to the 78

						int wrap_length = wordWrapLen;
						
						if (wrap_length <= 0)
							wrap_length = this.wordWrapLen;

						sb.Append(ConfigStrings.LineBreak + EmailMessage.WrapLines(body, wrap_length) + ConfigStrings.LineBreak);
					}
					else
						sb.Append(ConfigStrings.LineBreak + body + ConfigStrings.LineBreak);
				}
			}
			

			return sb.ToString();
		}

		private void AppendHeaders (NameValueCollection headers, StringBuilder sb)
		{
			if (headers == null)
				return;

			if (headers.Count == 0)
				return;

			for (int i=0; i < headers.Count; i++)
			{
				// Access is by index, so a key holding several values is written once, with its
				// values joined by commas as NameValueCollection returns them.
				sb.AppendFormat("{0}: {1}\r\n", headers.Keys[i], headers[i]);
			}
		}
		#endregion
		
		#region private methods
		#region InitMimeBodyPart, InitMimeBodyPart methods
		// utility function called by constructors
		private void InitMimeBodyPart()
		{
			// Ensures the shared helper is initialised before any part is built, since formatting
			// the type below relies on ByteFormatter.
			Bootstrapper.EnsureSmtpMailProperties(ref EmailMessage.SharedMimeHelper);

			// Defaults to text
			formatForUpperCaseContentType = ByteFormatter.MailFormatToMessageType(format).ToUpper(CultureInfo.CurrentCulture);
		}
		#endregion
		#endregion
	}
}

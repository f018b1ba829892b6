using System;
using System.IO;
using System.Text;
using System.Net;
using System.Collections.Specialized;
using System.Globalization;
using aspNetEmailInternal;

namespace aspNetEmail
{
	/// <summary>
	/// Represents an embedded file of a MIME message.
	/// </summary>
	/// <remarks>
	/// <para>An embedded object is used to send an embedded file within a <see cref="EmailMessage"/>.  An embedded object must be 
	/// added to the EmailMessage's <see cref="EmailMessage.EmbeddedObjects"/> collection.</para>
	/// </remarks>
	[Serializable]
	[System.CLSCompliant(true)]
	public class EmbeddedObject
	{
		#region private and internal instance variables

		/// <summary>
		/// Base64 is the default because every loader in this class stores Contents as base64 text.
		/// </summary>
		private MailEncoding contentTransferEncoding = MailEncoding.Base64;
		private string contentDescription = null;
		private string contentID = null;
		private string contents = null;
		private string contentLocation = null;
		/// <summary>
		/// Starts empty in the default constructor and is set only by the four-argument
		/// constructor, so later changes to ContentLocation do not reach it.
		/// </summary>
		internal string contentLocationRaw;
		internal EmbedItem internalContext;
		private string contentType = null;
		private string filePath = null;
		private string name = null;
		private string charSet;
		private string contentDisposition;
		private NameValueCollection headers;
		private string fileName;

		#endregion

		#region public properties

		/// <summary>
		/// A MIME charset parameter.  The CharSet is used when rendering the embedded file.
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
			}
		}

		/// <summary>
		/// The contents of the Content-Description header.
		/// </summary>
		public string ContentDescription
		{
			get 
			{
				return contentDescription;
			}
			set
			{
				contentDescription = value;
			}		
		}

		/// <summary>
		/// The contents of the Content-Disposition header.
		/// </summary>
		public string ContentDisposition
		{
			get 
			{
				return contentDisposition;
			}
			set
			{
				contentDisposition = value;
			}
		}
		
		/// <summary>
		/// A collection of raw headers.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore()]
		public NameValueCollection Headers
		{
			get 
			{
				return headers;
			}
			set
			{
				headers = value;
			}
		}

		/// <summary>
		/// The filename of the embedded file.  This parameter may or may not be used depending on the message mode.
		/// </summary>
		public string FileName
		{
			get 
			{
				return fileName;
			}
			set
			{
				fileName = value;
			}
		}

		/// <summary>
		/// The contents of the Content-ID header. This is typically a unique identifier and is used to refer to the object within a related message part.
		/// </summary>
		public string ContentID
		{
			get 
			{
				return contentID;
			}
			set
			{
				contentID = value;
			}
		}

		/// <summary>
		/// The contents of the embedded file.
		/// </summary>
		public string Contents
		{
			get 
			{
				return contents; 
			}
			set
			{
				contents = value;
			}
		}

		/// <summary>
		/// The contents of the Content-Location header.  This is typically the URI of the object.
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
		/// The contents of the Content-Transfer-Encoding header.
		/// </summary>
		public MailEncoding ContentTransferEncoding
		{
			get 
			{
				return contentTransferEncoding;
			}
			set
			{
				contentTransferEncoding = value;
			}
		}

		/// <summary>
		/// The contents of the Content-Type header.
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
			}
		}

		/// <summary>
		/// The path of the embedded file.  This can be a relative, absolute or UNC path.
		/// </summary>
		public string FilePath
		{
			get 
			{
				return filePath;
			}
			set
			{
				filePath = value; 
			}
		}

		/// <summary>
		/// A name that can be used to identify the EmbeddedObject.  
		/// </summary>
		public string Name
		{
			get 
			{
				return name;
			}
			set
			{
				name = value; 
			}
		}

		#endregion

		#region Constructors
		/// <summary>
		/// Creates an instance of the EmbeddedObject class.
		/// </summary>
		public EmbeddedObject()
		{this.contentLocationRaw = string.Empty;
		} 
				
		/// <summary>
		/// Creates an instance of the EmbeddedObject class.
		/// </summary>
		public EmbeddedObject (string Name, byte[] binaryData, string ContentLocation, string ContentType) : this ()
		{
			// Each null argument leaves its default. The chained default constructor has already
			// set contentLocationRaw to empty.
			if (Name != null)
				name = Name;

			// The bytes are stored as base64 text, which matches the Base64 transfer encoding this
			// object starts with.
			if (binaryData != null)
				contents = ByteFormatter.EncodeBase64(binaryData);

			if (ContentLocation != null)
			{
				this.contentLocation = ContentLocation;
				this.contentLocationRaw = ContentLocation;
			}

			if (ContentType != null)
				this.contentType = ContentType;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Adds a header to the collecion of alternate headers for the embedded file.
		/// </summary>
		/// <param name="name">The name of the header to add.</param>
		/// <param name="value">The value of the header.</param>
		public void AddHeader(string name, string value)
		{
			// A null name is ignored and a null value is stored as empty. Setting an existing name
			// replaces its value rather than adding a second one.
			if (name == null)
				return;

			if (value == null)
				value = string.Empty;

			if (headers == null)
				headers = new NameValueCollection();

			headers[name] = value;
		}

		/// <summary>
		/// Loads the contents of the file to be embedded.
		/// </summary>
		/// <param name="path">A local directory, UNC or HTTP patch.</param>
		/// <param name="setContentType">When true, Mime.Type uses the file extension to set the content-type property.</param>
		public void Load(string path, bool setContentType)
		{
			// A whitespace-only path is rejected along with null and empty.
			if (path == null || path.Trim().Length == 0)
				throw new ArgumentNullException("path", "A valid path was not specified.  The path you specified is either null or empty.");

			byte[] data = new byte[0];
			string fileName = string.Empty;
			string ex = string.Empty;

			if (path.ToLower().StartsWith("www."))
			{
				path = "http://" + path;
			}
			// The prefix test is on "http", so "https" addresses also go to the HTTP loader.
			if (path.ToLower(CultureInfo.CurrentCulture).StartsWith("http"))
			{
				data = ByteFormatter.ContentLoader.GetHttpResponse(path, out fileName);
			}
			else
			{
				// Only local paths give an extension here. For HTTP, ex stays empty and is worked
				// out later from the file name the loader returns.
				FileInfo fi = new FileInfo(path);
				fileName = fi.Name;
				ex = fi.Extension;
				
				data = ByteFormatter.GetFileContent(path);
				

			}
			// Empty or null data leaves the previous Contents untouched. The transfer encoding is
			// never changed here, unlike in the byte-array overload.
			if (data != null && data.Length > 0)
			{
				this.Contents = ByteFormatter.EncodeBase64(data);
			}
			if (setContentType)
			{
				// HTTP case: the extension comes from the returned file name, e.g. "logo.png"
				// gives ".png".
				if (ex.Length == 0)
				{
					FileInfo fi = new FileInfo(fileName);
					ex = fi.Extension;

				}
				
				string type = ByteFormatter.GetMimeType(ex);

				this.ContentType = type;
			}
		}	

		/// <summary>
		/// Loads the EmbeddedObject with <param name="data"/> byte array of data and Content-Type specified in <param name="contentType"/>.
		/// </summary>
		/// <param name="data">A bye array of data.</param>
		/// <param name="contentType">The content-type or mime type of the binary data.</param>
		public void Load (byte[] data, string contentType)
		{
			// Null or empty data keeps the old Contents, but the content type is always
			// overwritten, even with null.
			if (data != null && data.Length > 0 )
			{
				this.Contents = ByteFormatter.EncodeBase64(data);
				this.ContentTransferEncoding = MailEncoding.Base64;
			}

			this.ContentType = contentType;
		}
		#endregion

		#region ToString method
		/// <summary>
		/// Renders the contents of the embedded object for including into a MIME message part.
		/// </summary>
		/// <returns>A string containing that embedded object in raw format.</returns>
		public override string ToString() 
		{
			StringBuilder sb = new StringBuilder();

			// Header order: Content-Type with its name and charset parameters, transfer encoding,
			// Content-Id, Content-Description, location, disposition, then raw headers.
			string contentInfoHeader = "Content-Type: " + contentType + ";";
			
			if (name != null)
				contentInfoHeader += ConfigStrings.LineBreak + ConfigStrings.Text19 + "name=\"" + name + "\"";
	
			if (charSet != null)
			{
				// After a name parameter the header no longer ends in ";", so one is added. With
				// no name it already ends in ";" from the first line, so no second ";" is added.
				if (!contentInfoHeader.EndsWith(";"))
					contentInfoHeader += ";";

				contentInfoHeader += ConfigStrings.LineBreak + ConfigStrings.Text19 + "charset=" + charSet.Trim();
			}
			
			sb.Append(contentInfoHeader);

			sb.Append(ConfigStrings.LineBreak + ByteFormatter.GetTransferEncodingHeader(contentTransferEncoding));

			if (contentID != null && contentID.Length > 0)
			{
				sb.Append("Content-Id: <" + contentID + ">");
				sb.Append(ConfigStrings.LineBreak);
			}

			if (contentDescription != null && contentDescription.Length > 0)
			{
				sb.Append("Content-Description: " + contentDescription);
				sb.Append(ConfigStrings.LineBreak);
			}

			if (contentLocation != null && contentLocation.Length > 0)
			{
				sb.Append(ConfigStrings.Text09 + " " + contentLocation);
				sb.Append(ConfigStrings.LineBreak);
			}
			
			if (contentDisposition != null && contentDisposition.Length > 0)
			{
				sb.Append(ConfigStrings.Text08 + " " + contentDisposition);
				
				// The filename parameter is written only inside a disposition header. A FileName
				// without a ContentDisposition is not written.
				if (fileName != null && fileName.Length > 0)
				{
					sb.Append("; filename=\"" + fileName + "\"");
				}
				
				sb.Append(ConfigStrings.LineBreak);
			}

			// Append MIME Headers
			if (headers != null && headers.Count > 0)
			{
				// Raw headers are written after the built-in ones. A key that matches a built-in
				// header is written a second time.
				foreach(string key in headers)
				{
					sb.Append(key + ": " + headers[key] + ConfigStrings.LineBreak);
				}
			}
			// This line separates the headers from the contents. Null contents append nothing.
			sb.Append(ConfigStrings.LineBreak);
			sb.Append(contents);

			return sb.ToString();
		}
		#endregion		

		#region Internal Methods
		/// <summary>
		/// True only for image types, compared after trimming and lowercasing, e.g. " IMAGE/PNG"
		/// gives true.
		/// </summary>
		internal bool MatchesContentTypePrefix()
		{
			string ct = this.ContentType;
			if (ct == null)
				return false;

			ct = ct.Trim().ToLower();
			if (ct.StartsWith("image/"))
				return true;

			return false;
		}

		internal MimeBodyPart ToMimeBodyPart ()
		{
			MimeBodyPart body = new MimeBodyPart();

			// Set the content-type of the body part.
			try
			{ 
				// Falls back to the platform default charset's web name. Any exception from the
				// charset setter is swallowed, leaving the part's charset unset.
				if (charSet != null)
					body.CharSet = charSet;
				else
					body.CharSet = Encoding.Default.WebName;
			}
			catch {}

			if (contentType != null && contentType.Length > 0)
			{
				// The type is lowercased, and only the exact value "text/html" switches to Html. A
				// type that carries parameters stays in the default format.
				string s = contentType.ToLower();
				body.ContentType = s;

				if (s == "text/html")
					body.BodyFormat = MailFormat.Html;
			}
			//otherwise use default content-type

			if (contentLocation != null && contentLocation.Length > 0)
				body.ContentLocation = contentLocation;

			MailEncoding encoding = this.contentTransferEncoding;

			// encode the body depending on encoding
			body.Body = contents;
			// NullEncoding copies the contents as they are and leaves the part's own encoding in
			// place. Otherwise the explicit encoding is set after the charset, so it overrides any
			// automatic switch made by the charset setter.
			if (encoding != MailEncoding.NullEncoding)
			{
				body.ContentTransferEncoding = encoding;

				// Base64 contents are already encoded and pass through unchanged. Quoted-printable
				// variants are encoded here, and any other encoding passes the text raw.
				if (encoding != MailEncoding.Base64)
					if (contents != null)
						body.Body = ((((((encoding == MailEncoding.QuotedPrintable) || (encoding == MailEncoding.QuotedPrintableMinimal)) || (encoding == MailEncoding.QuotedPrintableRelaxed)))) ? AddressParser2.QuotedPrintableEncode(contents) : contents);
			}

			return body;
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Loads an embedded object from a specified url.
		/// </summary>
		/// <param name="contentId">The content-id of the embedded object.</param>
		/// <param name="url">The url to load.</param>
		/// <returns></returns>
		public static EmbeddedObject ParseUrl(string contentId, string url)
		{
			if (contentId == null || contentId.Length == 0)
				throw new ArgumentNullException("contentId", "contentId can not be null or empty.");

			if (url == null || url.Length == 0)
				throw new ArgumentNullException("url", "url can not be null or empty.");

			WebClient wc = new WebClient();
			byte[] data = wc.DownloadData(url);
			string contents = ByteFormatter.EncodeBase64(data);

			// A missing or blank response Content-Type falls back to a preset type.
			string contentType = wc.ResponseHeaders["Content-Type"];
			if (contentType == null || contentType.Trim().Length == 0)
				contentType = ConfigStrings.Text04;

			// The name is the last path segment, e.g. "/img/logo.png" gives "logo.png". A path of
			// "/" stays "/".
			Uri uri = new Uri (url);
			string name = uri.AbsolutePath;
			
			//Trim any directory information
			if (name.IndexOf ("/") > -1 && name.Length > 1)
				name = name.Substring (name.LastIndexOf ("/") + 1);
			
			EmbeddedObject eo = new EmbeddedObject();
			eo.ContentID = contentId;
			eo.Contents = contents;
			eo.ContentTransferEncoding = MailEncoding.Base64;
			eo.ContentType = contentType;
			eo.Name = name;

			return eo;
		}

		/// <summary>
		/// Loads an embedded object from a specified filepath.
		/// </summary>
		/// <param name="contentId">The content-id of the embedded object.</param>
		/// <param name="path">The path to load.</param>
		/// <returns></returns>
		public static EmbeddedObject ParseFile(string contentId, string path)
		{
			if (contentId == null || contentId.Length == 0)
				throw new ArgumentNullException("contentId", "contentId can not be null or empty.");

			if (path == null || path.Length == 0)
				throw new ArgumentNullException("path", "path can not be null or empty.");

			// Unlike Load, the content type is always derived from the file extension.
			FileInfo fi = new FileInfo(path);
			
			string fileName = fi.Name;
			string ex = fi.Extension;
			
			// The whole file is read into memory and stored as base64, so large files double in
			// memory as text.
			byte[] data = ByteFormatter.GetFileContent(path);
			string contents = ByteFormatter.EncodeBase64(data);
			
			string type = ByteFormatter.GetMimeType(ex);

			EmbeddedObject eo = new EmbeddedObject();
			eo.ContentID = contentId;
			eo.Contents = contents;
			eo.ContentTransferEncoding = MailEncoding.Base64;
			eo.ContentType = type;
			eo.Name = fileName;


			return eo;
		}
		#endregion
		
	}
}

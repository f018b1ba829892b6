using System;
using System.Collections.Specialized;
using System.IO;
using System.Net.Mime;
using System.Text;
using System.Xml.Serialization;

using aspNetEmailInternal;

namespace aspNetEmail
{
	/// <summary>
	/// A file, text or stream carried by a message as its own MIME part.
	/// </summary>
	[Serializable]
	public class Attachment
	{
		#region Constructors

		/// <summary>
		/// An empty attachment, base64 encoded.
		/// </summary>
		public Attachment() { }

		/// <summary>
		/// Loads the file, as LoadFromFile does.
		/// </summary>
		public Attachment(string filePathAndName)
		{
			LoadFromFile(filePathAndName);
		}

		/// <summary>
		/// An attachment whose file is named, per merged row, by the merge field text.
		/// </summary>
		public Attachment(string mailMergePath, AttachmentMMBehavior mailMergeBehavior)
		{
			zg = mailMergePath;
			mergeBehavior = mailMergeBehavior;
		}

		#endregion

		#region Properties

		internal string zg;
		internal string MailMergePath { get { return zg; } }
		internal AttachmentMMBehavior mergeBehavior;

		/// <summary>The name parameter of the Content-Type header.</summary>
		public string Name { get { return name; } set { name = value; } }
		/// <summary>The filename parameter of the Content-Disposition header.</summary>
		public string FileName { get { return fileName; } set { fileName = value; } }
		/// <summary>The MIME type; when null it comes from the file name's extension.</summary>
		public string ContentType { get { return contentType; } set { contentType = value; } }
		/// <summary>Attachment or inline.</summary>
		public string ContentDisposition { get { return contentDisposition; } set { contentDisposition = value; } }
		/// <summary>The encoding of the part's body.</summary>
		public MailEncoding ContentTransferEncoding { get { return contentTransferEncoding; } set { contentTransferEncoding = value; } }
		/// <summary>The binary body.</summary>
		public byte[] Data { get { return data; } set { data = value; } }
		/// <summary>The text body, used when Data is null.</summary>
		public string Contents { get { return contents; } set { contents = value; } }
		/// <summary>A file read when the message is written.</summary>
		public string SourceFileSystemPath { get { return sourceFileSystemPath; } set { sourceFileSystemPath = value; } }
		/// <summary>A stream read when the message is written.</summary>
		[XmlIgnore]
		public Stream SourceStream { get { return sourceStream; } set { sourceStream = value; } }

		#endregion

		#region Private variables

		private string name;
		private string fileName;
		private string contentType;
		private string contentDisposition = StringDecoder.Decode("ᓊᓝᓝᓊᓌᓑᓖᓎᓗᓝ");
		private MailEncoding contentTransferEncoding = MailEncoding.Base64;
		private byte[] data;
		private string contents;
		private string sourceFileSystemPath;
		[NonSerialized]
		private Stream sourceStream;
		private NameValueCollection headers;

		#endregion

		#region Methods

		/// <summary>
		/// Adds the path of every file in the folder and its sub-folders.
		/// </summary>
		internal static void AddFilesRecursive(string directoryPath, StringCollection sc)
		{
			sc.AddRange(Directory.GetFiles(directoryPath, "*", SearchOption.AllDirectories));
		}

		/// <summary>
		/// A text attachment holding the exception; a null exception gives empty contents.
		/// </summary>
		public static Attachment CreateFromException(Exception ex)
		{
			Attachment att = new Attachment();
			att.Name = att.FileName = "Exception.txt";
			att.Contents = ex == null ? string.Empty : ex.ToString();
			return att;
		}

		/// <summary>
		/// A stream over the in-memory Data, or null when there is none.
		/// </summary>
		public Stream GetContentStream()
		{
			return data == null ? null : new MemoryStream(data, false);
		}


		/// <summary>
		/// Reads the file into Data; Name, FileName and ContentType follow the file.
		/// </summary>
		public void LoadFromFile(string path)
		{
			FileInfo fi = new FileInfo(path);
			data = ByteFormatter.GetFileContent(path);
			name = fileName = fi.Name;
			contentType = ByteFormatter.GetMimeType(fi.Extension);
		}

		/// <summary>
		/// Writes the part headers and the encoded body, after the boundary line.
		/// </summary>
		internal void WriteTo(EmailMessage msg, MessageBodyWriter tw)
		{
			// A file source names the part when no name was given.
			string n = name == null && sourceFileSystemPath != null ? Path.GetFileName(sourceFileSystemPath) : name;
			string fn = fileName == null ? n : fileName;
			string type = contentType == null ? ByteFormatter.ForExtension(fn) : contentType;

			StringBuilder sb = new StringBuilder(StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒽᓢᓙᓎᒣᒉ") + type + ";");
			if (n != null)
				sb.Append(ConfigStrings.LineBreak + ConfigStrings.Text19 + "name=\"" + n + "\"");
			// Text contents are written in the message charset, so that charset is named.
			if (data == null && contents != null && msg.CharSet != null)
				sb.Append((n != null ? ";" : string.Empty) + ConfigStrings.LineBreak + ConfigStrings.Text19 + "charset=" + msg.CharSet.Trim());
			sb.Append(ConfigStrings.LineBreak + ByteFormatter.GetTransferEncodingHeader(contentTransferEncoding));
			if (contentDisposition != null && contentDisposition.Length > 0)
			{
				sb.Append(ConfigStrings.Text08 + " " + contentDisposition);
				if (fn != null && fn.Length > 0)
					sb.Append("; filename=\"" + fn + "\"");
				sb.Append(ConfigStrings.LineBreak);
			}
			if (headers != null)
			{
				foreach (string key in headers)
					sb.Append(key + ": " + headers[key] + ConfigStrings.LineBreak);
			}
			sb.Append(ConfigStrings.LineBreak);
			tw.Append(sb.ToString());

			// Body source: Data, then Contents, then the source file, then the source stream.
			byte[] bytes = data;
			if (bytes == null && contents != null)
			{
				Encoding enc = Encoding.Default;
				try { enc = Encoding.GetEncoding(msg.CharSet); } catch { }
				bytes = enc.GetBytes(contents);
			}
			if (bytes == null && sourceFileSystemPath != null)
				bytes = ByteFormatter.GetFileContent(sourceFileSystemPath);
			if (bytes == null && sourceStream != null)
			{
				MemoryStream ms = new MemoryStream();
				if (sourceStream.CanSeek)
					sourceStream.Position = 0;
				sourceStream.CopyTo(ms);
				bytes = ms.ToArray();
			}
			tw.Append(EmailMessage.Encode(bytes, msg.CharSet, contentTransferEncoding));
		}

		/// <summary>
		/// Null without an explicit content type, else a disposition carrying the file name.
		/// </summary>
		public ContentDisposition GetContentType()
		{
			if (contentType == null)
				return null;
			ContentDisposition cd = new ContentDisposition();
			cd.FileName = fileName;
			return cd;
		}

		/// <summary>
		/// Turns an inline HTML attachment into an HTML body part; Data goes as base64.
		/// </summary>
		internal MimeBodyPart GetMimeBodyPart()
		{
			MimeBodyPart body = new MimeBodyPart();
			body.CharSet = Encoding.Default.WebName;
			body.ContentType = contentType;
			body.BodyFormat = MailFormat.Html;
			if (headers != null)
				body.ContentLocation = headers[ConfigStrings.Text09.TrimEnd(':')];
			body.Body = contents;
			if (data != null)
			{
				body.Body = ByteFormatter.EncodeBase64(data);
				body.ContentTransferEncoding = MailEncoding.Base64;
			}
			return body;
		}

		/// <summary>
		/// Adds a header written after the part's own; a name given again replaces its value.
		/// </summary>
		public void AddHeader(string name, string value)
		{
			if (name == null)
				return;
			if (headers == null)
				headers = new NameValueCollection();
			headers[name] = value == null ? string.Empty : value;
		}

		#endregion
	}
}

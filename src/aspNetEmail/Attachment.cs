using System;
using System.Collections.Specialized;
using System.IO;
using System.Net.Mime;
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
		public Attachment() { }
		public Attachment(string filePathAndName) { throw new NotImplementedException(); }
		public Attachment(string mailMergePath, AttachmentMMBehavior mailMergeBehavior)
		{
			zg = mailMergePath;
			mergeBehavior = mailMergeBehavior;
		}

		internal string zg;
		internal string mergeField { get { return zg; } }
		internal string AttachmentFile { get { return zg; } }
		internal AttachmentMMBehavior mergeBehavior;

		public string Name { get { return name; } set { name = value; } }
		public string FileName { get { return fileName; } set { fileName = value; } }
		public string ContentType { get { return contentType; } set { contentType = value; } }
		public string ContentDisposition { get { return contentDisposition; } set { contentDisposition = value; } }
		public MailEncoding ContentTransferEncoding { get { return contentTransferEncoding; } set { contentTransferEncoding = value; } }
		public byte[] Data { get { return data; } set { data = value; } }
		public string Contents { get { return contents; } set { contents = value; } }
		public string SourceFileSystemPath { get { return sourceFileSystemPath; } set { sourceFileSystemPath = value; } }
		[XmlIgnore]
		public Stream SourceStream { get { return sourceStream; } set { sourceStream = value; } }

		private string name;
		private string fileName;
		private string contentType;
		private string contentDisposition = "attachment";
		private MailEncoding contentTransferEncoding = MailEncoding.Base64;
		private byte[] data;
		private string contents;
		private string sourceFileSystemPath;
		[NonSerialized]
		private Stream sourceStream;
		private NameValueCollection headers;

		internal static void ᐌ(string directoryPath, StringCollection sc) { throw new NotImplementedException(); }
		public static Attachment CreateFromException(Exception ex) { throw new NotImplementedException(); }
		public Stream GetContentStream() { throw new NotImplementedException(); }
		internal Stream ᐁ() { return GetContentStream(); }
		public void LoadFromFile(string path) { throw new NotImplementedException(); }
		internal void WriteTo(EmailMessage msg, MessageBodyWriter tw) { throw new NotImplementedException(); }
		public ContentDisposition GetContentType() { throw new NotImplementedException(); }
		internal MimeBodyPart GetMimeBodyPart() { throw new NotImplementedException(); }
		public void AddHeader(string name, string value)
		{
			if (name == null)
				return;
			if (headers == null)
				headers = new NameValueCollection();
			headers[name] = value == null ? string.Empty : value;
		}
	}
}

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
		public Attachment() { throw new NotImplementedException(); }
		public Attachment(string filePathAndName) { throw new NotImplementedException(); }
		public Attachment(string mailMergePath, AttachmentMMBehavior mailMergeBehavior) { throw new NotImplementedException(); }

		internal string zg;
		internal string mergeField { get { return zg; } }
		internal string AttachmentFile { get { return zg; } }
		internal AttachmentMMBehavior mergeBehavior;

		public string Name { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public string FileName { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public string ContentType { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public string ContentDisposition { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public MailEncoding ContentTransferEncoding { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public byte[] Data { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public string Contents { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public string SourceFileSystemPath { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		[XmlIgnore]
		public Stream SourceStream { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

		internal static void ᐌ(string directoryPath, StringCollection sc) { throw new NotImplementedException(); }
		public static Attachment CreateFromException(Exception ex) { throw new NotImplementedException(); }
		public Stream GetContentStream() { throw new NotImplementedException(); }
		internal Stream ᐁ() { return GetContentStream(); }
		public void LoadFromFile(string path) { throw new NotImplementedException(); }
		internal void WriteTo(EmailMessage msg, MessageBodyWriter tw) { throw new NotImplementedException(); }
		public ContentDisposition GetContentType() { throw new NotImplementedException(); }
		internal MimeBodyPart GetMimeBodyPart() { throw new NotImplementedException(); }
		public void AddHeader(string name, string value) { throw new NotImplementedException(); }
	}
}

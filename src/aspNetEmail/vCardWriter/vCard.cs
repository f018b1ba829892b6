using System;

namespace aspNetEmail.vCardWriter
{
	/// <summary>
	/// A vCard that a message carries as a text/x-vcard attachment.
	/// </summary>
	public class vCard
	{
		public vCard() { }

		/// <summary>
		/// The card as an attachment that ClearvCard finds by its .vcf file name.
		/// </summary>
		public Attachment ToAttachment()
		{
			Attachment att = new Attachment();
			att.Name = att.FileName = "vCard.vcf";
			att.ContentType = "text/x-vcard";
			att.Contents = "BEGIN:VCARD\r\nVERSION:2.1\r\nN:\r\nEND:VCARD\r\n";
			return att;
		}
	}
}

using System;

namespace aspNetEmail
{
	/// <summary>
	/// What to do with the message when an attachment cannot be handled.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public enum AttachmentMMBehavior
	{
		ThrowException = 1,
		SendWithoutAttachment = 2,
		DoNotSend = 3
	}


	/// <summary>RFC 2822 priority settings.</summary>
	[Serializable]
	[CLSCompliant(true)]
	public enum MailPriority
	{
		/// <summary>Do not send a priority field.</summary>
		None = 0,
		/// <summary>Recipient will receive the email message with a high priority.</summary>
		High = 1,
		/// <summary>Recipient will receive the email message normal handling.</summary>
		Normal = 3,
		/// <summary>Recipient will receive the email message with a low priority.</summary>
		Low = 5
	}


	/// <summary>RFC 2822 formatting types. Allows the email message to send the message as either 
	/// text only or HTML format.</summary>
	[Serializable]
	[CLSCompliant(true)]
	public enum MailFormat
	{
		/// <summary>Plain text format.</summary>
		Text = 0,
		/// <summary>HTML format.</summary>
		Html = 1
	}


	/// <summary>MIME body encodings (content encoding header fields). Specifies
	/// encoding for the email data and encodings for embedded attachment
	/// objects.</summary>
	[Serializable]
	[CLSCompliant(true)]
	public enum MailEncoding
	{
		/// <summary>Performs base64 encode of the data.</summary>
		Base64 = 1,
		/// <summary>Presumes that the data stream meets 7 bit restrictions.</summary>
		Bit7 = 2,
		/// <summary>Presumes that the data stream meets 8 bit restrictions.</summary>
		Bit8 = 3,
		/// <summary>Performs quoted-printable encode of the data.</summary>
		QuotedPrintable = 4,
		/// <summary>Presumes that the data stream meets binary restrictions.</summary>
		Binary = 5,
		/// <summary>Performs X-Token encoding of the data.</summary>
		XToken = 6,
		/// <summary>Message body has no encoding (RFC 2045, Section 6.3).</summary>
		NullEncoding = 7,
		/// <summary>Performs quoted-printable encoding of the data using relaxed 
		/// line length rules.</summary>
		QuotedPrintableRelaxed = 8,
		/// <summary>Performs quoted-printable encoding of the data using minimal
		/// line length rules.</summary>
		QuotedPrintableMinimal = 16
	}


	/// <summary>RFC 2822 conforming sensitivity settings.</summary>
	[Serializable]
	[CLSCompliant(true)]
	public enum MailSensitivity
	{
		/// <summary>Send no sensitivity header field.</summary>
		None = 0,
		/// <summary>Normal message to the recipient.</summary>
		Normal = 1,
		/// <summary>Personal message to the recipient.</summary>
		Personal = 2,
		/// <summary>Private message to the recipient</summary>
		Private = 3,
		/// <summary>Confidential message to the recipient.</summary>
		CompanyConfidential = 4
	}

	/// <summary>What a scheduled merge does after a row.</summary>
	[Serializable]
	public enum MailMergeBehavior
	{
		Next
	}


	/// <summary>The folder layout a message file is written for.</summary>
	internal enum PickupFormat
	{
		MSPickup
	}
}

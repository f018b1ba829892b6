using System;

namespace aspNetEmail
{
	/// <summary>
	/// This object acts as a scheduling object used by the EmailMessage object.
	/// </summary>
	[Serializable]
	[System.CLSCompliant(true)]
	internal class Scheduler
	{
		// Storage Variables
		private DateTime m_SendDate = DateTime.MinValue;
		private string m_MailMergeSendField;
		private string m_MailMergeDateFormat;
		private System.IFormatProvider m_FormatProvider;
		private EmailMessage m_ParentMessage;
		private MailMergeBehavior m_MMBehavior = MailMergeBehavior.Next;

		/// <summary>
		/// Initializes a new instance of the Scheduler with specified values.
		/// </summary>
		/// <param name="message">The message this scheduler belongs to.</param>
		internal Scheduler(EmailMessage message)
		{
			this.m_ParentMessage = message;
		}

		/// <summary>
		/// Initializes a new instance of the Scheduler with specified values.
		/// </summary>
		/// <param name="message">The message this scheduler belongs to.</param>
		/// <param name="sendDate">The date the message is to be sent.</param>
		internal Scheduler(EmailMessage message, DateTime sendDate) : this(message)
		{
			this.m_SendDate = sendDate;
		}

		/// <summary>
		/// Gets or sets the MailMergeBehavior of the merge.
		/// </summary>
		internal MailMergeBehavior MMBehavior
		{
			get{return this.m_MMBehavior;}
			set{this.m_MMBehavior = value;}
		}
		/// <summary>
		/// Gets or sets the date this message is configured to be sent.
		/// </summary>
		internal DateTime SendDate
		{
			get{return this.m_SendDate;}
			set{this.m_SendDate = value;}
		}
		/// <summary>
		/// Gets or sets the field that will be read to determine the send time.
		/// </summary>
		internal string MailMergeSendField
		{
			get{return this.m_MailMergeSendField;}
			set{this.m_MailMergeSendField = value;}
		}
		/// <summary>
		/// Gets or sets the format we will use to convert what we read in the MailMergeSendField.
		/// </summary>
		internal string MailMergeDateFormat
		{
			get{return this.m_MailMergeDateFormat;}
			set{this.m_MailMergeDateFormat = value;}
		}
		/// <summary>
		/// Gets or sets the format provider we will use to process culture info for 
		/// MailMergeDateformat.
		/// </summary>
		internal System.IFormatProvider FormatProvider
		{
			get{return this.m_FormatProvider;}
			set{this.m_FormatProvider = value;}
		}
	}
}

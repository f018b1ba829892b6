using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;

using aspNetEmail;

namespace aspNetEmailInternal
{
	/// <summary>
	/// The row steps that the queue writers share for a mail merge: snapshot the message,
	/// restore it before each row, resolve the recipients of a row, and replace its tokens.
	/// </summary>
	internal class MailMergeProcessor
	{
		private NameValueCollection to, cc, bcc, xHeaders;
		private string fromAddress, fromName, replyTo, reversePath, subject, body, altText, messageId;
		private MailFormat bodyFormat;
		private ArrayList mimeParts;
		private Hashtable attachments = new Hashtable();

		/// <summary>
		/// Keeps the template values of the message that a row merge overwrites.
		/// </summary>
		internal void Snapshot(EmailMessage msg)
		{
			to = msg.GetToList();
			cc = msg.GetCcList();
			bcc = msg.GetBccList();
			xHeaders = msg.XHeaders;
			fromAddress = msg.FromAddress;
			fromName = msg.FromName;
			replyTo = msg.ReplyTo;
			reversePath = msg.ReversePath;
			subject = msg.Subject;
			body = msg.Body;
			altText = msg.AltText;
			bodyFormat = msg.BodyFormat;
			messageId = msg.MessageId;
			mimeParts = MessageUtilities.CloneArrayList(msg.MimeBodyParts);
			if (msg.Attachments != null)
			{
				foreach (object item in msg.Attachments)
				{
					Attachment attachment = item as Attachment;
					if (attachment != null) attachments[attachment] = new object[] { attachment.Contents, attachment.Data };
				}
			}
		}

		/// <summary>
		/// Writes fresh copies of the template values back, before each row and after the merge.
		/// </summary>
		internal EmailMessage Restore(EmailMessage msg)
		{
			msg.SetToList(Copy(to));
			msg.SetCcList(Copy(cc));
			msg.SetBccList(Copy(bcc));
			msg.XHeaders = Copy(xHeaders);
			msg.FromAddress = fromAddress;
			msg.FromName = fromName;
			msg.ReplyTo = replyTo;
			msg.ReversePath = reversePath;
			msg.Subject = subject;
			msg.Body = body;
			// Setting AltText switches the format to HTML, so the format is put back after it.
			msg.AltText = altText;
			msg.BodyFormat = bodyFormat;
			msg.MessageId = messageId;
			msg.MimeBodyParts = MessageUtilities.CloneArrayList(mimeParts);
			foreach (DictionaryEntry entry in attachments)
			{
				((Attachment) entry.Key).Contents = (string) ((object[]) entry.Value)[0];
				((Attachment) entry.Key).Data = (byte[]) ((object[]) entry.Value)[1];
			}
			return msg;
		}

		/// <summary>
		/// Puts the row's values in place of the merge fields of the recipients, the sender fields
		/// and the extra headers.
		/// </summary>
		internal EmailMessage ResolveRecipients(DataRow row, EmailMessage msg)
		{
			msg.SetToList(MessageUtilities.ResolveFieldValues(msg.GetToList(), row, msg));
			msg.SetCcList(MessageUtilities.ResolveFieldValues(msg.GetCcList(), row, msg));
			msg.SetBccList(MessageUtilities.ResolveFieldValues(msg.GetBccList(), row, msg));
			if (msg.XHeaders != null && msg.XHeaders.Count > 0)
			{
				msg.XHeaders = MessageUtilities.SubstituteMergeFields(msg.XHeaders, row, msg);
			}
			msg.FromAddress = Resolve(msg.FromAddress, row, msg);
			msg.FromName = Resolve(msg.FromName, row, msg);
			msg.ReplyTo = Resolve(msg.ReplyTo, row, msg);
			msg.ReversePath = Resolve(msg.ReversePath, row, msg);
			return msg;
		}

		/// <summary>
		/// Replaces the column tokens and loads the row's attachments; ok is false when the row
		/// must not be written.
		/// </summary>
		internal EmailMessage ReplaceTokens(ColumnReplacer columnReplacer, DataRow row, EmailMessage msg, out bool ok)
		{
			columnReplacer.ReplaceTokens(row, msg);
			ok = msg.HasFileAttachments() ? msg.LoadAttachmentData(row) : true;
			return msg;
		}

		private static NameValueCollection Copy(NameValueCollection values)
		{
			return values == null ? null : new NameValueCollection(values);
		}

		private static string Resolve(string value, DataRow row, EmailMessage msg)
		{
			return MessageUtilities.IsMergeField(value, msg) ? row[msg.ExtractBetweenDelimiters(value)].ToString() : value;
		}
	}
}

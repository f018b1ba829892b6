/*
 * Helpers for the message class that build header text, decide how the SMTP exchange and MIME
 * layout must look, find spool directories and gather form data. BuildMessageHeader calls the four
 * Has* predicates to pick a content type, and it relies on GetBoundary for the boundary it writes.
 * ResolveSmtpServer, ResolvePickupFolder and ResolveQueueFolder each try an argument, then an
 * instance property, then an application setting, then a registry key. Each then adds a directory
 * separator and checks that the directory exists. CollectControlValues walks a control tree into a
 * NameValueCollection, and BuildValueTable turns that collection into a one-row table with one
 * column per key.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web.UI.WebControls;
using System.Data;
using System.Globalization;
using System.Configuration;
using System.Web.UI;
using System.Reflection;
using Microsoft.Win32;

using System.Web;
using aspNetEmailInternal;


namespace aspNetEmail
{
	public partial class EmailMessage : System.IDisposable
	{
		/// <summary>
		/// The first test that matches decides the top-level content type. Attachment content wins
		/// over inline objects, inline objects together with body parts come next, then inline
		/// objects alone, and then alternative text or body parts. Only when none of these apply
		/// is the plain content-type header used. Every branch except the last adds a boundary from
		/// GetBoundary, so the body writer has to use that same boundary.
		/// </summary>
		private string BuildMessageHeader()
		{
			// Every value this method returns begins with this decoded line and lineBreak,
			// whichever branch is taken.
			string str = aspNetEmailInternal.StringDecoder.Decode("ᒶᒲᒶᒮᒖᒿᓎᓛᓜᓒᓘᓗᒣᒉᒚᒗᒙ") + this.lineBreak;
			// All four predicates are evaluated before any test, even though only the first
			// matching branch uses its result.
			bool hasInlines = this.HasInlines();
			bool hasBodyParts = this.HasBodyParts();
			bool hasAttachments = this.HasAttachmentContent();
			bool hasAltText = this.HasAltText();
			if (hasAttachments)
			{
				str = str + aspNetEmailInternal.StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒽᓢᓙᓎᒣᒉᓖᓞᓕᓝᓒᓙᓊᓛᓝᒘᓖᓒᓡᓎᓍᒤᒉ") + this.lineBreak + aspNetEmailInternal.StringDecoder.Decode("ᑲᒉᓋᓘᓞᓗᓍᓊᓛᓢᒦᒋ") + this.GetBoundary() + aspNetEmailInternal.StringDecoder.Decode("ᒋ") + this.lineBreak;
				return str;
			}
			if (hasInlines && hasBodyParts)
			{
				// This branch gets its content type and type parameter from ConfigStrings.Text18
				// and Text17 instead of a fixed decoded literal, and it spreads the header over
				// three lines.
				str = str + aspNetEmailInternal.StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒽᓢᓙᓎᒣᒉ") + aspNetEmailInternal.ConfigStrings.Text18 + aspNetEmailInternal.StringDecoder.Decode("ᒤ") + this.lineBreak;
				str = str + aspNetEmailInternal.StringDecoder.Decode("ᑲᓝᓢᓙᓎᒦᒋ") + aspNetEmailInternal.ConfigStrings.Text17 + aspNetEmailInternal.StringDecoder.Decode("ᒋᒤ") + this.lineBreak;
				str = str + aspNetEmailInternal.StringDecoder.Decode("ᑲᓋᓘᓞᓗᓍᓊᓛᓢᒦᒋ") + this.GetBoundary() + aspNetEmailInternal.StringDecoder.Decode("ᒋ") + this.lineBreak;
				return str;
			}
			if (hasInlines)
			{
				str = str + aspNetEmailInternal.StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒽᓢᓙᓎᒣᒉᓖᓞᓕᓝᓒᓙᓊᓛᓝᒘᓛᓎᓕᓊᓝᓎᓍᒤᒉ") + this.lineBreak + aspNetEmailInternal.StringDecoder.Decode("ᑲᒉᓋᓘᓞᓗᓍᓊᓛᓢᒦᒋ") + this.GetBoundary() + aspNetEmailInternal.StringDecoder.Decode("ᒋ") + this.lineBreak;
				return str;
			}
			if (hasAltText || hasBodyParts)
			{
				str = str + aspNetEmailInternal.StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒽᓢᓙᓎᒣᒉᓖᓞᓕᓝᓒᓙᓊᓛᓝᒘᓊᓕᓝᓎᓛᓗᓊᓝᓒᓟᓎᒤ") + this.lineBreak + aspNetEmailInternal.StringDecoder.Decode("ᑲᓋᓘᓞᓗᓍᓊᓛᓢᒦᒋ") + this.GetBoundary() + aspNetEmailInternal.StringDecoder.Decode("ᒋ") + this.lineBreak;
				return str;
			}
			return (str + this.GetContentTypeHeader());
		}

		/// <summary>
		/// Returns the text inside the delimiters only when str starts with OpenDelimiter, ends
		/// with CloseDelimiter and is strictly longer than the two together. With "##" for both
		/// delimiters, "##name##" gives "name", but "####" gives an empty string because its length
		/// of 4 is not greater than 4. A null str throws on Length.
		/// </summary>
		internal string ExtractBetweenDelimiters(string str)
		{
			if ((str.Length > (this.OpenDelimiter.Length + this.CloseDelimiter.Length)) && (str.Substring(0, this.OpenDelimiter.Length) == this.OpenDelimiter) && (str.Substring(str.Length - this.CloseDelimiter.Length, this.CloseDelimiter.Length) == this.CloseDelimiter))
			{
				return str.Substring(this.OpenDelimiter.Length, str.Length - this.OpenDelimiter.Length - this.CloseDelimiter.Length);
			}
			return string.Empty;
		}

		/// <summary>
		/// A non-empty MessageId2 that was set from outside is returned unchanged. Once an id has
		/// been generated, MessageIdGenerated stays true, so every later call builds a new id with
		/// a fresh GUID.
		/// </summary>
		private string GenerateMessageId()
		{
			if (((this.MessageId2 != null) && (this.MessageId2.Length > 0)) && !this.MessageIdGenerated)
			{
				return this.MessageId2;
			}
			// The id is built from a decoded prefix, the upper-cased HostName, the GUID text with
			// one decoded character removed, a decoded separator, the original HostName and a
			// decoded suffix.
			this.MessageId2 = aspNetEmailInternal.StringDecoder.Decode("ᒥ") + this.HostName.ToUpper(CultureInfo.CurrentCulture) + System.Guid.NewGuid().ToString().Replace(StringDecoder.Decode("ᒖ"), string.Empty) + aspNetEmailInternal.StringDecoder.Decode("ᒩ") + this.HostName + aspNetEmailInternal.StringDecoder.Decode("ᒧ");
			this.MessageIdGenerated = true;
			return this.MessageId2;
		}

		/// <summary>
		/// The checks run in order. Ehlo, a client certificate, accounting, an active delivery
		/// notice or NTLM with a username always require the extended greeting. Authentication set
		/// to None returns false unless a TLS socket is loaded, since STARTTLS follows EHLO.
		/// </summary>
		private bool RequiresExtendedSmtp()
		{
			if (this.Greeting == SmtpGreeting.Ehlo)
			{
				return true;
			}
			if ((this.ClientCertificate != null) || (this.Accounting != null))
			{
				return true;
			}
			if ((this.DeliveryNotice != null) && (this.DeliveryNotice.Condition != DeliveryNotificationCondition.None))
			{
				return true;
			}
			// NTLM with a null Username does not force the extended greeting here and falls
			// through to the checks below.
			if ((this.Authentication == SmtpAuthentication.Ntlm) && (this.Ntlm.Username != null))
			{
				return true;
			}
			// Taken together, the last three checks return the value of RequiresAuthentication,
			// whatever Authentication is set to.
			if (this.Authentication == SmtpAuthentication.None && !this.RequiresAuthentication)
			{
				return false;
			}
			if (this.RequiresAuthentication)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Upper-cases format with the current culture and compares it with each part's
		/// GetUpperFormat, so the first part that matches wins. Returns null when mimeParts is null
		/// or nothing matches. A null format throws, and an entry that is not a MimeBodyPart fails
		/// the cast.
		/// </summary>
		internal MimeBodyPart FindBodyPart(string format)
		{
			if (this.mimeParts != null)
			{
				int count = this.mimeParts.Count;
				for (int i = 0; i < count; i++)
				{
					if (format.ToUpper(CultureInfo.CurrentCulture) == ((MimeBodyPart)this.mimeParts[i]).GetUpperFormat())
					{
						return (MimeBodyPart)this.mimeParts[i];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Downloads the page at url, strips HTML with every removal option, and then inserts a
		/// base tag. Any exception outside the inner guards goes to HandleError, and the method
		/// then returns whatever str held at that point, which is null if the failure came before
		/// the content was read.
		/// </summary>
		private string FetchUrlContent(string url)
		{
			string str = null;
			try
			{
				WebRequest request = WebRequest.Create(url);
				Encoding encoding = Encoding.Default;
				try
				{
					// If charsetName is not a known encoding, GetEncoding throws and
					// Encoding.Default is kept.
					encoding = Encoding.GetEncoding(this.charsetName);
				}
				catch
				{
				}
				StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream(), encoding);
				str = ByteFormatter.ContentLoader.RemoveHtml(reader.ReadToEnd(), HtmlRemovalOptions.All);
				reader.Close();
				Uri requestUri = request.RequestUri;
				// BaseUrl is filled from the request's Uri only when it is blank, so a BaseUrl set
				// by the caller takes priority over the fetched address.
				if ((this.BaseUrl == null) || (this.BaseUrl.Trim().Length == 0))
				{
					this.BaseUrl = ByteFormatter.ContentLoader.BaseUrl(requestUri);
				}
				try
				{
					// If the base tag cannot be inserted, the stripped content is still returned
					// without it.
					str = ByteFormatter.ContentLoader.InsertBaseTag(this.BaseUrl, str);
				}
				catch
				{
				}
			}
			catch (Exception exception)
			{
				this.HandleError(string.Empty, exception);
			}
			return str;
		}

		private string BuildXMailerHeader()
		{
			// An empty or null XMailer value produces no header line at all.
			if ((this.Subject2 != null) && (this.Subject2.Length > 0))
			{
				// Subject2 passes through EncodeHeader with the fixed argument 10 and
				// MaximumHeaderLength, and the line ends with lineBreak.
				return aspNetEmailInternal.StringDecoder.Decode("ᓁᒖᒶᓊᓒᓕᓎᓛᒣᒉ") + this.EncodeHeader(this.Subject2, 10, this.MaximumHeaderLength) + this.lineBreak;
			}
			return string.Empty;
		}

		/// <summary>
		/// Formats one MSXReceiver entry per address from CcAddresses, then CarbonCopyAddresses,
		/// then BccAddresses. Nothing is removed, so an address that is in two lists appears twice,
		/// and the result is empty when all three lists are empty.
		/// </summary>
		private string FormatRecipients()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(string.Empty);
			if ((this.CcAddresses != null) && (this.CcAddresses.Count > 0))
			{
				foreach (string name in this.CcAddresses)
				{
					builder.Append(string.Format(MSXReceiver, name));
				}
			}
			if ((this.CarbonCopyAddresses != null) && (this.CarbonCopyAddresses.Count > 0))
			{
				foreach (string name in this.CarbonCopyAddresses)
				{
					builder.Append(string.Format(MSXReceiver, name));
				}
			}
			if ((this.BccAddresses != null) && (this.BccAddresses.Count > 0))
			{
				foreach (string name in this.BccAddresses)
				{
					builder.Append(string.Format(MSXReceiver, name));
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// True when ReplyTo2 is non-empty. This value, together with HasBodyParts, selects the
		/// last multipart branch in BuildMessageHeader.
		/// </summary>
		private bool HasAltText()
		{
			return (this.ReplyTo2 != null) && (this.ReplyTo2.Length > 0);
		}

		/// <summary>
		/// Stops at the first attachment that has content already loaded (Contents, a content
		/// stream or Data) or a source to load it from (a file path or a stream). Entries that are
		/// not Attachment objects become null through the as cast and are skipped. GetContentStream
		/// is called as part of the test.
		/// </summary>
		private bool HasAttachmentContent()
		{
			bool flag = false;
			if ((this.attachmentList != null) && (this.attachmentList.Count > 0))
			{
				for (int i = 0; i < this.attachmentList.Count; i++)
				{
					Attachment attachment = this.attachmentList[i] as Attachment;
					if ((attachment != null) && (((attachment.Contents != null) || (attachment.GetContentStream() != null)) || (attachment.Data != null)))
					{
						flag = true;
						break;
					}
					if ((attachment != null) && ((attachment.SourceFileSystemPath != null) || (attachment.SourceStream != null)))
					{
						flag = true;
						break;
					}
				}
			}
			return flag;
		}

		private bool HasBodyParts()
		{
			return (this.mimeParts != null) && (this.mimeParts.Count > 0);
		}

		private bool HasInlines()
		{
			return (this.embeddedObjectList != null) && (this.embeddedObjectList.Count > 0);
		}

		/// <summary>
		/// True as soon as any attachment has a non-null MailMergePath, even an empty one. Entries
		/// that are not Attachment objects are ignored.
		/// </summary>
		internal bool HasFileAttachments()
		{
			bool flag = false;
			if ((this.attachmentList != null) && (this.attachmentList.Count > 0))
			{
				for (int i = 0; i < this.attachmentList.Count; i++)
				{
					Attachment attachment = this.attachmentList[i] as Attachment;
					if ((attachment != null) && (attachment.MailMergePath != null))
					{
						flag = true;
						break;
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// A SenderDomain that contains non-whitespace is returned untrimmed. Otherwise the text
		/// after the first decoded marker in defaultFilename is returned, but only when the marker
		/// is neither the first nor the last character. For example, a marker at index 4 of a
		/// 10-character string gives the last 5 characters. In every other case the result is an
		/// empty string.
		/// </summary>
		private string ResolveDomain(string defaultFilename)
		{
			if ((this.SenderDomain != null) && (this.SenderDomain.Trim().Length > 0))
			{
				return this.SenderDomain;
			}
			string str = string.Empty;
			if ((defaultFilename != null) && (defaultFilename.Length > 0))
			{
				int index = defaultFilename.IndexOf(aspNetEmailInternal.StringDecoder.Decode("ᒩ"));
				if ((index > 0) && (index < (defaultFilename.Length - 1)))
				{
					str = defaultFilename.Substring(index + 1);
				}
			}
			return str;
		}

		/// <summary>
		/// The first source that is set wins: localServer (trimmed), then SmtpServer (untrimmed),
		/// then the ConfigStrings.Text30 setting, then a registry value. A setting that is present
		/// but blank does not fall through to the registry.
		/// </summary>
		private string ResolveSmtpServer(string localServer)
		{
			string str = null;
			if ((localServer != null) && (localServer.Trim().Length > 0))
			{
				str = localServer.Trim();
			}
			else if ((this.SmtpServer != null) && (this.SmtpServer.Trim().Length > 0))
			{
				str = this.SmtpServer;
			}
			else if (ConfigurationSettings.AppSettings[ConfigStrings.Text30] != null)
			{
				try
				{
					str = ConfigurationSettings.AppSettings[ConfigStrings.Text30];
				}
				catch
				{
					this.WriteLog(aspNetEmailInternal.StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓛᓎᓊᓍᒉ") + ConfigStrings.Text30 + aspNetEmailInternal.StringDecoder.Decode("ᒉᓒᓗᒉᓝᓑᓎᒉᓊᓙᓙᒼᓎᓝᓝᓒᓗᓐᓜᒉᓘᓏᒉᓝᓑᓎᒉᓌᓘᓗᓏᓒᓐᒉᓏᓒᓕᓎᒑᓜᒒᒗ"));
				}
			}
			else
			{
				try
				{
					// If the key or its value is missing, the null dereference is caught and
					// logged, and str stays null.
					RegistryKey key = Registry.LocalMachine.OpenSubKey(ConfigStrings.Text31);
					str = key.GetValue(ConfigStrings.Text32).ToString();
				}
				catch (Exception exception)
				{
					this.WriteLog(aspNetEmailInternal.StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓛᓎᓊᓍᓒᓗᓐᒉᓝᓑᓎᒉᓙᓊᓝᓑᒉᓏᓛᓘᓖᒉᓝᓑᓎᒉᓛᓎᓐᓒᓜᓝᓛᓢᒣᒉ") + exception.ToString());
				}
			}
			// A path that does not exist is reported through HandleError but is still returned
			// with its trailing separator. A blank result is reported and returned as it is, so
			// callers may receive null.
			if ((str != null) && (str.Trim().Length > 0))
			{
				if (!str.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					str = str + Path.DirectorySeparatorChar;
				}
				if (!Directory.Exists(str))
				{
					this.HandleError(string.Empty, new EmailException(aspNetEmailInternal.StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓝᓑᓎᒉᒺᓞᓎᓞᓎᒉᒹᓒᓌᓔᓞᓙᒭᓒᓛᓎᓌᓝᓘᓛᓢᒣᒉ") + str));
				}
				return str;
			}
			this.HandleError(string.Empty, new EmailException(aspNetEmailInternal.StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓝᓑᓎᒉᒺᓞᓎᓞᓎᒉᒹᓒᓌᓔᓞᓙᒉᒭᓒᓛᓎᓌᓝᓘᓛᓢᒗ")));
			return str;
		}

		/// <summary>
		/// Uses the same lookup order as ResolveSmtpServer, but every failure throws EmailException
		/// instead of going through HandleError. Values are not trimmed, so a path made only of
		/// whitespace counts as set.
		/// </summary>
		private string ResolvePickupFolder(string queueRootDirectory)
		{
			string str = null;
			if ((queueRootDirectory != null) && (queueRootDirectory.Length != 0))
			{
				str = queueRootDirectory;
			}
			else if ((this.PickupFolder != null) && (this.PickupFolder.Length != 0))
			{
				str = this.PickupFolder;
			}
			else if (ConfigurationSettings.AppSettings[ConfigStrings.Text24] != null)
			{
				try
				{
					str = ConfigurationSettings.AppSettings[ConfigStrings.Text24];
				}
				catch
				{
					this.WriteLog(aspNetEmailInternal.StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓛᓎᓊᓍᒉ") + ConfigStrings.Text24 + aspNetEmailInternal.StringDecoder.Decode("ᒉᓒᓗᒉᓝᓑᓎᒉᓊᓙᓙᒼᓎᓝᓝᓒᓗᓐᓜᒉᓘᓏᒉᓝᓑᓎᒉᓌᓘᓗᓏᓒᓐᒉᓏᓒᓕᓎᒑᓜᒒᒗ"));
				}
			}
			else
			{
				string name = ConfigStrings.Text23;
				try
				{
					RegistryKey key = Registry.LocalMachine.OpenSubKey(name);
					string text = key.GetValue(aspNetEmailInternal.StringDecoder.Decode("ᒹᓊᓝᓑᓀᓀᓀᒻᓘᓘᓝ")).ToString();
					// Drops the last path segment of the registry value before
					// ConfigStrings.Text25 is appended. For example, "C:\a\b" becomes "C:\a"
					// followed by Text25. If the value has no separator, it is used whole.
					int num = text.LastIndexOf(Path.DirectorySeparatorChar.ToString());
					if (num > -1)
					{
						text = text.Substring(0, num);
					}
					str = text + ConfigStrings.Text25;
				}
				catch
				{
					string message = aspNetEmailInternal.StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓘᓛᒉᓘᓙᓎᓗᒉᓝᓑᓎᒉᓛᓎᓐᓒᓜᓝᓛᓢᒉᓔᓎᓢᒉ") + name + aspNetEmailInternal.StringDecoder.Decode("ᒉᓏᓘᓛᒉᓕᓘᓌᓊᓝᓒᓗᓐᒉᓝᓑᓎᒉᒶᒼᒉᒺᓞᓎᓞᓎᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒉᓊᓗᓍᒉᓞᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉ") + ConfigStrings.Text24 + aspNetEmailInternal.StringDecoder.Decode("ᒉᓒᓗᒉᓝᓑᓎᒉᓊᓙᓙᓜᓎᓝᓝᓒᓗᓐᓜᒉᓘᓏᒉᓝᓑᓎᒉᓌᓘᓗᓏᓒᓐᒉᓏᓒᓕᓎᒑᓜᒒᒗ");
					throw new EmailException(message);
				}
			}
			if ((str != null) && (str.Length > 0))
			{
				// Adds a separator unless one is already the last character, so "D:\drop" becomes
				// "D:\drop\" while "D:\drop\" stays unchanged.
				if (str.LastIndexOf(Path.DirectorySeparatorChar.ToString()) != (str.Length - 1))
				{
					str = str + Path.DirectorySeparatorChar;
				}
				if (!Directory.Exists(str))
				{
					throw new EmailException(aspNetEmailInternal.StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᒶᒼᒹᓒᓌᓔᓞᓙᒭᓒᓛᓎᓌᓝᓘᓛᓢᒉᓜᓙᓘᓘᓕᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒉ") + str);
				}
				return str;
			}
			throw new EmailException(aspNetEmailInternal.StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᒶᒼᒹᓒᓌᓔᓞᓙᒭᓒᓛᓎᓌᓝᓘᓛᓢᒉ"));
		}

		/// <summary>
		/// Has the same structure as ResolvePickupFolder, but a missing registry key, a missing
		/// directory or an empty result goes through HandleError and the method returns normally.
		/// The registry value is used whole, without trimming any segment.
		/// </summary>
		private string ResolveQueueFolder(string errorsTo)
		{
			string str = null;
			if ((errorsTo != null) && (errorsTo.Length != 0))
			{
				str = errorsTo;
			}
			else if ((this.QueueFolder != null) && (this.QueueFolder.Length != 0))
			{
				str = this.QueueFolder;
			}
			else if (ConfigurationSettings.AppSettings[ConfigStrings.Text27] != null)
			{
				try
				{
					str = ConfigurationSettings.AppSettings[ConfigStrings.Text27];
				}
				catch
				{
					this.WriteLog(aspNetEmailInternal.StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓛᓎᓊᓍᒉ") + ConfigStrings.Text27 + aspNetEmailInternal.StringDecoder.Decode("ᒉᓒᓗᒉᓝᓑᓎᒉᓊᓙᓙᒼᓎᓝᓝᓒᓗᓐᓜᒉᓘᓏᒉᓝᓑᓎᒉᓌᓘᓗᓏᓒᓐᒉᓏᓒᓕᓎᒑᓜᒒᒗ"));
				}
			}
			else
			{
				string name = ConfigStrings.Text26;
				try
				{
					RegistryKey key = Registry.LocalMachine.OpenSubKey(name);
					str = key.GetValue(aspNetEmailInternal.StringDecoder.Decode("ᒼᓙᓘᓘᓕᒭᓒᓛ")).ToString();
				}
				catch
				{
					string message = aspNetEmailInternal.StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓘᓛᒉᓘᓙᓎᓗᒉᓝᓑᓎᒉᓛᓎᓐᓒᓜᓝᓛᓢᒉᓔᓎᓢᒉ") + name + aspNetEmailInternal.StringDecoder.Decode("ᒉᓏᓘᓛᒉᓕᓘᓌᓊᓝᓒᓗᓐᒉᓝᓑᓎᒉᒲᒶᓊᓒᓕᒉᓜᓙᓘᓘᓕᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒗᓊᓗᓍᒉᓞᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉ") + ConfigStrings.Text27 + aspNetEmailInternal.StringDecoder.Decode("ᒉᓒᓗᒉᓝᓑᓎᒉᓊᓙᓙᓜᓎᓝᓝᓒᓗᓐᓜᒉᓘᓏᒉᓝᓑᓎᒉᓌᓘᓗᓏᓒᓐᒉᓏᓒᓕᓎᒑᓜᒒᒗ");
					this.HandleError(string.Empty, new EmailException(message));
				}
			}
			if ((str != null) && (str.Length > 0))
			{
				if (str.LastIndexOf(Path.DirectorySeparatorChar.ToString()) != (str.Length - 1))
				{
					str = str + Path.DirectorySeparatorChar;
				}
				if (!Directory.Exists(str))
				{
					this.HandleError(string.Empty, new EmailException(aspNetEmailInternal.StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᒲᒶᓊᓒᓕᒉᓜᓙᓘᓘᓕᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒉ") + str));
				}
				return str;
			}
			this.HandleError(string.Empty, new EmailException(aspNetEmailInternal.StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᒲᒶᓊᓒᓕᒉᓜᓙᓘᓘᓕᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒗᒉ")));
			return str;
		}

		/// <summary>
		/// Logging needs loggingEnabled, plus at least one of these: ForceLogging, a non-empty
		/// logFilePath, or a LogHandler.
		/// </summary>
		private bool IsLoggingActive()
		{
			if (this.loggingEnabled && (this.ForceLogging || ((this.logFilePath != null) && (this.logFilePath.Length > 0)) || (this.LogHandler != null)))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A control with no child controls returns at once, so passing a leaf control directly
		/// records nothing. For the control and each child, only the first of three reflected
		/// properties that exists, found by decoded name, is read. If the first property exists but
		/// its value is not a ListItemCollection, the other two are not tried and the stored value
		/// is empty.
		/// </summary>
		private static void CollectControlValues(Control control, NameValueCollection formData)
		{
			PropertyInfo property;
			if (((control == null) || (control.Controls == null)) || (control.Controls.Count == 0))
			{
				return;
			}
			string input = null;
			string str2 = string.Empty;
			string str3 = string.Empty;
			if ((property = ((object)control).GetType().GetProperty(aspNetEmailInternal.StringDecoder.Decode("ᒲᓝᓎᓖᓜ"))) != null)
			{
				ListItemCollection collection = property.GetValue(control, null) as ListItemCollection;
				if (collection != null)
				{
					input = string.Empty;
					foreach (ListItem item in collection)
					{
						if (item.Selected)
						{
							// Each selected item is added to three strings: a combined
							// value-and-text form, the texts only and the values only. Each entry
							// is followed by a decoded separator.
							input = input + aspNetEmailInternal.StringDecoder.Decode("ᓄ") + item.Value + aspNetEmailInternal.StringDecoder.Decode("ᓆᒉ") + item.Text + aspNetEmailInternal.StringDecoder.Decode("ᑶᑳ");
							str2 = str2 + item.Text + aspNetEmailInternal.StringDecoder.Decode("ᑶᑳ");
							str3 = str3 + item.Value + aspNetEmailInternal.StringDecoder.Decode("ᑶᑳ");
						}
					}
					if (input.EndsWith(aspNetEmailInternal.StringDecoder.Decode("ᑶᑳ")))
					{
						// Removes the two-character separator after the last item, so a selection
						// of A and B leaves the separator only between them.
						input = input.Substring(0, input.Length - 2);
					}
					if (str2.EndsWith(aspNetEmailInternal.StringDecoder.Decode("ᑶᑳ")))
					{
						str2 = str2.Substring(0, str2.Length - 2);
					}
					if (str3.EndsWith(aspNetEmailInternal.StringDecoder.Decode("ᑶᑳ")))
					{
						str3 = str3.Substring(0, str3.Length - 2);
					}
				}
			}
			else if ((property = ((object)control).GetType().GetProperty(aspNetEmailInternal.StringDecoder.Decode("ᒽᓎᓡᓝ"))) != null)
			{
				input = property.GetValue(control, null).ToString();
			}
			else if ((property = ((object)control).GetType().GetProperty(aspNetEmailInternal.StringDecoder.Decode("ᒿᓊᓕᓞᓎ"))) != null)
			{
				input = property.GetValue(control, null).ToString();
			}
			if (input == null)
			{
				input = string.Empty;
			}
			if (control.ID != null)
			{
				// A control without an ID stores no main entry, and a later control with the same
				// ID overwrites an earlier one.
				formData[control.ID] = input;
			}
			// The separate text and value entries are written only when at least one item was
			// selected, under the ID plus a decoded suffix.
			if ((str2.Length > 0) && (str3.Length > 0))
			{
				formData[control.ID + aspNetEmailInternal.StringDecoder.Decode("ᓈᒽᓎᓡᓝ")] = str2;
				formData[control.ID + aspNetEmailInternal.StringDecoder.Decode("ᓈᒿᓊᓕᓞᓎ")] = str3;
			}
			foreach (Control control2 in control.Controls)
			{
				// These values are reset for each child so that one child's selections cannot leak
				// into a sibling's entries.
				str2 = string.Empty;
				str3 = string.Empty;
				input = null;
				if (control2 != null)
				{
					ListItemCollection items;
					if ((property = ((object)control2).GetType().GetProperty(aspNetEmailInternal.StringDecoder.Decode("ᒲᓝᓎᓖᓜ"))) != null)
					{
						items = property.GetValue(control2, null) as ListItemCollection;
						if (items != null)
						{
							input = string.Empty;
							foreach (ListItem item2 in items)
							{
								if (item2.Selected)
								{
									input = input + aspNetEmailInternal.StringDecoder.Decode("ᓄ") + item2.Value + aspNetEmailInternal.StringDecoder.Decode("ᓆᒉ") + item2.Text + aspNetEmailInternal.StringDecoder.Decode("ᑶᑳ");
									str2 = str2 + item2.Text + aspNetEmailInternal.StringDecoder.Decode("ᑶᑳ");
									str3 = str3 + item2.Value + aspNetEmailInternal.StringDecoder.Decode("ᑶᑳ");
								}
							}
							if (input.EndsWith(aspNetEmailInternal.StringDecoder.Decode("ᑶᑳ")))
							{
								input = input.Substring(0, input.Length - 2);
							}
							if (str2.EndsWith(aspNetEmailInternal.StringDecoder.Decode("ᑶᑳ")))
							{
								str2 = str2.Substring(0, str2.Length - 2);
							}
							if (str3.EndsWith(aspNetEmailInternal.StringDecoder.Decode("ᑶᑳ")))
							{
								str3 = str3.Substring(0, str3.Length - 2);
							}
						}
					}
					else if ((property = ((object)control2).GetType().GetProperty(aspNetEmailInternal.StringDecoder.Decode("ᒽᓎᓡᓝ"))) != null)
					{
						input = property.GetValue(control2, null).ToString();
					}
					else if ((property = ((object)control2).GetType().GetProperty(aspNetEmailInternal.StringDecoder.Decode("ᒿᓊᓕᓞᓎ"))) != null)
					{
						input = property.GetValue(control2, null).ToString();
					}
					if (input == null)
					{
						input = string.Empty;
					}
					if (control2.ID != null)
					{
						formData[control2.ID] = input;
					}
					if ((str2.Length > 0) && (str3.Length > 0))
					{
						formData[control2.ID + aspNetEmailInternal.StringDecoder.Decode("ᓈᒽᓎᓡᓝ")] = str2;
						formData[control2.ID + aspNetEmailInternal.StringDecoder.Decode("ᓈᒿᓊᓕᓞᓎ")] = str3;
					}
					if (control2.HasControls())
					{
						// The recursive call records control2 again before walking its children,
						// which writes the same values under the same keys.
						CollectControlValues(control2, formData);
					}
				}
			}
		}

		/// <summary>
		/// Returns a table named by a decoded string with invariant locale. When formData is null
		/// or empty, the table has no columns and no rows.
		/// </summary>
		private static DataTable BuildValueTable(NameValueCollection formData, bool htmlEncodeData)
		{
			DataTable table = new DataTable(aspNetEmailInternal.StringDecoder.Decode("ᒹᓊᓐᓎᒯᓘᓛᓖ")) { Locale = CultureInfo.InvariantCulture };
			if ((formData == null) || (formData.Count == 0))
			{
				return table;
			}
			for (int i = 0; i < formData.Count; i++)
			{
				// Each key becomes one column, with its type resolved from a decoded type name.
				Type type = Type.GetType(aspNetEmailInternal.StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
				string columnName = formData.Keys[i];
				DataColumn column = new DataColumn(columnName, type);
				table.Columns.Add(column);
			}
			DataRow row = table.NewRow();
			for (int j = 0; j < formData.Count; j++)
			{
				string key = formData.Keys[j];
				string str2 = formData[j];
				// Null keys are skipped when values are filled in. With htmlEncodeData set, values
				// are HTML-encoded and a null value becomes an empty string.
				if (key != null)
				{
					if (htmlEncodeData)
					{
						if (str2 != null)
						{
							row[key] = HttpUtility.HtmlEncode(str2);
						}
						else
						{
							row[key] = string.Empty;
						}
					}
					else
					{
						row[key] = str2;
					}
				}
			}
			// Only one row is ever added, holding one value for each key.
			table.Rows.Add(row);
			return table;
		}
	}
}

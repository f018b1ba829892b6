using System;
using System.Web;
using System.Web.UI;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Configuration;
using System.Globalization;
using System.Diagnostics;
using System.Security;
using System.Web.Configuration;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace aspNetEmail
{
	/// <summary>
	/// The EmailMessage object is used to build a message and send it using the
	/// industry standard SMTP mail protocol. The EmailMessage object supports
	/// file attachments, multiple MIME body types, such as text and HTML,
	/// and MIME nested body parts.
	/// </summary>
	public partial class EmailMessage : IDisposable
	{
		#region Function: Initialize

		/// <summary>
		/// Resets the values of the EmailMessage object to their defaults.
		/// </summary>
		public void Initialize()
		{
			//----------------------------------
			// Get the client name
			//----------------------------------
			try
			{
				// The client name comes from the local DNS host name. If that lookup throws, a
				// fixed name is used so the reset can still finish.
				this.HostName = Dns.GetHostName();
			}
			catch
			{
				this.HostName = aspNetEmailInternal.StringDecoder.Decode("ᓝᓎᓜᓝ");
			}

			//----------------------------------
			// Body
			//----------------------------------
			this.ReplyTo2				= null;
			this.attachmentList			= null;
			this.baseEfnValue			= null;
			this.bodyText				= null;
			this.bodyFormatValue		= MailFormat.Text;
			this.bCancelMailMerge		= false;
			this.checkNewLinesEnabled	= true;
			this.contentLocationText	= null;
			this.confirmReadEnabled		= false;
			this.contentType			= null;
			this.bodyEncoding			= MailEncoding.Bit7;
			this.charsetName			= aspNetEmailInternal.ConfigStrings.Text20;
			this.charSetHeaderValue		= aspNetEmailInternal.ConfigStrings.Text20;
			this.embeddedObjectList		= null;
			// This holds the local time as text at the moment of the reset, so every call to
			// Initialize gives it a new value.
			this.customHeader			= DateTime.Now.ToString();
			this.forceHeaderEncodingEnabled = false;
			this.defaultFrom			= null;
			this.fromDisplayName		= null;
			this.headerEncoding			= MailEncoding.QuotedPrintable;
			this.ignoreRecipientErrorsEnabled = false;
			this.encoding				= null;
			this.headerEncoding2		= null;
			this.SenderDomain			= null;
			this.QueueFolder			= null;

			//----------------------------------
			// Connection
			//----------------------------------
			this.connected				= false;
			this.importanceLevel		= MailPriority.None;
			this.localEndPoint			= null;

			//----------------------------------
			// Logging
			//----------------------------------
			this.includeStackTrace		= false;
			this.log					= null;
			this.logBodyEnabled			= true;
			this.logDebugEnabled		= false;
			this.ForceLogging			= true;
			this.loggingEnabled			= false;
			this.logOverwriteEnabled	= false;
			this.logFilePath			= null;

			this.reconnectAttempts		= 0;
			this.reconnectDelay			= 0;
			this.mailMergeSuccessList	= null;
			this.MessageId2				= null;
			this.mimeParts				= null;
			this.OpenDelimiter			= aspNetEmailInternal.StringDecoder.Decode("ᒌᒌ");
			this.CloseDelimiter			= aspNetEmailInternal.StringDecoder.Decode("ᒌᒌ");
			this.PickupFolder			= null;
			this.msPickupDotStuffEnabled = false;
			this.encodingOverride		= null;
			this.organizationValue		= null;
			this.passwordValue			= null;
			this.SmtpServer				= null;
			this.portNumber				= 25;

			//----------------------------------
			// Priority
			//----------------------------------
			this.priorityValue			= MailPriority.Normal;
			this.msPriority				= MailPriority.None;
			this.headerPriority			= MailPriority.None;

			this.extraHeaders			= null;
			this.ccColumn				= null;
			this.requestReadReceipt		= false;
			this.readReceiptAddress		= null;
			this.fileNameColumn			= null;
			this.connectionOptions		= null;
			this.recipients				= null;
			this.serverValue			= null;
			this.sensitivity			= MailSensitivity.None;
			this.Authentication			= aspNetEmail.SmtpAuthentication.AuthLogin;
			this.Greeting				= aspNetEmail.SmtpGreeting.Helo;
			this.lastResponse			= null;
			this.synchronizer			= null;
			this.throwExceptionEnabled	= true;
			this.organization			= null;
			this.timeOutSeconds			= 20000;
			this.customText				= null;
			this.fallbackPriority		= MailPriority.None;
			this.ClientCertificate		= null;
			this.BaseUrl				= string.Empty;
			this.trackingEnabled		= true;
			this.Accounting				= null;
			this.customHeader2			= null;

			//----------------------------------
			// Verify Email Address
			//----------------------------------
			this.ValidateRegEx = DefaultValidationPattern;

			this.wordWrapLength			= -1;
			this.boundary				= null;
			this.lineBreak				= aspNetEmailInternal.StringDecoder.Decode("ᑶᑳ");

			//----------------------------------
			// Errors
			//----------------------------------
			this.lastException			= null;
			this.exceptionRaised		= true;

			this.connection				= null;
			this.activeEncoding			= new UTF8Encoding(false, false);
			this.RequiresAuthentication	= false;
			this.externalSocketHandle	= null;
			this.contentCharset			= aspNetEmailInternal.StringDecoder.Decode("ᑲ");
			this.additionalHeaders		= null;
			// The default value is a fixed prefix followed by the trimmed version number.
			this.Subject2				= aspNetEmailInternal.StringDecoder.Decode("ᓊᓜᓙᒷᓎᓝᒮᓖᓊᓒᓕᒉᓟᓎᓛᒉ") + VersionNumber().Trim();
			this.additionalHeaders2		= string.Empty;
			this.headerWritten			= false;
			this.CustomHeaders			= null;
			this.CcAddresses			= null;
			this.BccAddresses			= null;
			this.CarbonCopyAddresses	= null;

			//----------------------------------
			// Event log
			//----------------------------------
			this.eventLogMachineName	= aspNetEmailInternal.StringDecoder.Decode("ᒪᓙᓙᓕᓒᓌᓊᓝᓒᓘᓗ");
			this.eventLogSource			= aspNetEmailInternal.StringDecoder.Decode("ᓊᓜᓙᒷᓎᓝᒮᓖᓊᓒᓕ");
			this.eventLogId				= 1111;
			this.eventLogEntryType		= EventLogEntryType.Warning;

			this.disposed				= false;
		}

		#endregion

		/// <summary>
		/// Return true if the email address given is in the format of an SMTP compliant email address.
		/// </summary>
		/// <param name="emailAddress">The email address to test</param>
		/// <returns>true if the email address is in a valid format</returns>
		public bool IsValidEmail(string emailAddress)
		{
			if (emailAddress == null)
				return false;

			bool valid = true;
			// If tracking is off or there is no template regex, any non-null address passes,
			// including an empty string. Only null is always rejected.
			if (this.trackingEnabled && this.GetTemplateRegex() != null)
			{
				valid =
					this.GetTemplateRegex().IsMatch( emailAddress );
			}

			return valid;
		}

		#region Function: LastException

		/// <summary>
		/// LastException contains the last exception that occured while using the EmailMessage object.
		/// </summary>
		/// <returns>
		/// LastException is a .NET exception that explains what, possibly wrong.
		/// </returns>
		public System.Exception LastException()
		{
			return this.lastException;
		}

		#endregion

		#region FunctionGroup: LoadFromConfig

		/// <summary>
		/// LoadFromConfig to configure the current settings of the email message.
		/// </summary>
		public void LoadFromConfig()
		{
			LoadFromConfig(false, string.Empty);
		}

		/// <summary>
		/// LoadFromConfig to configure the current settings of the email message
		/// </summary>
		/// <param name="send">Causes an immediate send of the email message built from the host configuration</param>
		public void LoadFromConfig(bool send)
		{
			LoadFromConfig(send, string.Empty);
		}

		public void LoadFromConfig(bool send, string keyPrefix)
		{
			// The first pass reads the unprefixed keys and the second pass reads the prefixed
			// ones. A property set in the second pass overwrites the first, so a prefixed value
			// wins when both are present.
			for (int iterat = 0; iterat < 2; iterat++)
			{
				// On first cycle, we look for a key with just the basic prefix.  When working with multiple web.configs, we
				// may have a prefix appended to all of our settings so the webhost could store multiple settings in the same web.config.
				// When loading the config, we can specificy these prefixes to find the email message settings that coorespond to the
				// specific web being run at the time.
				// To accomplish this, we test a key with the prefix assigned to it, as well as a key without the prefix.  If the prefix
				// version exists, we prefer that version anyway.
				string aemKeyFormat = configKeyPrefix + aspNetEmailInternal.StringDecoder.Decode("ᓤᒙᓦ");
				if (iterat == 1)
				{
					// If keyprefix is null or an empty string, we do not execute the second iteration of the loop.
					// With an empty prefix it would do exactly the same things as the first iteration of the loop,
					// and settings that add content, such as attachments, would be applied twice.
					if (keyPrefix == null || keyPrefix.Length == 0)
						break;

					aemKeyFormat = keyPrefix + configKeyPrefix + aspNetEmailInternal.StringDecoder.Decode("ᓤᒙᓦ");
					// Lowercased because every configuration key is lowercased before the
					// comparison below. A prefix in mixed case would otherwise never match.
					aemKeyFormat = aemKeyFormat.ToLower();
				}

				// Each key name is made by filling the key format with one setting name. In the
				// second pass the prefix therefore comes before every name.
				string aemAltText = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓊᓕᓝᓝᓎᓡᓝ"));
				string aemAttachment = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓊᓝᓝᓊᓌᓑᓖᓎᓗᓝᓙᓊᓝᓑ"));
				string aemAppendBodyFromFile = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓊᓙᓙᓎᓗᓍᓋᓘᓍᓢᓏᓛᓘᓖᓏᓒᓕᓎ"));
				string aemAppendBodyFromUrl = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓊᓙᓙᓎᓗᓍᓋᓘᓍᓢᓏᓛᓘᓖᓞᓛᓕ"));
				string aemBcc = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓋᓌᓌ"));
				string aemBody = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓋᓘᓍᓢ"));
				string aemBodyFormat = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓋᓘᓍᓢᓏᓘᓛᓖᓊᓝ"));
				string aemCc = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓌᓌ"));
				string aemCharSet = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓌᓑᓊᓛᓜᓎᓝ"));
				string aemCheckNewLines = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓌᓑᓎᓌᓔᓗᓎᓠᓕᓒᓗᓎᓜ"));
				string aemConfirmRead = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓌᓘᓗᓏᓒᓛᓖᓛᓎᓊᓍ"));
				string aemContentTransferEncoding = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᓝᓛᓊᓗᓜᓏᓎᓛᓎᓗᓌᓘᓍᓒᓗᓐ"));
				string aemFrom = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓏᓛᓘᓖ"));
				string aemFromName = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓏᓛᓘᓖᓗᓊᓖᓎ"));
				string aemFromAddress = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓏᓛᓘᓖᓊᓍᓍᓛᓎᓜᓜ"));
				string aemIgnoreRecipientErrors = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓒᓐᓗᓘᓛᓎᓛᓎᓌᓒᓙᓒᓎᓗᓝᓎᓛᓛᓘᓛᓜ"));
				string aemLocalEndPoint = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓕᓘᓌᓊᓕᓎᓗᓍᓙᓘᓒᓗᓝ"));
				string aemPassword = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓙᓊᓜᓜᓠᓘᓛᓍ"));
				string aemPriority = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓙᓛᓒᓘᓛᓒᓝᓢ"));
				string aemPort = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓙᓘᓛᓝ"));
				string aemReversePath = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓛᓎᓟᓎᓛᓜᓎᓙᓊᓝᓑ"));
				string aemReturnReceipt = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓛᓎᓝᓞᓛᓗᓛᓎᓌᓎᓒᓙᓝ"));
				string aemSender = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓜᓎᓗᓍᓎᓛ"));
				string aemServer = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓜᓎᓛᓟᓎᓛ"));
				string aemSmtpAuthentication = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓜᓖᓝᓙᓊᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗ"));
				string aemSubject = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓜᓞᓋᓓᓎᓌᓝ"));
				string aemThrowException = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓝᓑᓛᓘᓠᓎᓡᓌᓎᓙᓝᓒᓘᓗ"));
				string aemTimeOut = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓝᓒᓖᓎᓘᓞᓝ"));
				string aemTo = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓝᓘ"));
				string aemUsername = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓞᓜᓎᓛᓗᓊᓖᓎ"));
				string aemValidateAddress = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓟᓊᓕᓒᓍᓊᓝᓎᓊᓍᓍᓛᓎᓜᓜ"));
				string aemValidateRegEx = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓟᓊᓕᓒᓍᓊᓝᓎᓛᓎᓐᓎᓡ"));
				string aemKeyHtmlBodyPartFile = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓑᓝᓖᓕᓋᓘᓍᓢᓙᓊᓛᓝᒗᓊᓙᓙᓎᓗᓍᓋᓘᓍᓢᓏᓛᓘᓖᓏᓒᓕᓎ"));
				string aemKeyPlainTextBodyPartFile = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓝᓎᓡᓝᓋᓘᓍᓢᓙᓊᓛᓝᒗᓊᓙᓙᓎᓗᓍᓋᓘᓍᓢᓏᓛᓘᓖᓏᓒᓕᓎ"));
				string aemLogBody = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓕᓘᓐᓋᓘᓍᓢ"));
				string aemLogging = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓕᓘᓐᓐᓒᓗᓐ"));
				string aemLogInMemory = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓕᓘᓐᓒᓗᓖᓎᓖᓘᓛᓢ"));
				string aemLogOverwrite = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓕᓘᓐᓘᓟᓎᓛᓠᓛᓒᓝᓎ"));
				string aemLogPath = string.Format(aemKeyFormat, aspNetEmailInternal.StringDecoder.Decode("ᓕᓘᓐᓙᓊᓝᓑ"));
				string htmlBodyPartFile = null;
				string plainTextBodyPartFile = null;

				// All application settings are scanned once per pass and compared against every
				// known key name. Keys that match none of them are ignored.
				string[] keys = ConfigurationSettings.AppSettings.AllKeys;
				for (int keyIndex = 0; keyIndex < keys.Length; keyIndex++)
				{
					// Keys are lowercased and trimmed, so matching ignores case and surrounding
					// spaces. The value is read by the same index, which keeps it paired with its
					// key.
					string key = keys[keyIndex].ToLower(CultureInfo.CurrentCulture ).Trim();
					string setting = ConfigurationSettings.AppSettings[keyIndex];
					if (key == aemAltText)
						AltText = setting;
					// Attachments are done a little later
					else if (key == aemBcc)
						Bcc = setting;
					else if (key == aemBody)
						Body = setting;
					else if (key == aemBodyFormat)
						BodyFormat = (MailFormat)Enum.Parse(typeof (MailFormat), setting, true);
					else if (key == aemCc)
						Cc = setting;
					else if (key == aemCharSet)
						CharSet = setting;
					else if (key == aemCheckNewLines)
						CheckNewLines = bool.Parse(setting.ToLower(CultureInfo.CurrentCulture ));
					else if (key == aemConfirmRead)
						ConfirmRead = bool.Parse(setting.ToLower(CultureInfo.CurrentCulture ));
					else if (key == aemContentTransferEncoding)
						ContentTransferEncoding = (MailEncoding)Enum.Parse(typeof (MailEncoding), setting, true);
					else if (key == aemFrom)
						From = setting;
					else if (key == aemFromName)
						FromName = setting;
					else if (key == aemFromAddress)
						FromAddress = setting;
					else if (key == aemIgnoreRecipientErrors)
						IgnoreRecipientErrors = bool.Parse(setting.ToLower(CultureInfo.CurrentCulture ));
					else if (key == aemLocalEndPoint)
					{
						int port = 0;
						IPAddress ipaddr = IPAddress.None;

						if (setting != null)
						{
							string address = setting;
							int colpos = setting.IndexOf(aspNetEmailInternal.StringDecoder.Decode("ᒣ"));
							if (colpos > 0 && colpos < (setting.Length - 2))
							{
								try
								{
									address = setting.Substring(0, colpos);
									string portstr = setting.Substring(colpos + 1, setting.Length - colpos -1);
									ipaddr = IPAddress.Parse(address);
									port = int.Parse(portstr);
								}
								catch
								{
									// Any failure to parse the address or the port leaves
									// IPAddress.None, and then no local end point is set.
									ipaddr = IPAddress.None;
								}
							}
							else
							{
								try
								{
									// Without a usable separator, the whole value must be a bare
									// IP address and the port stays 0.
									ipaddr = IPAddress.Parse(address);
								}
								catch
								{
									ipaddr = IPAddress.None;
								}
							}
						
							if (ipaddr != IPAddress.None)
							{
								try
								{
									// A port of 0 asks the socket layer to pick any free local
									// port.
									LocalEndPoint = new IPEndPoint(ipaddr, port);
								}
								catch
								{} // Ignore this.  It's virtually impossible
							}
						}
					}
					else if (key == aemPassword)
						Password = setting;
					else if (key == aemPort)
					{
						try
						{
							// Text that does not parse as a port is ignored, and the previous port
							// is kept.
							Port = int.Parse(setting);
						}
						catch
						{}
					}
					else if (key == aemPriority)
						Priority = (MailPriority)Enum.Parse(typeof (MailPriority), setting, true);
					else if (key == aemReturnReceipt)
						ReturnReceipt = bool.Parse(setting);
					else if (key == aemReversePath)
						ReversePath = setting;
					else if (key == aemSender)
						Sender = setting;
					else if (key == aemServer)
						Server = setting;
					else if (key == aemSubject)
						Subject = setting;
					else if (key == aemSmtpAuthentication)
						this.SmtpAuthentication = (SmtpAuthentication)Enum.Parse(typeof (SmtpAuthentication), setting, true);
					else if (key == aemTimeOut)
						TimeOut = int.Parse(setting);
					else if (key == aemThrowException)
						ThrowException = bool.Parse(setting);
					else if (key == aemTo)
						To = setting;
					else if (key == aemUsername)
						Username = setting;
					else if (key == aemAttachment)
						AddAttachment(setting);
					else if (key == aemAppendBodyFromFile)
						AppendBodyFromFile(setting);
					else if (key == aemAppendBodyFromUrl)
						AppendBodyFromUrl(setting, true, false);
					else if (key == aemLogBody)
						LogBody = bool.Parse(setting);
					else if (key == aemLogging)
						Logging = bool.Parse(setting);
					else if (key == aemLogInMemory)
						LogInMemory = bool.Parse(setting);
					else if (key == aemLogOverwrite)
						LogOverwrite = bool.Parse(setting);
					else if (key == aemLogPath)
						LogPath = setting;
					else if (key == aemKeyHtmlBodyPartFile)
					{
						htmlBodyPartFile = setting;
						// An empty or whitespace-only path is skipped. Each key that matches adds
						// a separate body part read from that file.
						if (htmlBodyPartFile != null && htmlBodyPartFile.Trim().Length > 0)
						{
							MimeBodyPart html = new MimeBodyPart();
							html.ContentType = aspNetEmailInternal.StringDecoder.Decode("ᓝᓎᓡᓝᒘᓑᓝᓖᓕ");
							html.AppendBodyFromFile(htmlBodyPartFile);
							AddMimeBodyPart(html);
						}
					}
					else if (key == aemKeyPlainTextBodyPartFile)
					{
						plainTextBodyPartFile = setting;
						if (plainTextBodyPartFile != null && plainTextBodyPartFile.Trim().Length > 0)
						{
							MimeBodyPart text = new MimeBodyPart();
							text.ContentType = aspNetEmailInternal.StringDecoder.Decode("ᓝᓎᓡᓝᒘᓙᓕᓊᓒᓗ");
							text.AppendBodyFromFile(plainTextBodyPartFile);
							AddMimeBodyPart(text);
						}
					}
					else if (key == aemValidateAddress)
						ValidateAddress = bool.Parse(setting);
					else if (key == aemValidateRegEx)
						ValidateRegEx = setting;
				}
			}

			// The send happens only after both passes, so it uses the merged settings.
			if (send)
				this.Send();
		}
	
		#endregion

		#region Function: LoadHtmlForm

		/// <summary>
		/// LoadHtmlForm causes the Send() function to load an Html representation of the current pages Form, QueryString
		/// and Cookies into the email message.
		/// </summary>
		public void LoadHtmlForm()
		{
			LoadHtmlForm(HtmlFormOptions.Form);
		}

		/// <summary>
		/// LoadHtmlForm causes the Send() function to load an Html representation of the current pages Form, QueryString
		/// and Cookies into the email message.
		/// </summary>
		/// <param name="options">Options for how to build the Html output.  FormOptions may
		/// be combined like so: FormOptions.Referrer | FormOptions.Form</param>
		public void LoadHtmlForm(HtmlFormOptions options)
		{
			LoadHtmlForm(new string[0], options);
		}

		/// <summary>
		/// LoadHtmlForm causes the Send() function to load an Html representation of the current pages Form, QueryString
		/// and Cookies into the email message.
		/// </summary>
		/// <param name="options">Options for how to build the Html output.  FormOptions may
		/// be combined like so: FormOptions.Referrer | FormOptions.Form</param>
		/// <param name="elementNames">Comma seperated list of Form field names to be searched for.  This is handy
		/// for HTML pages that have alot of QueryString or Cookie parameters that will not be loaded in the
		/// email.  Typically, utilize the string[] variation for better speed.</param>
		public void LoadHtmlForm(string elementNames, HtmlFormOptions options)
		{
			string[] elements = new string[0];
			
			// Names are split on commas without trimming, so spaces around a comma become part of
			// a field name. Null or blank input means no named fields.
			if (elementNames != null && elementNames.Trim().Length > 0)
				elements = elementNames.Split(',');

			LoadHtmlForm(elements, options);
		}

		/// <summary>
		/// LoadHtmlForm causes the Send() function to load an Html representation of the current pages Form, QueryString
		/// and Cookies into the email message.
		/// </summary>
		/// <param name="elementNames">Array of Form field names to be inserted into the email message.  This is
		/// handy for HTML pages that have alot of QueryString or Cookie parameters that will not be loaded
		/// in the email.</param>
		/// <param name="options">Options for how to build the Html output.  FormOptions may
		/// be combined like so: FormOptions.Referrer | FormOptions.Form</param>
		public void LoadHtmlForm(string[] elementNames, HtmlFormOptions options)
		{
			HttpContext context = HttpContext.Current;

			// This only works inside an ASP.NET request. Outside one there is no current
			// HttpContext, and the method throws.
			if (context == null)
			{
				throw new ArgumentNullException(aspNetEmailInternal.StringDecoder.Decode("ᒽᓑᓎᒉᒱᓝᓝᓙᒬᓘᓗᓝᓎᓡᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
			}
			else
			{
				StringBuilder text = new StringBuilder();
				bool underscore = aspNetEmailInternal.ByteFormatter.ContentLoader.HasFlag(options, HtmlFormOptions.ReplaceUnderscore);
				bool referrer = aspNetEmailInternal.ByteFormatter.ContentLoader.HasFlag(options, HtmlFormOptions.Referrer);
				bool form = aspNetEmailInternal.ByteFormatter.ContentLoader.HasFlag(options, HtmlFormOptions.Form);
				bool cookies = aspNetEmailInternal.ByteFormatter.ContentLoader.HasFlag(options, HtmlFormOptions.Cookies);
				bool queryString = aspNetEmailInternal.ByteFormatter.ContentLoader.HasFlag(options, HtmlFormOptions.QueryString);
				bool serverVariables = aspNetEmailInternal.ByteFormatter.ContentLoader.HasFlag(options, HtmlFormOptions.ServerVariables);
				string contentFormat = aspNetEmailInternal.StringDecoder.Decode("ᓤᒙᓦᒣᒉᓤᒚᓦᑶᑳ");

				//---------------------
				// The referrer
				//---------------------
				if (referrer)
				{
					string referrerUrl = context.Request.ServerVariables[aspNetEmailInternal.StringDecoder.Decode("ᒱᒽᒽᒹᓈᒻᒮᒯᒮᒻᒮᒻ")];
					if (referrerUrl != null && referrerUrl.Length > 0)
						text.Append(string.Format(contentFormat, aspNetEmailInternal.StringDecoder.Decode("ᒻᓎᓏᓎᓛᓛᓎᓛ"), referrerUrl));
					else
						text.Append(string.Format(contentFormat, aspNetEmailInternal.StringDecoder.Decode("ᒻᓎᓏᓎᓛᓛᓎᓛ"), aspNetEmailInternal.StringDecoder.Decode("ᒑᒉᓗᓘᒉᓛᓎᓏᓎᓛᓛᓎᓛᒉᓏᓘᓞᓗᓍᒉᒒ")));
				}

				//---------------------
				// Form fields specified in the elementNames array
				//---------------------
				if (elementNames != null && elementNames.Length > 0)
				{
					for (int i = 0; i < elementNames.Length; i++)
					{
						string element = elementNames[i];
						// Request[name] looks the name up across the query string, form, cookies
						// and server variables. Names that are not found are skipped without
						// output.
						if (context.Request[element] != null)
						{
							// A field named here can appear twice in the output if the form or
							// query string sections are also enabled.
							text.Append(string.Format(contentFormat, aspNetEmailInternal.ByteFormatter.ReplaceUnderscore(element, underscore), context.Request[element]));
						}
					}
				}

				//---------------------
				// ASPX Form
				//---------------------
				if (form)
				{
					text.Append(aspNetEmailInternal.StringDecoder.Decode("ᑶᑳᒖᒖᒖᒖᒖᒉᒯᓘᓛᓖᒉᒿᓊᓕᓞᓎᓜᒉᒖᒖᒖᒖᑶᑳ"));
					foreach (string key in context.Request.Form)
					{
						text.Append(string.Format(contentFormat, aspNetEmailInternal.ByteFormatter.ReplaceUnderscore(key, underscore), context.Request.Form[key]));
					}
				}

				//---------------------
				// Querystring parameters
				//---------------------
				if (queryString)
				{
					text.Append(aspNetEmailInternal.StringDecoder.Decode("ᑶᑳᒖᒖᒖᒖᒖᒉᒺᓞᓎᓛᓢᒼᓝᓛᓒᓗᓐᒉᒿᓊᓕᓞᓎᓜᒉᒖᒖᒖᒖᑶᑳ"));
					foreach (string key in context.Request.QueryString)
					{
						text.Append(string.Format(contentFormat, aspNetEmailInternal.ByteFormatter.ReplaceUnderscore(key, underscore), context.Request.QueryString[key]));
					}
				}

				//---------------------
				// Cookies
				//---------------------
				if (cookies)
				{
					text.Append(aspNetEmailInternal.StringDecoder.Decode("ᑶᑳᒖᒖᒖᒖᒖᒉᒬᓘᓘᓔᓒᓎᒉᒿᓊᓕᓞᓎᓜᒉᒖᒖᒖᒖᑶᑳ"));
					foreach (string key in context.Request.Cookies)
					{
						// Only the cookie value is written, not its path, domain or expiry.
						text.Append(string.Format(contentFormat, aspNetEmailInternal.ByteFormatter.ReplaceUnderscore(key, underscore), context.Request.Cookies[key].Value));
					}
				}

				//---------------------
				// Server Variables
				//---------------------
				if (serverVariables)
				{
					text.Append(aspNetEmailInternal.StringDecoder.Decode("ᑶᑳᒖᒖᒖᒖᒖᒉᒼᓎᓛᓟᓎᓛᒿᓊᓛᓒᓊᓋᓕᓎᒉᒿᓊᓕᓞᓎᓜᒉᒖᒖᒖᒖᑶᑳ"));
					foreach (string key in context.Request.ServerVariables)
					{
						text.Append(string.Format(contentFormat, aspNetEmailInternal.ByteFormatter.ReplaceUnderscore(key, underscore), context.Request.ServerVariables[key]));
					}
				}

				// Append to current value or set it if unset
				if (this.bodyText == null)
					this.bodyText = text.ToString();
				else
					this.bodyText += text.ToString();
			}
		}
	
		#endregion

		#region Function: LoadSslSocket

		/// <summary>
		/// LoadSslSocket to specify a pre-connected Ssl tcp stream for the socket connection.  For example, you can specify a client certificate.
		/// </summary>
		/// <param name="sslSocket">SSL Socket</param>
		public void LoadSslSocket(object sslSocket)
		{
			LoadSslSocket(sslSocket, false);
		}

		/// <summary>
		/// LoadSslSocket to specify a pre-connected Ssl tcp stream for the socket connection.  For example, you can specify a client certificate.
		/// If useBefore220Welcome is true, then this control will not expect a 220 welcome banner.  Use this
		/// properly if you are connecting to an SMTP server, but the 220 welcome banner is not sent until after
		/// authentication.
		/// </summary>
		/// <param name="sslSocket">1.	This parameter enables you to specify the SSL Socket.</param>
		/// <param name="useBefore220Welcome">2.	This parameter, if set to true, then this control will not expect a 220 welcome banner. 
		/// You should use this parameter properly if you are connecting to an SMTP server, but the 220 welcome banner is not sent until after the authentication is complete.</param>
		public void LoadSslSocket(object sslSocket, bool useBefore220Welcome)
		{
			// Passing null removes a socket loaded earlier and turns the authentication
			// requirement off. The implicit TLS flag is left as it was.
			if (sslSocket == null)
			{
				this.externalSocketHandle	= null;
				this.RequiresAuthentication	= false;
			}
			else
			{
				this.implicitTls			= useBefore220Welcome;
				this.externalSocketHandle	= sslSocket;
				// A socket supplied from outside always marks the connection as requiring
				// authentication.
				this.RequiresAuthentication	= true;
			}
		}
	
		#endregion
        
		#region Function: Noop

		public bool Noop()
		{
			bool success = false;
        
			bool isBanner = false;

			try
			{
				success = this.SendCommand(aspNetEmailInternal.StringDecoder.Decode("ᒷᒸᒸᒹ"), true, true, SmtpState.Noop);
				// A welcome banner received in place of a reply to NOOP counts as failure, not
				// success.
				this.ValidateServerReply(aspNetEmailInternal.ShortCodes.Code07, aspNetEmailInternal.StringDecoder.Decode("ᒮᓛᓛᓘᓛᒉᓊᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᓝᓘᒉᒷᒸᒸᒹ"), SmtpState.Noop, out isBanner);
				if (isBanner)
					success = false;
			}
			catch
			{
				// Every error is swallowed here. Callers only see false, and the exception is not
				// rethrown.
				success = false;
			}

			return success;
		}
        
		#endregion

		#region Function: PrependBodyPartText

		/// <summary>
		/// PrependBodyPartText to subclass the Html and text representations of the email message body.
		/// </summary>
		/// <param name="text">The text that you wish to sub class.</param>
		/// <param name="bodyFormat">The body format of the resulting subclassed body message.</param>
		public void PrependBodyPartText(string text, MailFormat bodyFormat)
		{
			PrependBodyPartText(text, bodyFormat, false);
		}
		/// <summary>
		/// This function prepends some text to the body of the email message.
		/// </summary>
		/// <param name="text">string of text to add to the beginning of the message body</param>
		/// <param name="bodyFormat">The format of the email body when the Send command is executed.  BodyFormat can be MailFormat.Html or MailFormat.Text</param>
		/// <param name="convertHtml">If convertHtml is true and bodyFormat is MailFormat.Html and provided text has html in it,
		/// then the text version of the prepended text will have any HTML tags converted to text.</param>
		public void PrependBodyPartText(string text, MailFormat bodyFormat, bool convertHtml)
		{
			if (text == null)
				return;

			if (text.Length == 0)
				return;
			
			// In text format only the text part gets the prefix, and the HTML part is left alone.
			if (bodyFormat == MailFormat.Text)
			{
				TextBodyPart = text + TextBodyPart;
				return;
			}
			
			// The text part gets a plain-text copy of the prefix only when convertHtml is true.
			// Otherwise only the HTML part changes.
			if (convertHtml == true)
			{
				// Convert the HTML tags of the prepended text for the text version
				string textVersion = HtmlToPlainText(text);
				TextBodyPart = textVersion + TextBodyPart;
			}

			// We get this here as we need to check if it was empty before modifying HtmlBodyPart
			string currentHtmlBodyPart = HtmlBodyPart;
        
			String newHtmlBody = null;

			if (currentHtmlBodyPart != null)
			{
				// When the pattern matches, the prefix goes right after the matched text. When it
				// does not match, the prefix goes at the very start.
				Match match = aspNetEmailInternal.MailPatterns.PrependPointMatcher.Match(currentHtmlBodyPart);

				if (match.Success && match.Index > -1)
				{
					newHtmlBody = currentHtmlBodyPart.Insert(match.Index + match.Length, text);
				}
				else
				{
					newHtmlBody = text + currentHtmlBodyPart;
				}
			}
			else
			{
				newHtmlBody = text;
			}

			bool htmlSetToZero = false;
			// Setting HtmlBodyPart can fill TextBodyPart. If there was no text part before, it is
			// set back to null afterwards so that no text part appears.
			if (TextBodyPart == null)
			{
				htmlSetToZero = true;
			}

			HtmlBodyPart = newHtmlBody;

			if (htmlSetToZero)
				TextBodyPart = null;
		}
    
		#endregion

		#region Function: ProcessASPNETForm

		public void ProcessASPNETForm(Control page, bool send)
		{
			// Every field is looked up under this id prefix followed by the property name. When
			// nothing is found the lookup returns null, and the property keeps its current value.
			string aspControlId = aspNetEmailInternal.StringDecoder.Decode("ᓊᓎᓖ");
			string formvalue = null;

			formvalue = GetControlOrRequestValue(page, aspControlId + aspNetEmailInternal.StringDecoder.Decode("ᒫᓘᓍᓢ"));
			if (formvalue != null) Body = formvalue;
		
			formvalue = null;
			formvalue = GetControlOrRequestValue(page, aspControlId + aspNetEmailInternal.StringDecoder.Decode("ᒪᓕᓝᒽᓎᓡᓝ"));
			if (formvalue != null) AltText = formvalue;
			
			formvalue = null;
			formvalue = GetControlOrRequestValue(page, aspControlId + aspNetEmailInternal.StringDecoder.Decode("ᒬᓑᓊᓛᒼᓎᓝ"));
			if (formvalue != null) CharSet = formvalue;
			
			formvalue = null;
			formvalue = GetControlOrRequestValue(page, aspControlId + aspNetEmailInternal.StringDecoder.Decode("ᒫᓘᓍᓢᒯᓘᓛᓖᓊᓝ"));
			// Enum values are trimmed and parsed ignoring case. An unknown name throws, and the
			// fields after it are not read.
			if (formvalue != null) BodyFormat = (MailFormat)Enum.Parse(typeof (MailFormat), formvalue.Trim(), true);
			
			formvalue = null;
			formvalue = GetControlOrRequestValue(page, aspControlId + aspNetEmailInternal.StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒽᓛᓊᓗᓜᓏᓎᓛᒮᓗᓌᓘᓍᓒᓗᓐ"));
			if (formvalue != null) ContentTransferEncoding = (MailEncoding)Enum.Parse(typeof (MailEncoding), formvalue.Trim(), true);

			formvalue = null;
			formvalue = GetControlOrRequestValue(page, aspControlId + aspNetEmailInternal.StringDecoder.Decode("ᒱᓝᓖᓕᒫᓘᓍᓢᒹᓊᓛᓝ"));
			// These are applied after Body, so posted HTML or text body parts take effect after
			// the plain body value.
			if (formvalue != null) HtmlBodyPart = formvalue;
		
			formvalue = null;
			formvalue = GetControlOrRequestValue(page, aspControlId + aspNetEmailInternal.StringDecoder.Decode("ᒽᓎᓡᓝᒫᓘᓍᓢᒹᓊᓛᓝ"));
			if (formvalue != null) TextBodyPart = formvalue;

			formvalue = null;
			formvalue = GetControlOrRequestValue(page, aspControlId + aspNetEmailInternal.StringDecoder.Decode("ᒼᓞᓋᓓᓎᓌᓝ"));
			if (formvalue != null) Subject = formvalue;

			formvalue = null;
			formvalue = GetControlOrRequestValue(page, aspControlId + aspNetEmailInternal.StringDecoder.Decode("ᒹᓛᓒᓘᓛᓒᓝᓢ"));
			if (formvalue != null) Priority = (MailPriority)Enum.Parse(typeof (MailPriority), formvalue.Trim(), true);
		
			formvalue = null;

			// The send uses only the values collected above plus whatever was set before this
			// call.
			if (send)
				this.Send();
		}
		#endregion


		#region Reconnect()
		/// <summary>
		/// Call this function when you will be reusing the socket connection to the mail server.  This function
		/// will take care of closing any open connection, and re-establishing the socket with the remote mail server.
		/// </summary>
		public bool Reconnect()
		{
			//--------------------
			// Disconnect if we are connected
			//--------------------
			if (this.connection != null && this.connected == true)
			{
				// Disconnect errors are written to the log but not rethrown, so the reconnect
				// still goes ahead.
				try
				{
					this.SendQuit();
				}
				catch (System.Exception ex)
				{
					this.WriteLog(aspNetEmailInternal.StringDecoder.Decode("ᒪᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᓝᓘᒉᓐᓛᓊᓌᓎᓏᓞᓕᓕᓢᒉᓜᓑᓞᓝᒉᓍᓘᓠᓗᒉᓊᓗᓢᒉᓘᓙᓎᓗᒉᓌᓘᓗᓗᓎᓌᓝᓒᓘᓗᓜᒗᒉᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓠᓊᓜᒉᓛᓎᓌᓘᓛᓍᓎᓍᒕᒉᓋᓞᓝᒉᓗᓘᓝᒉᓛᓊᓒᓜᓎᓍᒣᒉᓄ") + ex.Message + aspNetEmailInternal.StringDecoder.Decode("ᓆᑶᑳ"));
				}
			}
        
			// The connection is closed even when it was not marked as connected, which clears any
			// half-open state.
			this.CloseConnection();
        
			//--------------------
			// Reconnect
			//--------------------
			bool success = true;
        
			try
			{
				// If ConnectToServer fails, that is reported as an SmtpConnectionException carrying the
				// original message. So this method returns only when the reconnect has succeeded.
				this.ConnectToServer();
			}
			catch (System.Exception ex)
			{
				success = false;
				throw new SmtpConnectionException(aspNetEmailInternal.StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓛᓎᓌᓘᓗᓗᓎᓌᓝᒉᓝᓘᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᒑᓜᒒᒗᒉᒻᓎᓌᓘᓗᓗᓎᓌᓝᓒᓘᓗᒉᓊᓋᓘᓛᓝᓎᓍᒗᒉᒽᓑᓎᒉᓞᓗᓍᓎᓛᓕᓢᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓛᓎᓙᓘᓛᓝᓎᓍᒉ") + ex.Message);
			}
			return success;
		}
		#endregion

		#region SaveToFile()

		/// <summary>
		/// Save a complete embodiment of the current email message including all attachments inside a single file.
		/// This file can be reloaded by the EmailMessage.
		/// </summary>
		/// <param name="path">The path where the current EmailMessage will be stored.  If path is a directory, then
		/// the current date and time will be used to auto-create a filename.</param>
		/// <returns></returns>
		public bool SaveToFile(string path)
		{
			//--------------------------------------------------
			// If the path supplied is a directory, create file name based on current date
			//--------------------------------------------------
			if (Directory.Exists(path) == true)
			{	
				// Get the current date as a part of the file name.
				String dateString = DateTime.Now.ToString(aspNetEmailInternal.StringDecoder.Decode("ᓢᓢᓢᓢᒖᒶᒶᒖᓍᓍᒗᒱᒱᒗᓖᓖᒗᓜᓜᒗᓏᓏᓏᓏᒗᓎᓅᓖᓕ"));
			
				// Attach the directory name and the date string to the appropriate variables.
				path = Path.Combine(path, dateString);
			}
			// The true argument is passed on to the overload unchanged, and its result is
			// returned.
			return SaveToFile(path, true);
		}
		#endregion
	}
}

using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Xml.Serialization;
using aspNetEmailInternal;

namespace aspNetEmail
{
	[ CLSCompliant( true ) ]
	[ Serializable() ]
	public partial class EmailMessage : IDisposable
	{
		#region Fields

		internal static MessageHeader SharedMimeHelper;
		public string OAuthString;
		internal NameValueCollection BccAddresses;
		internal NameValueCollection CarbonCopyAddresses;
		private string contentLocationText;
		private DeliveryNotification DeliveryNotice;
		private string fromText;
		private IPEndPoint localEndPoint;
		private int reconnectAttempts;
		private int reconnectDelay;
		private bool msPickupDotStuffEnabled;
		private Encoding encodingOverride;
		private NtlmAuthentication ntlmState;
		private PopBeforeSmtp popBeforeSmtp;
		private SmtpProxy proxyValue;
		private string replyToDisplayName;
		private string replyToAddress;
		private string senderField;
		private string senderAddress;
		private string senderDisplayName;
		private string serverValue;
		private SmtpAuthentication Authentication;
		private string messageBody;
		private string smtpDataFilePath;
		private SmtpGreeting Greeting;
		private object tagValue;
		internal NameValueCollection CcAddresses;
		private XAccounting Accounting;
		[ NonSerialized ]
		private ErrorEventHandler errorHandler;
		private EmailMessage.MMRowProgress mmRowProgressHandler;
		private BeforeQueueWriteEventHandler beforeQueueWriteHandler;
		[ NonSerialized ]
		private BeforeRowMergeEventHandler beforeRowMergeHandler;
		[ NonSerialized ]
		private MergedRowSentEventHandler mergedRowSentHandler;
		[ NonSerialized ]
		private BeforeEmailSendEventHandler beforeEmailSendHandlers;
		[ NonSerialized ]
		private SmtpServerResponseEventHandler smtpResponseHandler;
		[ NonSerialized ]
		private BeforeSmtpSendEventHandler beforeSmtpSendHandler;
		[ NonSerialized ]
		private BeforeSocketSendEventHandler beforeSocketSendHandler;
		private LogEventHandler LogHandler;
		[ NonSerialized ]
		private RenderEmailContentsEventHandler renderContentsHandler;
		private string ReplyTo2;
		private ArrayList attachmentList;
		private string baseEfnValue;
		private string bodyText;
		private MailFormat bodyFormatValue;
		private bool bCancelMailMerge;
		private bool checkNewLinesEnabled;
		private bool confirmReadEnabled;
		private string contentType;
		private MailEncoding bodyEncoding;
		private string charsetName;
		private string charSetHeaderValue;
		private ArrayList embeddedObjectList;
		private string customHeader;
		private bool forceHeaderEncodingEnabled;
		private string defaultFrom;
		private string fromDisplayName;
		private MailEncoding headerEncoding;
		private bool ignoreRecipientErrorsEnabled;
		private Encoding encoding;
		private Encoding headerEncoding2;
		private string SenderDomain;
		private string QueueFolder;
		private bool connected;
		private MailPriority importanceLevel;
		private bool includeStackTrace;
		private StringBuilder log;
		private bool logBodyEnabled;
		private bool logDebugEnabled;
		private bool ForceLogging;
		private bool loggingEnabled;
		private bool logOverwriteEnabled;
		private string logFilePath;
		private ArrayList mailMergeSuccessList;
		private string MessageId2;
		private ArrayList mimeParts;
		private string OpenDelimiter;
		private string CloseDelimiter;
		private string PickupFolder;
		private string organizationValue;
		private string passwordValue;
		private string SmtpServer;
		private int portNumber;
		private MailPriority priorityValue;
		private MailPriority msPriority;
		private MailPriority headerPriority;
		private string extraHeaders;
		private string ccColumn;
		private bool requestReadReceipt;
		private string readReceiptAddress;
		private string fileNameColumn;
		private string recipients;
		private MailSensitivity sensitivity;
		private string HostName;
		private string lastResponse;
		private System.ComponentModel.ISynchronizeInvoke synchronizer;
		private bool throwExceptionEnabled;
		private string organization;
		private int timeOutSeconds;
		private string customText;
		private MailPriority fallbackPriority;
		private string ClientCertificate;
		private string BaseUrl;
		private bool trackingEnabled;
		private string customHeader2;
		private string errorContext;
		private int wordWrapLength;
		private string boundary;
		private string lineBreak;
		private Exception lastException;
		private bool exceptionRaised;
		private ISocketTransport connection;
		private Encoding activeEncoding;
		private bool RequiresAuthentication;
		private object externalSocketHandle;
		private NameValueCollection additionalHeaders;
		private string Subject2;
		private string additionalHeaders2;
		private bool headerWritten;
		private NameValueCollection CustomHeaders;
		private string eventLogMachineName;
		private string eventLogSource;
		private int eventLogId;
		private EventLogEntryType eventLogEntryType;
		private bool disposed;

		#endregion

		#region Public Properties

		/// <summary>
		/// Alt text displayed when the email was sent in HTML format 
		/// but viewed with a text only email program.
		/// </summary>
		public string AltText
		{
			get { return ReplyTo2; }
			set
			{
				// Setting alt text always switches the body format to HTML.
				ReplyTo2 = value;
				bodyFormatValue = MailFormat.Html;
			}
		}

		/// <summary>
		/// The attachments to include to this message.
		/// </summary>
		[ XmlArray ( "Attachments" )]
		[ XmlArrayItem ( "Attachment", typeof ( Attachment ) )]
		public ArrayList Attachments
		{
			get { return attachmentList; }
			set { attachmentList = value; }
		}

		/// <summary>
		/// The base EFN value for this message.
		/// </summary>
		public string BaseEFN
		{
			get { return baseEfnValue; }
			set { baseEfnValue = value; }
		}

		/// <summary>
		/// The Blind Carbon Copy Recipients for the message.
		/// </summary>
		public string Bcc
		{
			get { return JoinKeys ( BccAddresses ); }
			set
			{
				// Assigning always replaces the previous Bcc list. Null or empty leaves it cleared
				// rather than keeping the old recipients.
				BccAddresses = null;

				if ( value == null || value.Length == 0 )
					return;

				// Any of these three separator characters means a list. Without one, the whole
				// string is passed to AddBcc as a single recipient.
				if ( value.IndexOf ( StringDecoder.Decode ( "ᒥ" ) ) > -1 || 
					value.IndexOf ( StringDecoder.Decode ( "ᒉ" ) ) > -1 ||
					value.IndexOf ( StringDecoder.Decode ( "ᒋ" ) ) > -1 )
				{
					string [] addresses = AddressParser2.SplitAddresses ( value );
					foreach ( string address in addresses )
					{
						AddressParser rfc822 = null;
						// If an entry fails to parse, or parses with no address, the raw entry
						// text is added instead, so nothing in the list is dropped.
						try
						{
							rfc822 = new AddressParser ( address );
						}
						catch
						{
							rfc822 = null;
						}
						// Only the bare address is passed to AddBcc, so any display name in the
						// entry is discarded for Bcc.
						if ( rfc822 != null && rfc822.EmailAddress != null && rfc822.EmailAddress.Trim().Length > 0 )
							AddBcc ( rfc822.EmailAddress );
						else
							AddBcc ( address );
					}
					return;
				}
				else
				{
					AddBcc ( value );
				}
			}
		}

		/// <summary>
		/// The Blind Carbon Copy Recipients for the message.
		/// </summary>
		[ XmlIgnore ]
		public NameValueCollection BccRecipients
		{
			get 
			{
				// The collection is created on first access, so callers can add to it directly.
				// Assigning the string Bcc property replaces it.
				if ( BccAddresses == null )
					BccAddresses = new NameValueCollection ();

				return BccAddresses;
			}
			set { BccAddresses = value; }
		}

		public bool BccVisible
		{
			get { return bccVisibleEnabled; }
			set { bccVisibleEnabled = value; }
		}

		/// <summary>
		/// The body of message.
		/// </summary>
		public string Body
		{
			get { return bodyText; }
			set { bodyText = value; }
		}

		/// <summary>
		/// The format of the message body. Valid values include: text and html.
		/// </summary>
		public MailFormat BodyFormat
		{
			get { return bodyFormatValue; }
			set { bodyFormatValue = value; }
		}

		/// <summary>
		/// A boundary string used for multi-part Mime messages.
		/// </summary>
		public string Boundary
		{
			get { return boundary; }
			set { boundary = value; }
		}

		/// <summary>
		/// Allows you to cancel the sending of mail merge messages.
		/// </summary>
		public bool CancelMailMerge
		{
			get { return bCancelMailMerge; }
			set { bCancelMailMerge = value; }
		}

		/// <summary>
		/// Whether to cache the address fields for SMTP delivery.
		/// </summary>
		public bool CacheForSmtp
		{
			get { return autoSendEnabled; }
			set { autoSendEnabled = value; }
		}

		/// <summary>
		/// The Carbon Copy Recipients for the message.
		/// </summary>
		public string Cc
		{
			get { return JoinKeys ( CarbonCopyAddresses ); }
			set
			{
				// Assigning always replaces the previous Cc list. Null or empty leaves it cleared.
				CarbonCopyAddresses = null;

				if ( value == null || value.Length == 0 )
					return;

				// Any of these three separator characters means a list. Without one, the whole
				// string goes to AddCc unparsed.
				if ( value.IndexOf ( StringDecoder.Decode ( "ᒥ" ) ) > -1 || 
					value.IndexOf ( StringDecoder.Decode ( "ᒉ" ) ) > -1 ||
					value.IndexOf ( StringDecoder.Decode ( "ᒋ" ) ) > -1 )
				{
					string [] addresses = AddressParser2.SplitAddresses ( value );
					foreach ( string address in addresses )
					{
						AddressParser rfc822 = null;
						try
						{
							rfc822 = new AddressParser ( address );
						}
						catch
						{
							rfc822 = null;
						}
						// Unlike Bcc, a parsed display name is kept and passed along with the
						// address. Entries that fail to parse are added as raw text.
						if ( rfc822 != null && rfc822.EmailAddress != null && rfc822.EmailAddress.Trim().Length > 0 )
						{
							if ( rfc822.DisplayName != null && rfc822.DisplayName.Length > 0 )
								AddCc ( rfc822.EmailAddress, rfc822.DisplayName );
							else
								AddCc ( rfc822.EmailAddress );
						}
						else
							AddCc ( address );
					}
					return;
				}
				else
				{
						AddCc ( value );
				}
			}
		}

		/// <summary>
		/// The Carbon Copy Recipients for the message.
		/// </summary>
		[ XmlIgnore ]
		public NameValueCollection CcRecipients
		{
			get 
			{
				// Created on first access. Assigning the string Cc property replaces it.
				if ( CarbonCopyAddresses == null )
					CarbonCopyAddresses = new NameValueCollection ();

				return CarbonCopyAddresses;
			}
			set { CarbonCopyAddresses = value; }
		}

		/// <summary>
		/// The Character Set to specify in the content-type headers.
		/// </summary>
		public string CharSet
		{
			get { return charsetName; }
			set 
			{ 
				charsetName = value;
				charSetHeaderValue = value;
				// Setting a charset also resets CharSetHeader. When the lowercased charset lacks
				// this substring and the body is still 7bit, the transfer encoding is raised to
				// quoted-printable. Any other encoding is left as it was.
				if ( value != null && 
							value.ToLower ( CultureInfo.CurrentCulture ).IndexOf ( StringDecoder.Decode ( "ᓞᓜᒖᓊᓜᓌᓒᓒ" ) ) < 0 &&
							bodyEncoding == MailEncoding.Bit7 )
					bodyEncoding = MailEncoding.QuotedPrintable;
			}
		}

		/// <summary>
		/// The Character Set to use for the message headers instead of the message body.
		/// </summary>
		public string CharSetHeader
		{
			get { return charSetHeaderValue; }
			set { charSetHeaderValue = value; }
		}

		/// <summary>
		/// Check for lines longer than 1000 characters for MS Exchange email quirks.
		/// </summary>
		public bool CheckNewLines
		{
			get { return checkNewLinesEnabled; }
			set { checkNewLinesEnabled = value; }
		}

		/// <summary>
		/// Indicates whether a confirm to read to: header should be added to the message.s 
		/// </summary>
		public bool ConfirmRead
		{
			get { return confirmReadEnabled; }
			set { confirmReadEnabled = value; }
		}

		/// <summary>
		/// The Multi-purpose Internet Mail Extensions (MIME) content type to set on the message.
		/// </summary>
		public string ContentType
		{
			get { return contentType; }
			set { contentType = value; }
		}

		/// <summary>
		/// The Content Location URL for the email message.
		/// </summary>
		public string ContentLocation
		{
			get { return contentLocationText; }
			set { contentLocationText = value; }
		}

		/// <summary>
		/// The Content-Transfer-Encoding to use with message body.
		/// </summary>
		public MailEncoding ContentTransferEncoding
		{
			get { return bodyEncoding; }
			set { bodyEncoding = value; }
		}

		/// <summary>
		/// The date field to put in the message header.
		/// </summary>
		public string Date
		{
			get { return customHeader; }
			set { customHeader = value; }
		}

		/// <summary>
		/// Notification options for delivery confirmation with SMTP servers that
		/// support RFC 1891.
		/// </summary>
		public DeliveryNotification DeliveryNotification
		{
			get { return DeliveryNotice; }
			set { DeliveryNotice = value; }
		}

		/// <summary>
		/// The embedded objects to include this message.
		/// </summary>
		[ XmlArray ( "EmbeddedObjects" )]
		[ XmlArrayItem ( "EmbeddedObject", typeof ( EmbeddedObject ) )]
		public ArrayList EmbeddedObjects
		{
			get { return embeddedObjectList; }
			set { embeddedObjectList = value; }
		}

		/// <summary>
		/// Whether to enableUndisclosedRecipient support for SMTP Relay servers.
		/// </summary>
		public bool EnableUndisclosedRecipient
		{
			get { return encodeHeaders; }
			set { encodeHeaders = value; }
		}

		/// <summary>
		/// Force encoding of headers even if the sender and receipient domains match.
		/// </summary>
		public bool ForceHeaderEncoding
		{
			get { return forceHeaderEncodingEnabled; }
			set { forceHeaderEncodingEnabled = value; }
		}

		/// <summary>
		/// The Sender of the message.
		/// </summary>
		public string From
		{
			get { return fromText; }
			set 
			{
				fromText = value;

				// Null clears the address and the display name as well as the raw text.
				if ( value == null )
				{
					defaultFrom = null;
					fromDisplayName = null;
					return;
				}

				string val = value.Trim ();
				// A blank value blanks all three fields, but processing continues, so the
				// delimiter check and parsing still run on the empty string.
				if ( val.Length == 0 )
				{
					fromText = String.Empty;
					defaultFrom = String.Empty;
					fromDisplayName = String.Empty;
				}

				// A whole value wrapped in the mail-merge delimiters (case-insensitive) is stored
				// as the address unparsed, to be filled per row. Both delimiters must be set for
				// this check to apply.
				if (
						OpenDelimiter != null &&
						CloseDelimiter != null &&
						val.ToLower ().StartsWith ( OpenDelimiter.ToLower () ) &&
						val.ToLower ().EndsWith ( CloseDelimiter.ToLower () )
				   )
				{
					defaultFrom = val;
					return;
				}


				// If parsing fails, or yields no address, the previous FromAddress and FromName
				// are kept while From holds the new text.
				AddressParser rfc822 = null;
				try
				{
					rfc822 = new AddressParser ( val );
				}
				catch
				{
					rfc822 = null;
				}
				if ( rfc822 != null && rfc822.EmailAddress != null && rfc822.EmailAddress.Trim().Length > 0 )
				{
					defaultFrom = rfc822.EmailAddress.Trim ();
					// A value without a display name does not clear the existing FromName.
					if ( rfc822.DisplayName != null && rfc822.DisplayName.Length > 0 )
						fromDisplayName = rfc822.DisplayName;
				}
			}
		}

		/// <summary>
		/// The Name of the Sender of the message.
		/// </summary>
		public string FromName
		{
			get { return fromDisplayName; }
			set { fromDisplayName = value; }
		}

		/// <summary>
		/// The email address of the Sender of the message.
		/// </summary>
		public string FromAddress
		{
			get { return defaultFrom; }
			set 
			{
				if ( value == null )
				{
					defaultFrom = null;
					return;
				}
				
				// Only a valid address or a merge field is stored. Anything else goes to
				// HandleError and the old value stays.
				if ( IsValidEmail ( value ) )
				{
					defaultFrom = value;
					return;
				}
					
				if ( MessageUtilities.IsMergeField ( value, this ) )
				{
					defaultFrom = value;
					return;
				}
						
				HandleError ( String.Empty,new Exception ( StringDecoder.Decode ( "ᒽᓑᓎᒉᒯᓛᓘᓖᒪᓍᓍᓛᓎᓜᓜᒉᓒᓜᒉᓗᓘᓝᒉᓜᓢᓗᓝᓊᓌᓝᓒᓌᓊᓕᓕᓢᒉᓌᓘᓛᓛᓎᓌᓝᒕᒉᓋᓊᓜᓎᓍᒉᓞᓙᓘᓗᒉᓝᓑᓎᒉᓙᓊᓝᓝᓎᓛᓗᒉᓜᓎᓝᒉᓋᓢᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒗᒿᓊᓕᓒᓍᓊᓝᓎᒻᓎᓐᒮᓡᒣᒉ" ) + 
					ValidateRegEx + 
					StringDecoder.Decode ( "ᒉᒽᓘᒉᓝᓞᓛᓗᒉᓙᓛᓎᓕᓒᓖᓒᓗᓊᓛᓢᒉᓎᓖᓊᓒᓕᒉᓊᓍᓍᓛᓎᓜᓜᒉᓜᓢᓗᓝᓊᓡᒉᓌᓑᓎᓌᓔᓒᓗᓐᒉᓘᓏᓏᒕᒉᓜᓎᓝᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒗᒿᓊᓕᓒᓍᓊᓝᓎᒪᓍᓍᓛᓎᓜᓜᒉᒦᒉᓏᓊᓕᓜᓎᒗ" ) ) );
			}
		}

		/// <summary>
		/// The encoded word syntax to use for headers when encoding is needed.
		/// </summary>
		public MailEncoding HeaderEncoding
		{
			get { return headerEncoding; }
			set { headerEncoding = value; }
		}

		/// <summary>
		/// Collection of strings to add as headers to the message.
		/// </summary>
		[ XmlIgnore ]
		public NameValueCollection Headers
		{
			get { return CustomHeaders; }
			set { CustomHeaders = value; }
		}

		/// <summary>
		/// An array of strings to add as headers to the message. Strings should be in the format of: HeaderName: HeaderValue
		/// </summary>
		public string [] HeaderArray
		{
			get
			{
				string [] headerArray = new String [0];
				if ( CustomHeaders != null && CustomHeaders.Count > 0 )
				{
					headerArray = new String [ CustomHeaders.Count ];
					int i = 0;
					foreach ( string key in CustomHeaders )
					{
						// Each entry is rebuilt as key, separator, value. Keys with several values
						// appear once, with the collection's joined value.
						headerArray [ i ] = key + StringDecoder.Decode ( "ᒣᒉ" ) + CustomHeaders [ key ];
						i++;
					}
				}
				return headerArray;
			}
			set 
			{ 
				// Null or an empty array discards every custom header. A non-empty array merges
				// into the existing collection instead.
				if ( value == null || value.Length == 0 )
				{
					CustomHeaders = new NameValueCollection ();
					return;
				}

				if ( CustomHeaders == null )
					CustomHeaders = new NameValueCollection ();

				foreach ( string headerString in value )
				{
					if ( headerString == null || headerString.Trim().Length == 0 )
						continue;

					// A line with no separator gets an empty key and an empty value. A repeated
					// key overwrites the earlier value. The whitespace after the separator is
					// dropped, so the getter's output reads back unchanged.
					int index = headerString.IndexOf ( StringDecoder.Decode ( "ᒣ" ) );
					String key = String.Empty;
					String val = String.Empty;
					if ( index > -1 )
					{
						key = headerString.Substring ( 0, index ).Trim ();
						if ( index + 1 <= headerString.Length )
							val = headerString.Substring ( index + 1 ).TrimStart ();
					}
					CustomHeaders [ key ] = val;
				}
			}
		}

		/// <summary>
		/// Sets or gets the HTML body part. If set this method creates a text body part for the text-only email clients.
		/// </summary>
		[ XmlIgnore ]
		public string HtmlBodyPart
		{
			get 
			{
				MimeBodyPart bp_html = FindBodyPart ( ByteFormatter.MailFormatToMessageType ( MailFormat.Html ) );
				if ( bp_html != null )
					return bp_html.Body;
				return null;				
			}
			set
			{
				// Null removes the HTML part. It does not remove a text part that was generated
				// from it.
				if ( value == null )
				{
					ClearMimeBodyPart ( ByteFormatter.MailFormatToMessageType ( MailFormat.Html ) );
					return;
				}
				
				// A plain-text alternative is generated from the HTML only when no text part
				// exists yet, so an explicit TextBodyPart set earlier is kept.
				MimeBodyPart bp_text = FindBodyPart ( ByteFormatter.MailFormatToMessageType ( MailFormat.Text ) );


				if ( bp_text == null )
				{
					String alttext = HtmlToPlainText ( value );
					bp_text = new MimeBodyPart ( alttext, MailFormat.Text );
					bp_text.WordWrapLen = wordWrapLength;
					AddMimeBodyPart ( bp_text );
				}

				MimeBodyPart bp_html = new MimeBodyPart ( value, MailFormat.Html );
				bp_html.WordWrapLen = wordWrapLength;
				AddMimeBodyPart ( bp_html );
			}
		}

		/// <summary>
		/// Continue trying to send message to remaining recipients in the to, cc, and bcc fields when one of the recipients
		/// returns an error.
		/// </summary>
		public bool IgnoreRecipientErrors
		{
			get { return ignoreRecipientErrorsEnabled; }
			set { ignoreRecipientErrorsEnabled = value; }
		}

		/// <summary>
		/// Character Encoding to use to translate the string to a byte array
		/// </summary>
		[ XmlIgnore ]
		public Encoding InternalEncoding
		{
			get { return encoding; }
			set { encoding = value; }
		}

		/// <summary>
		/// Encoding to use to encode the message headers.
		/// </summary>
		[ XmlIgnore ]
		public Encoding InternalEncodingHeader
		{
			get { return headerEncoding2; }
			set { headerEncoding2 = value; }
		}

		/// <summary>
		/// Optional IP address that shoule be used instead of DNS MX.
		/// </summary>
		public String IMailHost
		{
			get { return SenderDomain; }
			set { SenderDomain = value; }
		}

		/// <summary>
		/// Path to the iMail spool directory.
		/// </summary>
		public String IMailSpoolDirectory
		{
			get { return QueueFolder; }
			set { QueueFolder = value; }
		}

		/// <summary>
		/// High, Normal or Low.
		/// </summary>
		public MailPriority Importance
		{
			get { return importanceLevel; }
			set { importanceLevel = value; }
		}

		/// <summary>
		/// Whether or not the is currently connected to the network.
		/// </summary>
		public bool IsConnected
		{
			get { return connected; }
			set { connected = value; }
		}

		/// <summary>
		/// The local endpoint for the TCP connection.
		/// </summary>
		[ XmlIgnore ]
		public IPEndPoint LocalEndPoint
		{
			get { return localEndPoint; }
			set { localEndPoint = value; }
		}

		/// <summary>
		/// A stringbuilder containing the logged data.
		/// </summary>
		public StringBuilder Log
		{
			get { return log; }
			set { log = value; }
		}	

		/// <summary>
		/// Write exceptions to the event viewers application log.
		/// </summary>
		public bool LogExceptionToEventLog
		{
			get { return includeStackTrace; }
			set { includeStackTrace = value; }
		}

		/// <summary>
		/// Saves a collection of log data to memory.
		/// </summary>
		public bool LogInMemory
		{
			get { return ForceLogging; }
			set { ForceLogging = value; }
		}

		/// <summary>
		/// Logging permits a string of log data to be maintained in the Log property.
		/// </summary>
		public bool Logging
		{
			get { return loggingEnabled; }
			set
			{
				loggingEnabled = value;
				// Turning logging on creates the log buffer if needed. Turning it off keeps the
				// existing contents.
				if ( loggingEnabled == true && log == null )
					log = new StringBuilder ();
			}
		}

		/// <summary>
		/// Logging the body of the email permits the body of the email 
		/// to be logged along with the other properties of the message.
		/// </summary>
		public bool LogBody
		{
			get { return logBodyEnabled; }
			set { logBodyEnabled = value; }
		}

		/// <summary>
		/// Write debug lines to the log.
		/// </summary>
		public bool LogDebugStatements
		{
			get { return logDebugEnabled; }
			set { logDebugEnabled = value; }
		}

		/// <summary>
		/// Overwrite any existing log files.
		/// </summary>
		public bool LogOverwrite
		{
			get { return logOverwriteEnabled; }
			set { logOverwriteEnabled = value; }
		}

		/// <summary>
		/// The physical path to the log file.
		/// </summary>
		public String LogPath
		{
			get { return logFilePath; }
			set 
			{
				// When the value names an existing directory, a file name built from the current
				// time is appended, so each assignment logs to a new file. Any other value, such
				// as a file path, is stored unchanged.
				if ( value != null && 
					 value.Length > 0 && 
					 Directory.Exists ( value ) )
				{
					String dateStr = DateTime.Now.ToString ( StringDecoder.Decode ( "ᓢᓢᓢᓢᒖᒶᒶᒖᓍᓍᒗᒱᒱᒗᓖᓖᒗᓜᓜᒗᓏᓏᓏᓏᒗᓕᓘᓅᓐ" ) );
					value = Path.Combine ( value, dateStr );
				}

				logFilePath = value;
			}
		}

		/// <summary>
		/// Max length of header line to emit.
		/// </summary>
		public int MaximumHeaderLength 
		{
			get 
			{
				// Values below 1 are replaced by a configured constant, both here and in the
				// setter, so callers never see zero or a negative length.
				if ( maximumHeaderLengthValue < 1 )
					maximumHeaderLengthValue = ConfigStrings.NumberOne;
				return maximumHeaderLengthValue;
			}
			set 
			{
				if ( value < 1 )
				{
					maximumHeaderLengthValue = ConfigStrings.NumberOne;
					return;
				}
				maximumHeaderLengthValue = value;
			}
		}

		/// <summary>
		/// An ArrayList of lines that were written to the to SMTP server with a 250.
		/// </summary>
		[ XmlIgnore ]
		public ArrayList MailMergeSuccess
		{
			get { return mailMergeSuccessList; }
			set { mailMergeSuccessList = value; }
		}

		/// <summary>
		/// The number of times to try to reconnect to the server if the connection drops 
		/// in the middle of the SMTP transaction.
		/// </summary>
		public int MailMergeReconnectAttempts
		{
			get { return reconnectAttempts; }
			set 
			{
				// Zero is accepted and means no reconnect attempts. Negative values throw instead
				// of being clamped.
				if ( value > -1 )
				{
					reconnectAttempts = value;
				}
				else
				{
					throw new System.ArgumentOutOfRangeException ( 
						StringDecoder.Decode ( "ᒶᓊᓒᓕᒶᓎᓛᓐᓎᒻᓎᓌᓘᓗᓗᓎᓌᓝᒪᓝᓝᓎᓖᓙᓝᓜ" ),
						StringDecoder.Decode ( "ᒶᓊᓒᓕᒶᓎᓛᓐᓎᒻᓎᓌᓘᓗᓗᓎᓌᓝᒪᓝᓝᓎᓖᓙᓝᓜᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓕᓎᓜᓜᒉᓝᓑᓊᓗᒉᓣᓎᓛᓘᒗ" ) );
				}
			}
		}

		/// <summary>
		/// The delay in seconds to wait before trying to reconnect to the Server in the SMTP transaction.
		/// </summary>
		public int MailMergeReconnectDelay
		{
			get { return reconnectDelay; }
			set 
			{
				// Zero is accepted. Negative delays throw.
				if ( value > -1 )
				{
					reconnectDelay = value;
				}
				else
				{
					throw new System.ArgumentOutOfRangeException ( 
						StringDecoder.Decode ( "ᒶᓊᓒᓕᒶᓎᓛᓐᓎᒻᓎᓌᓘᓗᓗᓎᓌᓝᒭᓎᓕᓊᓢ" ),
						StringDecoder.Decode ( "ᒶᓊᓒᓕᒶᓎᓛᓐᓎᒻᓎᓌᓘᓗᓗᓎᓌᓝᒭᓎᓕᓊᓢᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓕᓎᓜᓜᒉᓝᓑᓊᓗᒉᓣᓎᓛᓘᒗ" ) );
				}
			}
		}

		/// <summary>
		/// Optional message-id to use when sending this message.
		/// </summary>
		public String MessageId
		{
			get { return MessageId2; }
			set { MessageId2 = value; }
		}

		/// <summary>
		/// The mime body parts to include with this message.
		/// </summary>
		[ XmlArray ( "MimeBodyParts" )]
		[ XmlArrayItem ( "MimeBodyPart", typeof ( MimeBodyPart ) )]
		public ArrayList MimeBodyParts
		{
			get { return mimeParts; }
			set { mimeParts = value; }
		}

		/// <summary>
		/// The mail merge place holder prefix token.
		/// </summary>
		public String MMPrefix
		{
			get { return OpenDelimiter; }
			set 
			{ 
				// Null is routed to HandleError and the previous prefix stays. The prefix is also
				// used by From to recognise merge fields.
				if ( value != null )
					OpenDelimiter = value;
				else
					HandleError ( String.Empty, new EmailException ( StringDecoder.Decode ( "ᒽᓑᓎᒉᒶᒶᒹᓛᓎᓏᓒᓡᒉᓟᓊᓕᓞᓎᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ" ) ) );
			}
		}

		/// <summary>
		/// The mail merge place holder suffix token.
		/// </summary>
		public String MMSuffix
		{
			get { return CloseDelimiter; }
			set 
			{ 
				// Null is routed to HandleError and the previous suffix stays.
				if ( value != null )
				{
					CloseDelimiter = value;
				}
				else
				{
					HandleError ( String.Empty, new EmailException ( StringDecoder.Decode ( "ᒽᓑᓎᒉᒶᒶᒼᓞᓏᓏᓒᓡᒉᒿᓊᓕᓞᓎᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ" ) ) );
				}
			}
		}

		/// <summary>
		/// Drop the generated email file into this folder and iis SMTP service will send it 
		/// rather than talking to iis SMTP service over the network.
		/// </summary>
		public String MSPickupDirectory
		{
			get { return PickupFolder; }
			set { PickupFolder = value; }
		}

		/// <summary>
		/// Insert an extra "." before any “.” in the line.
		/// </summary>
		public bool MSPickupDotStuff
		{
			get { return msPickupDotStuffEnabled; }
			set { msPickupDotStuffEnabled = value; }
		}
		
		/// <summary>
		/// Character Encoding to use to translate the string to a byte array
		/// for writing to the NetworkStream.
		/// </summary>
		[ XmlIgnore ]
		public Encoding NetworkEncoding
		{
			get { return encodingOverride; }
			set { encodingOverride = value; }
		}

		/// <summary>
		/// The NTLM object to use to provide SMTP and POP3 Authentication
		/// </summary>
		public NtlmAuthentication Ntlm
		{
			get 
			{
				// Created on first access, so setting Password always has an object to update.
				if ( ntlmState == null )  
					ntlmState = new NtlmAuthentication ();
				return ntlmState;
			}
			set { ntlmState = value; }
		}

		/// <summary>
		/// The Organization message header value.
		/// </summary>
		public String Organization
		{
			get { return organizationValue; }
			set { organizationValue = value; }
		}

		/// <summary>
		/// The password to use for authentication.
		/// </summary>
		public String Password
		{
			get { return passwordValue; }
			// This also sets the NTLM password, creating the NTLM object on first use.
			set { passwordValue = value; Ntlm.Password = value; }
		}

		/// <summary>
		/// The POP object to use to connect to a POP3 server before sending an SMTP message.
		/// </summary>
		public PopBeforeSmtp PopBeforeSmtp
		{
			get { return popBeforeSmtp; }
			set 
			{ 
				popBeforeSmtp = value; 
				// The back reference is set only when the POP object has none, so an object
				// already tied to another message keeps that link.
				if ( popBeforeSmtp != null && popBeforeSmtp.EmailMessage == null )
					popBeforeSmtp.EmailMessage = this;
			}
		}

		/// <summary>
		/// The TCP/IP port to connect to for SMTP traffic.
		/// </summary>
		public int Port
		{
			get { return portNumber; }
			set { portNumber = value; }
		}

		/// <summary>
		/// High, Normal or Low.
		/// </summary>
		public MailPriority Priority
		{
			get { return priorityValue; }
			set { priorityValue = value; }
		}

		/// <summary>
		/// High, Normal or Low. Adds a MS-Priority MIME header.
		/// </summary>
		public MailPriority PriorityMS
		{
			get { return msPriority; }
			set { msPriority = value; }
		}

		/// <summary>
		/// High, Normal or Low. Adds an X-Priority MIME header.
		/// </summary>
		public MailPriority PriorityX
		{
			get { return headerPriority; }
			set { headerPriority = value; }
		}

		/// <summary>
		/// The SMTP proxy to use to connect to the SMTP server.
		/// </summary>
		public SmtpProxy Proxy
		{
			get { return proxyValue; }
			set { proxyValue = value; }
		}

		/// <summary>
		/// Raw headers to add before the message body.
		/// </summary>
		public String RawHeaders
		{
			get { return extraHeaders; }
			set { extraHeaders = value; }
		}

		/// <summary>
		/// Inserts a ReplyTo: header in the message.
		/// </summary>
		public String ReplyTo
		{
			get { return ccColumn; }
			set { ccColumn = value; }
		}

		/// <summary>
		/// The name for the ReplyTo header.
		/// </summary>
		public String ReplyToName
		{
			get { return replyToDisplayName; }
			set { replyToDisplayName = value; }
		}

		/// <summary>
		/// The email address for the ReplyToName
		/// </summary>
		public String ReplyToAddress
		{
			get { return replyToAddress; }
			set { replyToAddress = value; }
		}

		/// <summary>
		/// Whether the message must have at least one recipient.
		/// </summary>
		public bool RequireRecipients
		{
			get { return requireRecipientsEnabled; }
			set { requireRecipientsEnabled = value; }
		}

		/// <summary>
		/// Indicates whether a return recipt should be sent to the Return-Receipt-To 
		/// field when an email has been delivered to the server.
		/// </summary>
		public bool ReturnReceipt
		{
			get { return requestReadReceipt; }
			set { requestReadReceipt = value; }
		}

		/// <summary>
		/// The email address that the return receipt message is sent to.
		/// </summary>
		public String ReturnReceiptAddress
		{
			get { return readReceiptAddress; }
			set 
			{
				// Only a valid address or a merge field is stored. Anything else goes to
				// HandleError and the previous address stays.
				if ( IsValidEmail ( value ) )
				{
					readReceiptAddress = value;
					return;
				}
					
				if ( MessageUtilities.IsMergeField ( value, this ) )
				{
					readReceiptAddress = value;
					return;
				}
						
				HandleError ( String.Empty,new Exception ( StringDecoder.Decode ( "ᒽᓑᓎᒉᒻᓎᓝᓞᓛᓗᒻᓎᓌᓎᓒᓙᓝᒪᓍᓍᓛᓎᓜᓜᒉᓒᓜᒉᓗᓘᓝᒉᓜᓢᓗᓝᓊᓌᓝᓒᓌᓊᓕᓕᓢᒉᓌᓘᓛᓛᓎᓌᓝᒕᒉᓋᓊᓜᓎᓍᒉᓞᓙᓘᓗᒉᓝᓑᓎᒉᓙᓊᓝᓝᓎᓛᓗᒉᓜᓎᓝᒉᓋᓢᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒗᒿᓊᓕᓒᓍᓊᓝᓎᒻᓎᓐᒮᓡᒣᒉ" ) + 
					ValidateRegEx + 
					StringDecoder.Decode ( "ᒉᒽᓘᒉᓝᓞᓛᓗᒉᓙᓛᓎᓕᓒᓖᓒᓗᓊᓛᓢᒉᓎᓖᓊᓒᓕᒉᓊᓍᓍᓛᓎᓜᓜᒉᓜᓢᓗᓝᓊᓡᒉᓌᓑᓎᓌᓔᓒᓗᓐᒕᒉᓜᓎᓝᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒗᒿᓊᓕᓒᓍᓊᓝᓎᒪᓍᓍᓛᓎᓜᓜᒉᒦᒉᓏᓊᓕᓜᓎᒗ" ) ) );
			}
		}

		/// <summary>
		/// The address to receive "bounce" messages.
		/// </summary>
		public String ReversePath
		{
			get { return fileNameColumn; }
			set 
			{
				// Null clears the bounce address. Other values must be a valid address or a merge
				// field, or they go to HandleError and are not stored.
				if ( value == null ) 
				{
					fileNameColumn = null;
					return;
				}

				if ( IsValidEmail ( value ) )
				{
					fileNameColumn = value;
					return;
				}
					
				if ( MessageUtilities.IsMergeField ( value, this ) )
				{
					fileNameColumn = value;
					return;
				}
						
				HandleError ( 
					String.Empty,
					new Exception ( 
						StringDecoder.Decode ( "ᒽᓑᓎᒉᒻᓎᓟᓎᓛᓜᓎᒹᓊᓝᓑᒉᓒᓜᒉᓗᓘᓝᒉᓜᓢᓗᓝᓊᓌᓝᓒᓌᓊᓕᓕᓢᒉᓌᓘᓛᓛᓎᓌᓝᒕᒉᓋᓊᓜᓎᓍᒉᓞᓙᓘᓗᒉᓝᓑᓎᒉᓙᓊᓝᓝᓎᓛᓗᒉᓜᓎᓝᒉᓋᓢᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒗᒿᓊᓕᓒᓍᓊᓝᓎᒻᓎᓐᒮᓡᒣᒉ" ) + 
						ValidateRegEx +
						StringDecoder.Decode ( "ᒉᒽᓘᒉᓝᓞᓛᓗᒉᓙᓛᓎᓕᓒᓖᓒᓗᓊᓛᓢᒉᓎᓖᓊᓒᓕᒉᓊᓍᓍᓛᓎᓜᓜᒉᓜᓢᓗᓝᓊᓡᒉᓌᓑᓎᓌᓔᓒᓗᓐᒕᒉᓜᓎᓝᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒗᒿᓊᓕᓒᓍᓊᓝᓎᒪᓍᓍᓛᓎᓜᓜᒉᒦᒉᓏᓊᓕᓜᓎᒗ" )
					) );
			}
		}

		/// <summary>
		/// Normal, personal, private or confidential.
		/// </summary>
		public MailSensitivity Sensitivity
		{
			get { return sensitivity; }
			set { sensitivity = value; }
		}

		/// <summary>
		/// Inserts a Sender: header in the message.
		/// </summary>
		public String Sender
		{
			get { return senderField; }
			set { senderField = value; }
		}

		/// <summary>
		/// The email address for the Sender field.
		/// </summary>
		public String SenderAddress
		{
			get { return senderAddress; }
			set { senderAddress = value; }
		}

		/// <summary>
		/// The name for the Sender field.
		/// </summary>
		public String SenderName
		{
			get { return senderDisplayName; }
			set { senderDisplayName = value; }
		}

		/// <summary>
		/// The SMTP server to connect to for sending this email message.
		/// </summary>
		public String Server
		{
			get { return serverValue; }
			set
			{
				// The raw value is kept in Server. The host actually used is derived separately.
				// For example, "host:587" gives host "host" and port 587.
				serverValue = value;
				recipients = value;
				try
				{
					// The position must be above zero, so a leading separator is ignored. More
					// than one separator also leaves the whole string as the host.
					if ( serverValue != null && serverValue.IndexOf ( StringDecoder.Decode ( "ᒣ" ) ) > 0 )
					{
						String [] values = serverValue.Split ( new char [] { ':' } );
						if ( values.Length == 2 )
						{
							recipients = values [ 0 ].Trim ();
							portNumber = Int32.Parse ( values [ 1 ].Trim () );
						}
					}
				}
				catch
				{
					// If the port cannot be parsed, the host falls back to the full string and the
					// previous port is kept.
					recipients = serverValue;
				}
			}
		}


		/// <summary>
		/// The mode to use to authenticate outgoing SMTP messages.
		/// </summary>
		public SmtpAuthentication SmtpAuthentication
		{
			get { return Authentication; }
			set { Authentication = value; }
		}

		/// <summary>
		/// Shorten the timeout if no response is ready after writing to the network stream.
		/// </summary>
		public bool SmartTimeOut
		{
			get { return smartTimeOutEnabled; }
			set { smartTimeOutEnabled = value; }
		}

		/// <summary>
		/// Raw SMTP Wire data to pass to the SmtpServer (bypass class and build your own email).
		/// </summary>
		public String SmtpData
		{
			get { return messageBody; }
			set 
			{ 
				// Assigning raw SMTP data also sets bodyEncodeAllowed, including from
				// SmtpDataFile.
				bodyEncodeAllowed = true;
				messageBody = value; 
			}
		}

		public String SmtpDataFile
		{
			get { return smtpDataFilePath; }
			set 
			{ 
				smtpDataFilePath = value; 
				if ( smtpDataFilePath != null && smtpDataFilePath.Trim().Length > 0 )
				{
					// With no encoding configured, the default encodings are initialised first.
					// Encoding.Default is the fallback if that still leaves none.
					if ( encoding == null )
					{
						InitializeEncodings ();
						if ( encoding == null )
						{
							encoding = Encoding.Default;
						}
					}

					// The file is read at assignment time, so later changes to the file are not
					// seen until the property is set again.
					byte [] byteArr = ByteFormatter.GetFileContent ( smtpDataFilePath );
					SmtpData = encoding.GetString ( byteArr );
				}
			}
		}

		/// <summary>
		/// The Hello to send with the Hello response.
		/// </summary>
		public String SmtpHello
		{
			get { return HostName; }
			set { HostName = value; }
		}
		
		/// <summary>
		/// Override the default SmtpGreeting response.
		/// </summary>
		public SmtpGreeting SmtpGreeting
		{
			get { return Greeting; }
			set { Greeting = value; }
		}

		/// <summary>
		/// The response from the SmtpServer.
		/// </summary>
		public String SmtpHelloResponse
		{
			get { return lastResponse; }
			set { lastResponse = value; }
		}

		/// <summary>
		/// Byte array size to split message into and sned to Server.
		/// </summary>
		public int SocketBufferLength
		{
			get { return chunkSize; }
			set { chunkSize = value; }
		}

		/// <summary>
		/// Sleep the given milliseconds after sending each SocketBufferLength chunk.
		/// </summary>
		public int SocketBufferPause
		{
			get { return chunkDelayMs; }
			set { chunkDelayMs = value; }
		}

		/// <summary>
		/// The Subject of the message.
		/// </summary>
		public String Subject
		{
			get { return organization; }
			set { organization = value; }
		}

		/// <summary>
		/// Only send the email address and not the name portion for the from.
		/// </summary>
		public bool SuppressEmailName
		{
			get { return mergeRowsEnabled; }
			set { mergeRowsEnabled = value; }
		}

		/// <summary>
		/// The synchronizing object connecting to the SMTP server.
		/// </summary>
		[ XmlIgnore ]
		public System.ComponentModel.ISynchronizeInvoke SynchronizingObject
		{
			get { return synchronizer; }
			set { synchronizer = value; }
		}

		/// <summary>
		/// An object to hold user defined data.
		/// </summary>
		public Object Tag
		{
			get { return tagValue; }
			set { tagValue = value; }
		}

		/// <summary>
		/// Sets or gets the text body part. You can also use this to create a text body part to display to text-only email clients.
		/// </summary>
		[ XmlIgnore ]
		public string TextBodyPart
		{
			get 
			{
				MimeBodyPart bp_text = FindBodyPart ( ByteFormatter.MailFormatToMessageType ( MailFormat.Text ) );
				if ( bp_text != null )
					return bp_text.Body;
				return null;				
			}

			set
			{
				// Null removes the text part. Any other value adds a new text part using the
				// current word wrap length.
				if ( value == null )
				{
					ClearMimeBodyPart ( ByteFormatter.MailFormatToMessageType ( MailFormat.Text ) );
					return;
				}

				MimeBodyPart bp_text = new MimeBodyPart ( value, MailFormat.Text );
				bp_text.WordWrapLen = wordWrapLength;
				AddMimeBodyPart ( bp_text );
			}
		}

		/// <summary>
		/// The number of seconds to wait before timing out.
		/// </summary>
		public int TimeOut
		{
			get { return timeOutSeconds; }
			set 
			{ 
				// Negative timeouts become 1 second. Zero is stored as given.
				if ( value < 0 ) 
				{ 
					timeOutSeconds = 1;
				}
				else
				{ 
					timeOutSeconds = value; 
				}
			}
		}

		/// <summary>
		/// Whether to throw an exception when there is a problem connecting to the SMTP server.
		/// </summary>
		public bool ThrowException
		{
			get { return throwExceptionEnabled; }
			set { throwExceptionEnabled = value; }
		}

		#endregion
	}
}

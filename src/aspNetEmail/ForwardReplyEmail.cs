using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using aspNetEmail;
using aspNetEmailInternal;

namespace aspNetEmail
{
    /// <summary>
    /// ForwardReplyEmail is used to construct new email messages that forward
    /// an original email message.
    /// </summary>
    [Serializable()]
    [System.CLSCompliant(true)]
    public class ForwardReplyEmail
    {
        private string _NewPlainBody;
        private string _NewHtmlBody;
        private string _NewPlainSignature;
        private string _NewHtmlSignature;
        private bool _IsRendered;
        #region Public Properties

        private bool _ConvertToPlainText;

        /// <summary>
        /// Get or set a value indicating whether to convert the new HTML body to plain text.
        /// The default value is false.
        /// </summary>
        public bool ConvertToPlainText
        {
            get
            {
                return (_ConvertToPlainText);
            }
            set
            {
                _ConvertToPlainText = value;
            }
        }

        private EmailMessage _OriginalMessage;

        /// <summary>
        /// Get or set the original message.  The original message is the message to be forwarded.
        /// </summary>
        public EmailMessage OriginalMessage
        {
            get
            {
                return (_OriginalMessage);
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("OriginalMessage");
                }
                _OriginalMessage = value;
            }
        }

        private EmailMessage _FormattedMessage;

        /// <summary>
        /// Get or set the new, forwarded message.  This property is normally worked with only after
        /// the Render method has been called.  It can also be used to set the message being constructed after
        /// its Load method has been called.
        /// </summary>
        public EmailMessage FormattedMessage
        {
            get
            {
                return (_FormattedMessage);
            }
            set
            {
                _FormattedMessage = value;
            }
        }

        private bool _SendAsAttachment;

        /// <summary>
        /// Get or set a value indicating whether to send the original message as an attachment in the
        /// new forwarded message.  The default value is false.
        /// </summary>
        public bool SendAsAttachment
        {
            get
            {
                return (_SendAsAttachment);
            }
            set
            {
                _SendAsAttachment = value;
            }
        }

        private string _LinePrefix;

        /// <summary>
        /// Get or set a string to use as a line prefix in the formatted original message text.
        /// The default value is "&gt; ".
        /// </summary>
        public string LinePrefix
        {
            get
            {
                return (_LinePrefix);
            }
            set
            {
                // Null is stored as an empty string, so PrefixLines never receives a null prefix
                // from this property.
                if (value == null)
                {
                    _LinePrefix = String.Empty;
                    return;
                }
                _LinePrefix = value;
            }
        }

        private string _OriginalMessageHtmlPrefix = "<p>Begin forwarded message</p><table border=\"1\" cellspacing=\"2\" cellpadding=\"6\" bordercolor=\"#FF0000\"><tr><td>";

        /// <summary>
        /// Get or set a string containing the HTML tags to insert before the original HTML message
        /// in a forwarded HTML message.  The default value is "&lt;p&gt;Begin forwarded message&lt;/p&gt;
        /// &lt;table border=\"1\" cellspacing=\"2\" cellpadding=\"6\" bordercolor=\"#FF0000\"&gt;&lt;tr&gt;&lt;td&gt;".  This
        /// setting can also be left empty, though it results in a less obvious visual cue that
        /// a message has been forwarded.
        ///</summary>
        public string OriginalMessageHtmlPrefix
        {
            get
            {
                return (_OriginalMessageHtmlPrefix);
            }
            set
            {
                _OriginalMessageHtmlPrefix = value;
            }
        }

        private string _OriginalMessageHtmlSuffix = "</td></tr></table>";

        /// <summary>
        /// Get or set a string containing the HTML tags to insert after the original HTML message
        /// in a forwarded HTML message.  The default value is "&lt;/td&gt;&lt;/tr&gt;&lt;/table&gt;".  This
        /// setting can also be left empty, though it results in a less obvious visual cue that a
        /// message has been forwarded.
        /// </summary>
        public string OriginalMessageHtmlSuffix
        {
            get
            {
                return (_OriginalMessageHtmlSuffix);
            }
            set
            {
                _OriginalMessageHtmlSuffix = value;
            }
        }

        private string _OriginalMessageBoundary;

        /// <summary>
        /// Get or set a string indicating the boundary between the new outgoing message and the
        /// original incoming message that is being forwarded.
        /// </summary>
        public string OriginalMessageBoundary
        {
            get
            {
                return (_OriginalMessageBoundary);
            }
            set
            {
                _OriginalMessageBoundary = value;
            }
        }

        private bool _RemoveAttachments;

        /// <summary>
        /// Get or set a value indicating whether to clear the attachments of the
        /// original message in the formatted forwarded message.  The default
        /// value is false.
        /// </summary>
        public bool RemoveAttachments
        {
            get
            {
                return (_RemoveAttachments);
            }
            set
            {
                _RemoveAttachments = value;
            }
        }

        private bool _RemoveEmbeddedObjects;

        /// <summary>
        /// Get or set a value indicating whether to clear the embedded objects
        /// in the Original Message.  The default value is false.
        /// </summary>
        public bool RemoveEmbeddedObjects
        {
            get
            {
                return (_RemoveEmbeddedObjects);
            }
            set
            {
                _RemoveEmbeddedObjects = value;
            }
        }

        private string _SubjectPrefix;

        /// <summary>
        /// Get or set the string that will prefix the new forwarded message's subject.  The default
        /// value is an empty string.
        /// </summary>
        public string SubjectPrefix
        {
            get
            {
                return (_SubjectPrefix);
            }
            set
            {
                _SubjectPrefix = value;
            }
        }


        #endregion

        #region Public methods
        /// <summary>
        /// Create a ForwardReplyEmail object with default settings.
        /// After instantiating, at least use the Load, LoadBinary, LoadFile, 
        /// LoadStream or LoadString methods to load the message to be
        /// forwarded and the Render method to create the forwarded message.
        /// </summary>
        public ForwardReplyEmail()
        {
            _ConvertToPlainText = false;
            // Default text for OriginalMessageBoundary. It is written directly before the quoted
            // header in both plain and HTML output.
            _OriginalMessageBoundary = "-----" + " Original Message - From: - To: - Cc: - Bcc: -" + "-----";
            _SendAsAttachment = false;
            _RemoveAttachments = false;
            _RemoveEmbeddedObjects = false;
            _SubjectPrefix = String.Empty;
            _LinePrefix = "> ";
        }

        /// <summary>
        /// Create a ForwardReplyEmail object with default settings and a known original message.
        /// After instantiating, at least use the Render method to create the forwarded message.
        /// </summary>
        /// <param name="originalMessage">An EmailMessage object representing the message that is to be forwarded.</param>
        public ForwardReplyEmail(EmailMessage originalMessage) : this()
        {
            // This bypasses the property setter, so null is accepted here. It is only caught later
            // when Render runs.
            _OriginalMessage = originalMessage;
        }

        /// <summary>
        /// Set the text of the body of the new message, in both plain text
        /// and HTML formats.
        /// </summary>
        /// <param name="text">The text to set the body to.</param>
        public void BodyText(string text)
        {
            BodyText(text, MailFormat.Text);

            // The HTML version is made by starting every line with "<p>". Example: "Hi\r\nBob"
            // becomes "<p>Hi\r\n<p>Bob". No closing tags are added and the text is not
            // HTML-encoded.
            string formattedText = PrefixLines(text, "<p>");

            BodyText(formattedText, MailFormat.Html);
        }

        /// <summary>
        /// Set the text of the body of the new message in a specific format.
        /// </summary>
        /// <param name="text">The text to set the body to.</param>
        /// <param name="format">The format of the text parameter.</param>
        public void BodyText(string text, MailFormat format)
        {
            // Any format other than Text is stored as the HTML body.
            if (format == MailFormat.Text)
            {
                _NewPlainBody = text;
                return;
            }

            _NewHtmlBody = text;
        }

        /// <summary>
        /// Set the signature of the new message, in both plain text
        /// and HTML formats. The signatures will be placed after the body
        /// of the new message but before the original message being forwarded.
        /// </summary>
        /// <param name="signature">The text to set the signature to.</param>
        public void SignatureText(string signature)
        {
            SignatureText(signature, MailFormat.Text);

            // This follows the same "<p>" line prefixing as BodyText. Example: "Regards\nAnn"
            // becomes "<p>Regards\n<p>Ann".
            string formattedSignature = PrefixLines(signature, "<p>");

            SignatureText(formattedSignature, MailFormat.Html);
        }

        /// <summary>
        /// Set the signature of the new message in a specific format.
        /// </summary>
        /// <param name="signature">The text to set the signature of the new message to.</param>
        /// <param name="format">The format of the signature parameter</param>
        public void SignatureText(string signature, MailFormat format)
        {
            // Any format other than Text is stored as the HTML signature.
            if (format == MailFormat.Text)
            {
                _NewPlainSignature = signature;
                return;
            }

            _NewHtmlSignature = signature;
        }

        /// <summary>
        /// Load an email message to forward from byte array.
        /// If parameter "throwException" is not set, use default.
        /// </summary>
        /// <param name="emailData">
        /// Parameter "emailData" specifies the email message in raw form in byte array.
        /// The definition should compile with the Internet Message Format.
        /// </param>
        public void LoadBinary(byte[] emailData)
        {
            LoadBinary(emailData, true);
        }

        /// <summary>
        /// Load an email message from byte array specifying whether exception is to be thrown.
        /// If encoding is not set, the system default encoding is used.
        /// </summary>
        /// <param name="emailData">
        /// Parameter "emailData" specifies the email message in raw form in byte array.
        /// The definition should compile with the Internet Message Format.
        /// </param>
        /// <param name="throwException">
        /// Parameter "throwException" specifies whether an exception should be thrown or not.
        /// </param>
        public void LoadBinary(byte[] emailData, bool throwException)
        {
            LoadBinary(emailData, throwException, Encoding.Default);
        }
        
        /// <summary>
        /// Load an email message from byte array specifying whether exception should be thrown
        ///  and the receiving Encoding.
        /// If encoding is not set, system default is used.
        /// </summary>
        /// <param name="emailData">
        /// Parameter "emailData" specifies the email message in raw form in byte array.
        /// The definition should compile with the Internet Message Format.
        /// </param>
        /// <param name="throwException">
        /// Parameter "throwException" specifies whether an exception should be thrown or not.
        /// </param>
        /// <param name="encoding">
        /// Parameter "encoding" specifies <see cref="System.Text.Encoding">encoding</see> to use
        /// when parsing the message.
        /// </param>
        public void LoadBinary(byte[] emailData, bool throwException, Encoding encoding)
        {
            // An empty array is rejected with the same ArgumentNullException as null.
            if (emailData == null || emailData.Length == 0)
            {
                throw new ArgumentNullException("emailData");
            }
            if (encoding == null)
            {
                encoding = Encoding.Default;
            }


            // The whole array is wrapped and parsed through LoadStream, so all Load overloads
            // share one parser.
            MemoryStream stream = new MemoryStream(emailData);

            LoadStream(stream, throwException, encoding);

            stream = null;
        }

        /// <summary>
        /// Load the message to be forwarded from a file.
        /// If parameter "throwException" is not set, use default.
        /// </summary>
        /// <param name="emailPath">
        /// Parameter "emailPath" specifies the email file path to load the message from.
        /// The definition should compile with the Internet Message Format.
        /// </param>
        public void LoadFile(string emailPath)
        {
            LoadFile(emailPath, true);
        }

        /// <summary>
        /// Load the message to be forwarded from file with exception handling specified.
        /// If encoding is not set, the system default encoding is used.
        /// </summary>
        /// <param name="emailPath">
        /// Parameter "emailPath" specifies the email file path to load the message from.
        /// The definition should compile with the Internet Message Format.
        /// </param>
        /// <param name="throwException">
        /// Parameter "throwException" specifies whether an exception should be thrown or not.
        /// </param>
        public void LoadFile(string emailPath, bool throwException)
        {
            LoadFile(emailPath, throwException, Encoding.Default);
        }

        /// <summary>
        /// Load the message to be forwarded from file, specifying whether exception should be thrown
        /// and the receiving Encoding.
        /// If encoding is not set, system default is used.
        /// </summary>
        /// <param name="emailPath">
        /// Parameter "emailPath" specifies the email file path to load the message from.
        /// The definition should compile with the Internet Message Format.
        /// </param>
        /// <param name="throwException">
        /// Parameter "throwException" specifies whether an exception should be thrown or not.
        /// </param>
        /// <param name="encoding">
        /// Parameter "encoding" specifies <see cref="System.Text.Encoding">encoding</see> to use
        /// when parsing the message.
        /// </param>
        public void LoadFile(string emailPath, bool throwException, Encoding encoding)
        {
            // An empty path is rejected like null. A missing file raises a plain Exception before
            // any stream is opened.
            if (emailPath == null || emailPath.Length == 0)
            {
                throw new ArgumentNullException("emailPath");
            }

            if (!File.Exists(emailPath))
            {
                throw new Exception("File " + emailPath + " does not exist.");
            }

            if (encoding == null)
            {
                encoding = Encoding.Default;
            }

            FileStream stream = File.OpenRead(emailPath);
            LoadStream(stream, throwException, encoding);
            stream.Close();
        }

        /// <summary>
        /// Load the message to be forwarded from stream.
        /// If parameter "throwException" is not set, use default.
        /// </summary>
        /// <param name="emailStream">
        /// Parameter "emailStream" specifies the email stream to load the message from.
        /// The definition should compile with the Internet Message Format.
        /// </param>
        public void LoadStream(Stream emailStream)
        {
            LoadStream(emailStream, true);
        }
              
        /// <summary>
        /// Load the message to be forwarded from stream, specifying whether exception should be thrown.
        /// If encoding is not set, the system default encoding is used.
        /// </summary>
        /// <param name="emailStream">
        /// Parameter "emailStream" specifies the email stream to load the message from.
        /// The definition should compile with the Internet Message Format.
        /// </param>
        /// <param name="throwException">
        /// Parameter "throwException" specifies whether an exception should be thrown or not.
        /// </param>
        public void LoadStream(Stream emailStream, bool throwException)
        {
            LoadStream(emailStream, throwException, Encoding.Default);
        }

        /// <summary>
        /// Load the message to be forwarded from a stream, specifying whether exception should
        /// be thrown and the receiving Encoding.
        /// </summary>
        /// <param name="emailStream">
        /// Parameter "emailStream" specifies the email stream to load the message from.
        /// The definition should compile with the Internet Message Format.
        /// </param>
        /// <param name="throwException">
        /// Parameter "throwException" specifies whether an exception should be thrown or not.
        /// </param>
        /// <param name="encoding">
        /// Parameter "encoding" specifies <see cref="System.Text.Encoding">encoding</see> to use
        /// when parsing the message.
        /// </param>
        public void LoadStream(Stream emailStream, bool throwException, Encoding encoding)
        {
            if (emailStream == null)
            {
                throw new ArgumentNullException("emailStream");
            }

            if (encoding == null)
            {
                encoding = Encoding.Default;
            }

            // Replaces any previously loaded original message. Whether a parse failure throws or
            // returns is governed by throwException.
            _OriginalMessage = MimePart.ParseStream(emailStream, encoding, throwException);
        }

        /// <summary>
        /// Load the email message to be forwarded from string.
        /// If parameter "throwException" is not set, use default.
        /// </summary>
        /// <param name="emailContents">
        /// Parameter "emailContents" specifies the email message content to load the message from.
        /// The definition should compile with the Internet Message Format.
        /// </param>
        public void LoadString(string emailContents)
        {
            LoadString(emailContents, true);
        }

        /// <summary>
        /// Load the email message to be forwarded from string with exception handling specified.
        /// If encoding is not set, the system default encoding is used.
        /// </summary>
        /// <param name="emailContents">
        /// Parameter "emailContents" specifies the email message content to load the message from.
        /// The definition should compile with the Internet Message Format.
        /// </param>
        /// <param name="throwException">
        /// Parameter "throwException" specifies whether an exception should be thrown or not.
        /// </param>
        public void LoadString(string emailContents, bool throwException)
        {
            LoadString(emailContents, throwException, Encoding.Default);
        }

        /// <summary>
        /// Load the email message to be forwarded from string, specifying whether exception should be thrown
        /// and the receiving Encoding.
        /// </summary>
        /// <param name="emailContents">
        /// Parameter "emailContents" specifies the email message content to load the message from.
        /// The definition should compile with the Internet Message Format.
        /// </param>
        /// <param name="throwException">
        /// Parameter "throwException" specifies whether an exception should be thrown or not.
        /// </param>
        /// <param name="encoding">
        /// Parameter "encoding" specifies <see cref="System.Text.Encoding">encoding</see> to use
        /// when parsing the message.
        /// </param>
        public void LoadString(string emailContents, bool throwException, Encoding encoding)
        {
            // An empty string is rejected like null.
            if (emailContents == null || emailContents.Length == 0)
            {
                throw new ArgumentNullException("emailContents");
            }
            if (encoding == null)
            {
                encoding = Encoding.Default;
            }

            _OriginalMessage = MimePart.ParseString(emailContents, encoding, throwException);
        }

        /// <summary>
        /// Render the forwarded message from the original message and any
        /// plain text and HTML body and signature text that has been set.
        /// </summary>
        public virtual void Render()
        {
            // Render needs an original message. The other settings all have defaults from the
            // constructor.
            if (_OriginalMessage == null)
            {
                throw new ArgumentNullException("In order to render a forwarded or replied message, at least the OriginalMessage property " +
                                                "must be set. This can be done either from loading an incoming email message, setting the OriginalMessage property " +
                                                "that isn't defined in ForwardReplyEmail.cs, or by setting the OriginalMessage property to a known NewMessage object. You may have used the " +
                                                "LoadBinary, LoadFile, LoadStream, or LoadString methods to try to load a message into an instance of this class, but they may not have " +
                                                "been any valid incoming email, which created the error seen. Or, since no OriginalMessage was defined in any way, this exception is " +
                                                "being thrown now.");
            }

            // An existing FormattedMessage is reused rather than replaced. This lets a caller
            // prepare the outgoing message (recipients and the like) before rendering. Bodies and
            // the subject are overwritten, but attachments and embedded objects are added to
            // whatever is already there.
            if (_FormattedMessage == null)
            {
                _FormattedMessage = new EmailMessage();
            }
            // Only the priority is carried over from the original's metadata. Recipients are not
            // copied.
            _FormattedMessage.Priority = _OriginalMessage.Priority;

            string fromAddress = _OriginalMessage.FromAddress;
            string fromName = _OriginalMessage.FromName;

            // The attachments and embedded objects are cleared on the original message object
            // itself, not on a copy. After Render, OriginalMessage no longer holds them. A second
            // Render, or any later use of that object, sees them as removed.
            if (_RemoveAttachments)
            {
                _OriginalMessage.ClearAttachments();
            }

            if (_RemoveEmbeddedObjects)
            {
                _OriginalMessage.ClearEmbeddedObjects();
            }

            // The subject is computed after the removal steps and before any body is built. It
            // depends only on the original subject and SubjectPrefix.
            string subject = OriginalMessageSubjectWithPrefix();

            _FormattedMessage.Subject = subject;

            // Render picks exactly one layout. The checks run in this order: forced plain text
            // first, then a multipart original, then a single-part HTML original, and anything
            // else is treated as plain text. Moving a branch changes which layout a message with
            // both parts gets. In this branch the new plain signature is never appended, only
            // _NewPlainBody. The HTML body and HTML signature are ignored here.
            if (_ConvertToPlainText)
            {
                string newPlainMessage = string.Empty;

                if (_NewPlainBody != null)
                {
                    newPlainMessage = _NewPlainBody;
                }

                newPlainMessage += OriginalPlainTextFormatted();

                _FormattedMessage.BodyFormat = MailFormat.Text;
                _FormattedMessage.Body = newPlainMessage;

                if (_SendAsAttachment)
                {
                    _FormattedMessage.AddAttachment(_OriginalMessage.ToAttachment());
                }
                else
                {
                    AddOriginalAttachments();
                }
            }
            else if (_OriginalMessage.MimeBodyParts != null && _OriginalMessage.MimeBodyParts.Count > 0)
            {
                bool hasHtml = true;

                string originalHtml = OriginalHtmlTextFormatted();
                if (originalHtml == null)
                {
                    hasHtml = false;
                }

                // The new body and signature go first. The quoted original is appended after them
                // further down, so the signature always sits above the forwarded content.
                _FormattedMessage.TextBodyPart = _NewPlainBody;
                if (_NewPlainSignature != null && _NewPlainSignature.Length > 0)
                {
                    _FormattedMessage.TextBodyPart += _NewPlainSignature;
                }

                if (hasHtml)
                {
                    _FormattedMessage.HtmlBodyPart = _NewHtmlBody;

                    if (_NewHtmlSignature != null && _NewHtmlSignature.Length > 0)
                    {
                        _FormattedMessage.HtmlBodyPart += _NewHtmlSignature;
                    }
                }

                // SendAsAttachment replaces quoting. The original becomes a single attachment, and
                // its text, attachments and embedded objects are not copied in separately.
                if (_SendAsAttachment)
                {
                    _FormattedMessage.AddAttachment(_OriginalMessage.ToAttachment());
                }
                else
                {
                    _FormattedMessage.TextBodyPart += OriginalPlainTextFormatted();
                    if (hasHtml)
                    {
                        _FormattedMessage.HtmlBodyPart += OriginalHtmlTextFormatted();
                    }
                    AddOriginalAttachments();
                    // Embedded objects are copied only when an HTML body can reference them. The
                    // plain-text branches never call this.
                    AddOriginalEmbeddedObjects();
                }
            }
            else if (_OriginalMessage.BodyFormat == MailFormat.Html)
            {
                _FormattedMessage.BodyFormat = MailFormat.Html;

                _FormattedMessage.Body = _NewHtmlBody;
                if (_NewHtmlSignature != null && _NewHtmlSignature.Length > 0)
                {
                    _FormattedMessage.Body += _NewHtmlSignature;
                }

                if (_SendAsAttachment)
                {
                    _FormattedMessage.AddAttachment(_OriginalMessage.ToAttachment());
                }
                else
                {
                    _FormattedMessage.Body += OriginalHtmlTextFormatted();
                    AddOriginalAttachments();
                    AddOriginalEmbeddedObjects();
                }
            }
            else
            {
                _FormattedMessage.BodyFormat = MailFormat.Text;

                _FormattedMessage.Body = _NewPlainBody;
                if (_NewPlainSignature != null && _NewPlainSignature.Length > 0)
                {
                    _FormattedMessage.Body += _NewPlainSignature;
                }

                if (_SendAsAttachment)
                {
                    _FormattedMessage.AddAttachment(_OriginalMessage.ToAttachment());
                }
                else
                {
                    _FormattedMessage.Body += OriginalPlainTextFormatted();
                    AddOriginalAttachments();
                }
            }

            // ToEmailMessage checks this flag so that it renders at most once. Changing properties
            // after a render has no effect unless Render is called again explicitly.
            _IsRendered = true;
        }

        /// <summary>
        /// Returns the forwarded message as an EmailMessage object.
        /// </summary>
        /// <returns>An EmailMessage object.</returns>
        public EmailMessage ToEmailMessage()
        {
            // Render runs only if it has not run yet. Later calls return the same FormattedMessage
            // instance.
            if (!_IsRendered)
            {
                Render();
            }

            return _FormattedMessage;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Render the subject of the forwarded email message including the subject prefix.
        /// </summary>
        /// <returns>Returns a string containing the new subject.</returns>
        private string OriginalMessageSubjectWithPrefix()
        {
            // A null subject is treated as empty, so the prefix test below never runs on null.
            string subjectWithPrefix = String.Empty;

            if (_OriginalMessage.Subject != null)
            {
                subjectWithPrefix = _OriginalMessage.Subject;
            }

            // The comparison ignores case and leading/trailing spaces on the subject, but not on
            // the prefix. Example: with prefix "FW:", the subject "  fw: Hello" is left as is,
            // while "Hello" becomes "FW:Hello". An empty prefix always matches StartsWith, so the
            // subject is left unchanged. No space is inserted between the prefix and the subject.
            if (_SubjectPrefix != null && 
                !(subjectWithPrefix.ToLower().Trim().StartsWith(_SubjectPrefix.ToLower())))
            {
                subjectWithPrefix = _SubjectPrefix + subjectWithPrefix;
            }

            return subjectWithPrefix;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Render and return the plain text header for the original
        /// message being forwarded.
        /// </summary>
        /// <returns>Returns a string containing the text.</returns>
        public virtual string OriginalPlainTextHeader()
        {
            if (_OriginalMessage == null)
            {
                return string.Empty;
            }

            // The plain header lists From, To (when present), Cc (when present), Date and Subject.
            // Each line ends in CRLF, and one extra CRLF separates the header from the quoted
            // body. Date and Subject lines are written even when their values are null.
            StringBuilder header = new StringBuilder();

            header.Append("-----Original Message-----");

            if (_OriginalMessage.FromName != null)
            {
                // With both set, the line reads " From: Name: <addr>".
                header.Append(" From: " + _OriginalMessage.FromName + ": ");
            }
            if (_OriginalMessage.FromAddress != null)
            {
                header.AppendFormat("<{0}>", _OriginalMessage.FromAddress);
            }
            header.Append("\r\n");

            // Render the to addresses
            NameValueCollection recipient = _OriginalMessage.GetToList();
            if (recipient != null && recipient.Count > 0)
            {
                header.Append("To: ");
                header.Append(_OriginalMessage.FormatAddressHeader(recipient));
                header.Append("\r\n");
            }

            // Render the CC addresses
            recipient = _OriginalMessage.GetCcList();
            if (recipient != null && recipient.Count > 0)
            {
                header.Append("Cc: ");
                header.Append(_OriginalMessage.FormatAddressHeader(recipient));
                header.Append("\r\n");
            }

            // Render the date of the original message
            header.Append("Date: ");
            if (_OriginalMessage.Date != null)
            {
                header.Append(_OriginalMessage.Date);
            }
            header.Append("\r\n");

            // Render the subject of the original message
            header.Append("Subject: ");
            if (_OriginalMessage.Subject != null)
            {
                header.Append(_OriginalMessage.Subject);
            }
            header.Append("\r\n");

            // Terminate the individual field header
            header.Append("\r\n");

            return header.ToString();
        }

        /// <summary>
        /// Render and return the HTML header for the original message being forwarded.
        /// </summary>
        /// <returns>Returns a string containing the text.</returns>
        public virtual string OriginalHtmlTextHeader()
        {
            if (_OriginalMessage == null)
            {
                return string.Empty;
            }

            // The From name falls back to the address when the name is null or blank. Every value
            // taken from the message is HTML-encoded before insertion, except the date produced by
            // DateTime formatting.
            StringBuilder htmlHeader = new StringBuilder();

            htmlHeader.Append("<table border=\"0\" cellspacing=\"2\" cellpadding=\"0\"><tr><td>-----Original Message-----</td></tr>");

            string fromName = string.Empty;
            string fromAddress = string.Empty;
            if (_OriginalMessage.FromAddress != null)
            {
                fromAddress = _OriginalMessage.FromAddress;
            }

            if (_OriginalMessage.FromName != null && _OriginalMessage.FromName.Trim().Length > 0)
            {
                fromName = _OriginalMessage.FromName;
            }
            else
            {
                fromName = fromAddress;
            }

            htmlHeader.AppendFormat("<tr><td nowrap><b>From:</b></td><td><a href=\"mailto:{0}\">{1}" +
                                     "</a></td></tr><tr><td nowrap><b>To:</b></td><td>",
                                     WebUtility.HtmlEncode(fromAddress), WebUtility.HtmlEncode(fromName));
            htmlHeader.Append(StringDecoder.Decode("ᒥᒘᒭᒲᒿᒧᑶᑳ"));

            // Process all intended recipients of the original email message
            NameValueCollection recipient = _OriginalMessage.GetToList();
            string address;
            string name;
            if (recipient != null && recipient.Count > 0)
            {
                htmlHeader.Append(StringDecoder.Decode("ᒥᒭᒲᒿᒧᒥᒫᒧᒽᓘᒣᒥᒘᒫᒧ"));
                // Each key is a recipient address and its value is the display name. An empty or
                // missing name falls back to the address. Entries are separated by ";&nbsp;".
                foreach (string key in recipient)
                {
                    address = key;
                    name = recipient[key];
                    if (name == null || name.Length == 0)
                    {
                        name = key;
                    }
                    htmlHeader.AppendFormat("<a href=\"mailto:{0}\">{1}</a>;&nbsp;",
                                            WebUtility.HtmlEncode(address), WebUtility.HtmlEncode(name));
                }
            }
            htmlHeader.Append("</td></tr>");

            // Process any carbon copy recipients of the original message
            recipient = _OriginalMessage.GetCcList();
            if (recipient != null && recipient.Count > 0)
            {
                htmlHeader.Append("<tr><td nowrap><b>Cc:</b></td><td>");
                foreach (string key in recipient)
                {
                    address = key;
                    name = recipient[key];
                    if (name == null || name.Length == 0)
                    {
                        name = key;
                    }
                    htmlHeader.AppendFormat("<a href=\"mailto:{0}\">{1}</a>;&nbsp;",
                                            WebUtility.HtmlEncode(address), WebUtility.HtmlEncode(name));
                }
                htmlHeader.Append("</td></tr>");
            }

            // DateTime.MinValue marks a date that could not be parsed, whether the parser threw or
            // returned MinValue. In that case the raw header text is shown, HTML-encoded.
            DateTime emailTime = DateTime.MinValue;
            try
            {
                emailTime = AddressParser2.EmailDateToDateTime(_OriginalMessage.Date);
            }
            catch
            {
                emailTime = DateTime.MinValue;
            }

            if (emailTime == DateTime.MinValue)
            {
                htmlHeader.AppendFormat("<tr><td nowrap><b>Date:</b></td><td>{0}</td></tr>", WebUtility.HtmlEncode(_OriginalMessage.Date));
            }
            else
            {
                // "F" with the invariant culture gives the full long date and time, for example
                // "Monday, 02 January 2006 15:04:05", the same on every server locale.
                htmlHeader.AppendFormat("<tr><td nowrap><b>Date:</b></td><td>{0}</td></tr>", 
                                                              emailTime.ToString("F", 
                                                              System.Globalization.DateTimeFormatInfo.InvariantInfo));
            }
            htmlHeader.AppendFormat("<tr><td nowrap><b>Subject:</b></td><td>{0}</td></tr></table>", WebUtility.HtmlEncode(_OriginalMessage.Subject));

            return htmlHeader.ToString();
        }

        /// <summary>
        /// Render and return the formatted version of the original message, excluding any
        /// HTML tags.
        /// </summary>
        /// <returns>Returns a string containing the text.</returns>
        public virtual string OriginalPlainTextFormatted()
        {
            // The result always begins with the boundary, even when no original message is loaded.
            // The header is appended right after the boundary with no line break in between.
            StringBuilder originalMessage = new StringBuilder();

            // Add the boundary line that marks the start of the original message
            originalMessage.Append(OriginalMessageBoundary);

            // Add the header of the original message
            originalMessage.Append(OriginalPlainTextHeader());

            // Now add the text body of the original message
            MimeBodyPart bodyPart;
            if (_OriginalMessage != null)
            {
                string originalBody = String.Empty;
                // The body source is chosen in priority order: text part, plain body, HTML body,
                // then the HTML body part; both HTML sources are stripped of tags. An earlier
                // match wins even when a later source also exists. A Base64 transfer encoding is
                // decoded, using the message's or part's CharSet, before tags are stripped.
                if (_OriginalMessage.TextBodyPart != null)
                {
                    originalBody = _OriginalMessage.TextBodyPart;
                    if (_OriginalMessage.ContentTransferEncoding == MailEncoding.Base64)
                    {
                        originalBody = AddressParser2.SafeUTF8StringDecode(originalBody, _OriginalMessage.CharSet);
                    }
                }
                else if (_OriginalMessage.BodyFormat == MailFormat.Text && _OriginalMessage.Body != null)
                {
                    originalBody = _OriginalMessage.Body;
                    if (_OriginalMessage.ContentTransferEncoding == MailEncoding.Base64)
                    {
                        originalBody = AddressParser2.SafeUTF8StringDecode(originalBody, _OriginalMessage.CharSet);
                    }
                }
                else if (_OriginalMessage.BodyFormat == MailFormat.Html && _OriginalMessage.Body != null)
                {
                    // The Base64 decode runs first, so tags are stripped from the decoded text.
                    originalBody = _OriginalMessage.Body;
                    if (_OriginalMessage.ContentTransferEncoding == MailEncoding.Base64)
                    {
                        originalBody = AddressParser2.SafeUTF8StringDecode(originalBody, _OriginalMessage.CharSet);
                    }
                    originalBody = HtmlTextCleaner.StripHtml(originalBody, null);
                }
                else if (_OriginalMessage.HtmlBodyPart != null)
                {
                    bodyPart = _OriginalMessage.FindBodyPart(ByteFormatter.MailFormatToMessageType(MailFormat.Html));
                    if (bodyPart != null)
                    {
                        originalBody = bodyPart.Body;
                        if (bodyPart.ContentTransferEncoding == MailEncoding.Base64)
                        {
                            originalBody = AddressParser2.SafeUTF8StringDecode(originalBody, bodyPart.CharSet);
                        }
                        originalBody = HtmlTextCleaner.StripHtml(originalBody, null);
                    }
                }

                // Every line of the chosen body gets LinePrefix. An empty body still contributes
                // one LinePrefix, through PrefixLines.
                originalBody = PrefixLines(originalBody, _LinePrefix);
                originalMessage.Append(originalBody);
            }

            return originalMessage.ToString();
        }

        /// <summary>
        /// Render and return the formatted version of the original message, including any HTML tags.
        /// </summary>
        /// <returns>Returns a string containing the text.</returns>
        public virtual string OriginalHtmlTextFormatted()
        {
            // Returns null, not an empty string, when the original has no HTML body. Render relies
            // on this null. The prefix and suffix are skipped when they are set to null.
            string originalMailBody = OriginalMailBody();
            string originalMessage = null;

            if (originalMailBody != null)
            {
                StringBuilder htmlMessage = new StringBuilder();

                if (OriginalMessageHtmlPrefix != null)
                {
                    htmlMessage.Append(OriginalMessageHtmlPrefix);
                }

                htmlMessage.Append(OriginalMessageBoundary);
                htmlMessage.Append(OriginalHtmlTextHeader());

                htmlMessage.Append(originalMailBody);

                if (OriginalMessageHtmlSuffix != null)
                {
                    htmlMessage.Append(OriginalMessageHtmlSuffix);
                }
                originalMessage = htmlMessage.ToString();
            }

            return originalMessage;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Returns a string holding the contents of the original HTML email message's body.
        /// At least one of the ForwardReplyEmail's Load methods must have been successfully run
        /// in order for this method to return information.
        /// </summary>
        /// <returns>Returns a string containing the text.</returns>
        private string OriginalMailBody()
        {
            string body = null;

            MimeBodyPart htmlPart;
            if (_OriginalMessage != null)
            {
                // The HTML body part is preferred over Body. If the part exists but FindBodyPart
                // finds nothing for the HTML type, the result stays null and Body is not tried.
                if (_OriginalMessage.HtmlBodyPart != null)
                {
                    htmlPart = _OriginalMessage.FindBodyPart(ByteFormatter.MailFormatToMessageType(MailFormat.Html));
                    if (htmlPart != null)
                    {
                        body = htmlPart.Body;
                        if (htmlPart.ContentTransferEncoding == MailEncoding.Base64)
                        {
                            body = AddressParser2.SafeUTF8StringDecode(body, htmlPart.CharSet);
                        }
                    }
                }
                else if (_OriginalMessage.BodyFormat == MailFormat.Html && _OriginalMessage.Body != null)
                {
                    body = _OriginalMessage.Body;
                    if (_OriginalMessage.ContentTransferEncoding == MailEncoding.Base64)
                    {
                        body = AddressParser2.SafeUTF8StringDecode(body, _OriginalMessage.CharSet);
                    }
                }
            }

            return body;
        }

        /// <summary>
        /// Return a string with every line starting with the designated prefix, such as
        /// is for quoted replies.
        /// </summary>
        /// <param name="text">The text to prefix.</param>
        /// <param name="linePrefix">A string containing the line prefix to use.</param>
        /// <returns>The prefixed string.</returns>
        private string PrefixLines(string text, string linePrefix)
        {
            // Null or empty text returns the prefix alone, not an empty string. With "<p>", an
            // empty body still yields "<p>".
            if (text == null || text.Length == 0)
            {
                return linePrefix;
            }

            StringBuilder prefixedBody = new StringBuilder();
            prefixedBody.Append(linePrefix);

            char ch;
            for (int i = 0; i < text.Length; i++)
            {
                ch = text[i];

                prefixedBody.Append(ch);

                if (ch == '\r' || ch == '\n')
                {
                    // This looks ahead so that the '\n' of a CRLF pair is copied and skipped.
                    // Without it, the prefix would be written twice for one line break.
                    if (ch == '\r' && i < (text.Length - 1))
                    {
                        ch = text[i + 1];
                        if (ch == '\n')
                        {
                            prefixedBody.Append(ch);
                            i++;
                        }
                    }
                    prefixedBody.Append(linePrefix);
                }
            }

            string result = prefixedBody.ToString();

            return result;
        }

        /// <summary>
        /// Adds the original message's attachments to the new message in their existing order. The
        /// original message is left unchanged. This is skipped when the original is sent as a whole
        /// attachment, because the attachments already travel inside it.
        /// </summary>
        private void AddOriginalAttachments()
        {
            if (_OriginalMessage.Attachments != null && _OriginalMessage.Attachments.Count > 0)
            {
                foreach (Attachment attachment in _OriginalMessage.Attachments)
                {
                    _FormattedMessage.AddAttachment(attachment);
                }
            }
        }

        private void AddOriginalEmbeddedObjects()
        {
            if (_OriginalMessage.EmbeddedObjects != null && _OriginalMessage.EmbeddedObjects.Count > 0)
            {
                foreach (EmbeddedObject embeddedObject in _OriginalMessage.EmbeddedObjects)
                {
                    _FormattedMessage.EmbedObject(embeddedObject);
                }
            }
        }
        #endregion
    }
}

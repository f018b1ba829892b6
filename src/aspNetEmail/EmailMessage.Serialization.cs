namespace aspNetEmail {
    using System;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Xml;
    using System.Xml.Serialization;
    using aspNetEmailInternal;

    /// <summary>
    /// EmailMessage serialization, parsing and utility routines
    /// </summary>
    public partial class EmailMessage : IDisposable
    {
        #region SaveFile

		/// <summary>
		/// <para>
		///		Saves the current email message contents to a standard email file (.eml).
		/// </para>
		/// </summary>
		/// <param name="filePathAndName">The full path of the file to create</param>
		/// <param name="overwrite">If true, the file will automatically overwrite an existing file</param>
		/// <returns>True if successful, false if it fails.</returns>
		public bool SaveToFile(string filePathAndName, bool overwrite)
		{
			bool res = true;
			// Throws an exception if the file exists and overwrite is not true
			if (!overwrite && File.Exists(filePathAndName)) {
				// The existence check happens before validation and rendering, so when overwrite
				// is false an existing file makes this throw straight away instead of going
				// through HandleError.
				throw new SystemException(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓒᓕᓎᒉ") + filePathAndName + StringDecoder.Decode("ᒉᓊᓕᓛᓎᓊᓍᓢᒉᓎᓡᓒᓜᓝᓜᒗᒉᒼᓎᓝᒉᓘᓟᓎᓛᓠᓛᓒᓝᓎᒉᒦᒉᓝᓛᓞᓎᒕᒉᓘᓛᒉᓌᓑᓊᓗᓐᓎᒉᓝᓑᓎᒉᓏᓒᓕᓎᒉᓗᓊᓖᓎᒗ"));
			}

			InitializeEncodings();

			// Building the file contents
			try {
				// A message needs a non-empty default From address before it can be saved;
				// otherwise an EmailException is passed to HandleError.
				if (this.defaultFrom == null || this.defaultFrom.Length < 1) {
					throw new EmailException(StringDecoder.Decode("ᒶᓊᓒᓕᒉᒶᓎᓜᓜᓊᓐᓎᒉᓖᓞᓜᓝᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᒉᒯᒻᒸᒶᒉᓎᓖᓊᓒᓕᒉᓊᓍᓍᓛᓎᓜᓜ"));
				}

				MessageUtilities.ValidateRecipients(this.CcAddresses, this.CarbonCopyAddresses, this.BccAddresses, this);
			}
			catch (Exception exx) {
				res = false;
				HandleError(String.Empty, exx);
				return res;
			}
			// Save the buffer to the file
			try {
				MessageBodyWriter msgView = new MessageBodyWriter();
				WriteMessageBody(msgView);
				// The rendered MIME text replaces this.messageBody as a side effect of saving, so
				// it stays on the instance after this method returns.
				this.messageBody = msgView.ToString();
				StreamWriter s = null;
				try {
					// Delete an existing file before writing
					if (overwrite && File.Exists(filePathAndName)) {
						File.Delete(filePathAndName);
					}

					// Save MIME buffer to file
					s = new StreamWriter(filePathAndName, false, this.encoding);
					// AutoFlush pushes each write to the file as it happens, so output written
					// before an exception is already on disk.
					s.AutoFlush = true;
					if (this.messageBody != null) {
						// The text written to disk is messageBody with this substitution applied;
						// messageBody itself keeps the unsubstituted text, so a later read of
						// messageBody will not match the file byte for byte.
						s.Write(this.messageBody.Replace(StringDecoder.Decode("ᑶᑳᒗᒗ"), StringDecoder.Decode("ᑶᑳᒗ")));
						s.Flush();
					}
					res = true;
				}
				catch (Exception inner) {
					res = false;
					HandleError(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓌᓛᓎᓊᓝᓎᒉᓊᓗᓍᒉᓠᓛᓒᓝᓎᒉᓎᓖᓊᓒᓕᒉᓝᓘᒉ") + filePathAndName, inner);
				}
				finally {
					// close the stream
					try {
						// Errors raised while closing are swallowed so they cannot replace the
						// result or the error already reported.
						if (s != null) {
							s.Close();
						}
					}
					catch {
					}
				}
			}
			catch (EmailException ex) {
				res = false;
				HandleError(String.Empty, ex);
			}
			catch (Exception ex) {
				res = false;
				HandleError(StringDecoder.Decode("ᓊᓗᒉᓞᓗᓑᓊᓗᓍᓕᓎᓍᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓜᓊᓟᓒᓗᓐᒉᓝᓑᓎᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒉᓝᓘᒉᓊᒉᓏᓒᓕᓎᒗ"), ex);
			}

			return res;
		}

		#endregion

        #region SaveToStream

		/// <summary>
		/// Saves the contents of the email message to a stream.
		/// </summary>
		/// <param name="stream">Target stream</param>
		public void SaveToStream(Stream stream)
		{
			// The byte encoding follows ToByteArray's charset rules, and the output is dot-stuffed
			// because ToString() is used.
			byte[] arrMsg = ToByteArray();

			// An empty rendering writes nothing, and the stream position is left unchanged.
			if (arrMsg.Length > 0) {
				stream.Write(arrMsg, 0, arrMsg.Length);
			}
		}

		#endregion

        #region Serialize methods

		/// <summary>
		/// Serializes the current Email Message and writes the serialized data to the file specified by the path argument.
		/// </summary>
		/// <param name="path">The file path to write the serialized data to</param>
		public void Serialize(string path)
		{
			Stream stream = File.Create(path);
			Serialize(stream);
			stream.Close();
		}

		/// <summary>
		/// Serializes the current Email Message and writes the serialized data to the file specified by the path argument. There
		/// is also a formatter that is used to control serialization of the data.
		/// </summary>
		/// <param name="path">The file path to write the serialized data to</param>
		/// <param name="formatter">The formatter used to serialize the data.</param>
		public void Serialize(string path, IFormatter formatter)
		{
			Stream stream = File.Create(path);
			Serialize(stream, formatter);
			stream.Close();
		}

		/// <summary>
		/// Serializes the current Email Message as XML to the specified Stream - the stream could be a file
		/// stream as well as a memory stream depending what the app needs.
		/// </summary>
		/// <param name="stream">Stream to write the Email Message to as XML</param>
		public void Serialize(Stream stream)
		{
			// A new XmlSerializer is built on every call. It writes only public read/write
			// members, so state kept in private fields is not written out.
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(EmailMessage));
			xmlSerializer.Serialize(stream, this);
			xmlSerializer = null;
		}

		/// <summary>
		/// Serializes the current Email Message to the specified stream using the IFormatter you pass in
		/// to control how the data is encoded.
		/// </summary>
		/// <param name="stream">A stream to serialize the data to</param>
		/// <param name="formatter">An IFormatter object that knows how to format the data.</param>
		public void Serialize(Stream stream, IFormatter formatter)
		{
			// What ends up in the stream depends entirely on the formatter passed in; this method
			// adds no header or framing of its own.
			formatter.Serialize(stream, this);
		}

		#endregion

        #region ToByteArray

		/// <summary>
		/// <para>
		///		Returns a byte representation of the email message.  Useful for use with System.IO.Stream classes.
		/// </para>
		/// </summary>
		/// <returns>Byte representation of the email message.</returns>
		public byte[] ToByteArray()
		{
			string msg = ToString();
			// Encoding.Default is the machine's ANSI code page, so when charsetName is null or
			// unrecognised, the same message can produce different bytes on different servers. An
			// unknown charset never throws here.
			Encoding encoding = Encoding.Default;

			if (this.charsetName != null) {
				try {
					encoding = Encoding.GetEncoding(this.charsetName);
				}
				catch {
					encoding = Encoding.Default;
				}
			}

			return encoding.GetBytes(msg);
		}

		#endregion

        #region Rendering

        /// <summary>
		/// <para>
		///     Formats the email message as a full MIME buffer.
		/// </para>
		/// </summary>
		public override string ToString()
		{
			return this.ToString(true);
		}

		/// <summary>
		/// <para>
		///     Formats the email message as a full MIME buffer.
		/// </para>
		/// </summary>
		public string ToString(bool dotStuff)
		{
			// Building the file contents
			this.InitializeEncodings();
			MessageBodyWriter msgView = new MessageBodyWriter();
			// Dot stuffing is on for the parameterless ToString. Pass false when the text will not
			// go through an SMTP DATA phase, such as when writing to a file.
			msgView.DotStuffing = dotStuff;
			this.WriteMessageBody(msgView);

			// This handles the rendering event
			string buffer = null;
			// The render handler sees the fully built MIME text and may replace it. If the handler
			// returns null, the output built by WriteMessageBody is used instead, so returning
			// null means "no change".
			if (this.renderContentsHandler != null) {
				buffer = msgView.ToString();
				buffer = this.RenderContents(buffer);
			}

			if (buffer != null) {
				// Uses the contents that were generated by the rendering event
				return buffer;
			}
			else {
				// Uses the contents that were generated naturally
				return msgView.ToString();
			}
		}

		#endregion

        #region ToAttachment

		/// <summary>
		/// Converts the entire Email message into an Attachment.
		/// </summary>
		/// <returns>Attachment</returns>
		public Attachment ToAttachment()
		{
			string fileName = StringDecoder.Decode("ᒪᓝᓝᓊᓌᓑᓖᓎᓗᓝ");
			// The organization value becomes the attachment file name without any check, so
			// characters that are not allowed in file names pass straight through.
			if (this.organization != null) {
				fileName = this.organization;
			}
			fileName = fileName + StringDecoder.Decode("ᒗᓎᓖᓕ");
			Attachment att = new Attachment();
			// Base64 keeps the attached message's bytes intact whatever charset ToByteArray used
			// to produce them.
			att.ContentTransferEncoding = MailEncoding.Base64;
			att.Name = fileName;
			att.FileName = fileName;
		    // The data is a snapshot of the message as rendered at this moment; later changes to
		    // the message do not reach the attachment.
		    att.Data = ToByteArray();
			return att;
		}

		#endregion

        #region Version and Logging

		/// <summary>
		/// Returns the version number of the component.
		/// </summary>
		public string VersionNumber()
		{
			return ByteFormatter.GetVersionNumber();
		}

		/// <summary>
		/// Writes a line to the log.
		/// </summary>
		/// <param name="line">The text to write</param>
		public void WriteLineToLog(string line)
		{
			// this.lineBreak is added after the text, so each call ends the log line.
			WriteLog(line + this.lineBreak);
		}

		/// <summary>
		/// Writes content to the log.
		/// </summary>
		/// <param name="content">The text to write</param>
		public void WriteToLog(string content)
		{
			WriteLog(content);
		}

		#endregion

        #region Validation Pattern

		/// <summary>
		/// <para>
		///     Gets the default pattern used for email address validation.
		/// </para>
		/// </summary>
		public static string DefaultValidationPattern {
			get {
				return StringDecoder.Decode("ᓇᒑᒑᓅᓠᒔᒒᓥᒑᓅᓠᒔᓄᒊᒌᒍᒎᒏᒐᒓᒔᓅᒖᒕᒗᒘᒦᒨᓇᓈᓉᓤᓥᓦᓧᓅᓠᓆᒓᓄᒊᒌᒍᒎᒏᒐᒓᒔᓅᒖᒕᒘᒦᒨᓇᓈᓉᓤᓥᓦᓧᓅᓠᓆᒒᒒᒩᒑᒑᓅᓄᓄᒙᒖᒢᓆᓤᒚᒕᒜᓦᓅᒗᓄᒙᒖᒢᓆᓤᒚᒕᒜᓦᓅᒗᓄᒙᒖᒢᓆᓤᒚᒕᒜᓦᓅᒗᒒᓥᒑᒑᓄᓊᒖᓣᒪᒖᓃᒙᒖᒢᓅᒖᓆᒔᓅᒗᒒᒔᒒᒒᒑᓄᓊᒖᓣᒪᒖᓃᓆᓤᒛᒕᒚᒙᓦᓥᓄᒙᒖᒢᓆᓤᒚᒕᒜᓦᒒᒑᓅᓆᒨᒒᒍ");
			}
		}

		#endregion

        #region Static Utilities

		/// <summary>
		///     Deserializes an EmailMessage from a file
		/// </summary>
		/// <param name="path">The file to read the serialized data from</param>
		/// <returns>Fully deserialized EmailMessage object</returns>
		public static EmailMessage DeSerialize(string path)
		{
			// A whitespace-only path is rejected with ArgumentNullException as well, not just a
			// null path.
			if (path == null || path.Trim().Length == 0) {
				throw new ArgumentNullException(StringDecoder.Decode("ᓙᓊᓝᓑᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᓗᒉᓎᓖᓙᓝᓢᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));
			}
			FileStream stream = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			EmailMessage msg = DeSerialize(stream);
			// The file stream is closed only after deserialization returns normally.
			stream.Close();
			return msg;
		}

		/// <summary>
		///     Deserializes an object from a stream
		/// </summary>
		/// <param name="stream">The stream to read serialized data from</param>
		/// <returns>Deserialized object from a the stream</returns>
		public static EmailMessage DeSerialize(Stream stream)
		{
			EmailMessage msg = null;
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(EmailMessage));
			XmlReaderSettings settings = new XmlReaderSettings();
			// With no XmlResolver, the reader does not fetch external DTDs or entities that the
			// serialized input points to, so deserializing reads only the stream itself.
			settings.XmlResolver = null;
			msg = (EmailMessage)xmlSerializer.Deserialize(XmlReader.Create(stream, settings));
			xmlSerializer = null;
			return msg;
		}

		/// <summary>
		///     Deserializes an object from a file using the IFormatter you pass in
		///     to control output.
		/// </summary>
		/// <param name="path">File to read the serialized data from</param>
		/// <param name="formatter">An IFormatter object that determines how the data is deserialized.</param>
		/// <returns>Deserialized EmailMessage object from the file</returns>
		public static EmailMessage DeSerialize(string path, IFormatter formatter)
		{
			FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
			EmailMessage msg = DeSerialize(stream, formatter);
			stream.Close();
			return msg;
		}

		/// <summary>
		///     Deserializes an object from a stream that uses the IFormatter you pass in
		///     to control formatting.
		/// </summary>
		/// <param name="stream">The stream to read serialized email message from</param>
		/// <param name="formatter">An IFormatter object that knows how to deserialize the EmailMessage.</param>
		/// <returns>Deserialized EmailMessage object from the stream</returns>
		public static EmailMessage DeSerialize(Stream stream, IFormatter formatter)
		{
			// The cast throws InvalidCastException if the stream holds an object of some other
			// type.
			EmailMessage msg = (EmailMessage)formatter.Deserialize(stream);
			return msg;
		}

		/// <summary>
		/// Sends the email message in a fire and forget mode (one way call).
		/// </summary>
		/// <param name="emailMessage">The email message to be submitted.</param>
		[OneWay]
		public static void FireandForget(EmailMessage emailMessage)
		{
			// Send asynchronously.  This will allow the call to return without waiting for the send operation.
			emailMessage.BeginSend(null, null);
		}

		#endregion

        #region Parsing EmailMessage

		public static EmailMessage Parse(string contents)
		{
			return Parse(contents, null);
		}

		public static EmailMessage Parse(string contents, Encoding encoding)
		{
			return Parse(contents, encoding, true);
		}

		public static EmailMessage Parse(string contents, Encoding encoding, bool throwException)
		{
			return Parse(contents, encoding, throwException, false);
		}

		/// <summary>
		/// <para>
		///		Opens an email message contents from a string.
		/// </para>
		/// </summary>
		/// <param name="contents">The contents of an email.</param>
		/// <param name="throwException">Throws an exception if parsing fails.</param>
		public static EmailMessage Parse(string contents, Encoding encoding, bool throwException, bool convertUUEncoding)
		{
			// A null input returns null instead of throwing, whatever throwException says. Callers
			// must check for null.
			if (contents == null) {
				return null;
			}
			if (encoding == null) {
				encoding = Encoding.Default;
			}

			EmailMessage em = MimePart.ParseString(contents, encoding, throwException);

			if (convertUUEncoding) {
				try {
					// When convertUUEncoding is set, uuencoded content found in the parsed message
					// is pulled out as attachments. If that fails and throwException is false, the
					// failure is dropped and the message is returned as it was parsed.
					em = AttachmentExtractor.ExtractAttachments(em);
				}
				catch (Exception ex) {
					if (throwException) {
						throw new EmailParseException(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓠᓊᓜᒉᓝᓑᓛᓘᓠᓗᒕᒉᓠᓑᓒᓕᓎᒉᓊᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᓝᓘᒉᓌᓑᓎᓌᓔᒉᓏᓘᓛᒉᓊᓗᓢᒉᒾᒾᒮᓗᓌᓘᓍᓎᓍᒉᓍᓊᓝᓊᒗᒉᒬᓑᓎᓌᓔᒉᓝᓑᓎᒉᓒᓗᓗᓎᓛᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᓜᒉᓏᓘᓛᒉᓖᓘᓛᓎᒉᓒᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗᒣᒉ") + ex.ToString(), ex);
					}
				}
			}

			return em;
		}

		#endregion

        #region ParseStream

		public static EmailMessage ParseStream(Stream stream)
		{
			return ParseStream(stream, null);
		}

		public static EmailMessage ParseStream(Stream stream, Encoding encoding)
		{
			return ParseStream(stream, encoding, true);
		}

		public static EmailMessage ParseStream(Stream stream, Encoding encoding, bool throwException)
		{
			return ParseStream(stream, encoding, throwException, false);
		}
		/// <summary>
		/// <para>
		///		Opens an email message contents from a stream.
		/// </para>
		/// </summary>
		/// <param name="stream">The stream that contains the contents of an email.</param>
		/// <param name="throwException">Throws an exception if parsing fails.</param>
		public static EmailMessage ParseStream(Stream stream, Encoding encoding, bool throwException, bool convertUUEncoding)
		{
			// Unlike Parse and ParseBinary, this overload does not check its input for null, so a
			// null stream goes straight to MimePart.ParseStream.
			if (encoding == null) {
				encoding = Encoding.Default;
			}

			EmailMessage em = MimePart.ParseStream(stream, encoding, throwException);

			if (convertUUEncoding) {
				try {
					em = AttachmentExtractor.ExtractAttachments(em);
				}
				catch (Exception ex) {
					if (throwException) {
						throw new EmailParseException(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓠᓊᓜᒉᓝᓑᓛᓘᓠᓗᒕᒉᓠᓑᓒᓕᓎᒉᓊᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᓝᓘᒉᓌᓑᓎᓌᓔᒉᓏᓘᓛᒉᓊᓗᓢᒉᒾᒾᒮᓗᓌᓘᓍᓎᓍᒉᓍᓊᓝᓊᒗᒉᒬᓑᓎᓌᓔᒉᓝᓑᓎᒉᓒᓗᓗᓎᓛᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᓜᒉᓏᓘᓛᒉᓖᓘᓛᓎᒉᓒᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗᒣᒉ") + ex.ToString(), ex);
					}
				}
			}

			return em;
		}

		#endregion

        #region ParseBinary

		public static EmailMessage ParseBinary(byte[] data)
		{
			return ParseBinary(data, null);
		}

		public static EmailMessage ParseBinary(byte[] data, Encoding encoding)
		{
			return ParseBinary(data, encoding, true);
		}

		public static EmailMessage ParseBinary(byte[] data, Encoding encoding, bool throwException)
		{
			return ParseBinary(data, encoding, throwException, false);
		}

		/// <summary>
		/// <para>
		///		Opens an email message contents from a byte array.
		/// </para>
		/// </summary>
		/// <param name="data">The byte[] array that contains the contents of an email.</param>
		/// <param name="throwException">Throws an exception if parsing fails.</param>
		public static EmailMessage ParseBinary(byte[] data, Encoding encoding, bool throwException, bool convertUUEncoding)
		{
			// Both a null array and an empty array return null without attempting to parse.
			if (data == null || data.Length == 0) {
				return null;
			}

			if (encoding == null) {
				encoding = Encoding.Default;
			}

			EmailMessage em = MimePart.ParseBytes(data, encoding, throwException);

			if (convertUUEncoding) {
				try {
					em = AttachmentExtractor.ExtractAttachments(em);
				}
				catch (Exception ex) {
					if (throwException) {
						throw new EmailParseException(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓠᓊᓜᒉᓝᓑᓛᓘᓠᓗᒕᒉᓠᓑᓒᓕᓎᒉᓊᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᓝᓘᒉᓌᓑᓎᓌᓔᒉᓏᓘᓛᒉᓊᓗᓢᒉᒾᒾᒮᓗᓌᓘᓍᓎᓍᒉᓍᓊᓝᓊᒗᒉᒬᓑᓎᓌᓔᒉᓝᓑᓎᒉᓒᓗᓗᓎᓛᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᓜᒉᓏᓘᓛᒉᓖᓘᓛᓎᒉᓒᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗᒣᒉ") + ex.ToString(), ex);
					}
				}
			}

			return em;
		}

		#endregion

        #region ParseFile

		public static EmailMessage ParseFile(string path)
		{
			return ParseFile(path, null);
		}

		public static EmailMessage ParseFile(string path, Encoding encoding)
		{
			return ParseFile(path, encoding, true);
		}

		public static EmailMessage ParseFile(string path, Encoding encoding, bool throwException)
		{
			return ParseFile(path, encoding, throwException, false);
		}

		/// <summary>
		/// <para>
		///		Opens an email message contents from a file.
		/// </para>
		/// </summary>
		/// <param name="path">The path of the email file.</param>
		/// <param name="throwException">Throws an exception if parsing fails.</param>
		public static EmailMessage ParseFile(string path, Encoding encoding, bool throwException, bool convertUUEncoding)
		{
			// A null, empty or whitespace-only path returns null instead of throwing, whatever
			// throwException says.
			if (path == null || path.Trim().Length == 0) {
				return null;
			}
			if (encoding == null) {
				encoding = Encoding.Default;
			}

			EmailMessage em = MimePart.ParseFile(path, encoding, throwException);

			if (convertUUEncoding) {
				try {
					em = AttachmentExtractor.ExtractAttachments(em);
				}
				catch (Exception ex) {
					if (throwException) {
						throw new EmailParseException(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓠᓊᓜᒉᓝᓑᓛᓘᓠᓗᒕᒉᓠᓑᓒᓕᓎᒉᓊᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᓝᓘᒉᓌᓑᓎᓌᓔᒉᓏᓘᓛᒉᓊᓗᓢᒉᒾᒾᒮᓗᓌᓘᓍᓎᓍᒉᓍᓊᓝᓊᒗᒉᒬᓑᓎᓌᓔᒉᓝᓑᓎᒉᓒᓗᓗᓎᓛᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᓜᒉᓏᓘᓛᒉᓖᓘᓛᓎᒉᓒᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗᒣᒉ") + ex.ToString(), ex);
					}
				}
			}

			return em;
		}

		#endregion

        #region SendASPNetException

		public static void SendASPNETException()
		{
			Exception ex = null;
			// GetLastError returns null when no unhandled error is pending, so ex may be null when
			// it is passed on to the full overload.
			if (HttpContext.Current != null) {
				if (HttpContext.Current.Server.GetLastError() != null) {
					ex = HttpContext.Current.Server.GetLastError();
				}
			}

			SendASPNETException(null, ex, ServerErrorSection.All);
		}

		public static void SendASPNETException(params ServerErrorSection[] sections)
		{
			Exception ex = null;
			if (HttpContext.Current != null) {
				if (HttpContext.Current.Server.GetLastError() != null) {
					ex = HttpContext.Current.Server.GetLastError();
				}
			}

			SendASPNETException(null, ex, sections);
		}

		public static void SendASPNETException(string keyPrefix)
		{
			Exception ex = null;
			if (HttpContext.Current != null) {
				if (HttpContext.Current.Server.GetLastError() != null) {
					ex = HttpContext.Current.Server.GetLastError();
				}
			}

			SendASPNETException(keyPrefix, ex, ServerErrorSection.All);
		}

		public static void SendASPNETException(string keyPrefix, params ServerErrorSection[] sections)
		{
			Exception ex = null;
			if (HttpContext.Current != null) {
				if (HttpContext.Current.Server.GetLastError() != null) {
					ex = HttpContext.Current.Server.GetLastError();
				}
			}
			SendASPNETException(keyPrefix, ex, sections);
		}

		public static void SendASPNETException(string keyPrefix, Exception ex)
		{
			SendASPNETException(keyPrefix, ex, ServerErrorSection.All);
		}

		public static void SendASPNETException(string keyPrefix, Exception ex, params ServerErrorSection[] sections)
		{
			EmailMessage msg = new EmailMessage();
			// LoadFromConfig gets keyPrefix before it is normalised, so it may receive null. Only
			// the appSettings lookup below uses the empty-string form.
			msg.LoadFromConfig(false, keyPrefix);

			if (keyPrefix == null) {
				keyPrefix = string.Empty;
			}
			// The settings key is the prefix, then configKeyPrefix, then a fixed suffix, all
			// lower-cased with the current culture. The entry in appSettings must match that
			// lower-case form.
			string key = (keyPrefix + configKeyPrefix + StringDecoder.Decode("ᒭᓘᒷᓘᓝᒼᓎᓗᓍᒮᓡᓌᓎᓙᓝᓒᓘᓗ")).ToLower(CultureInfo.CurrentCulture);

			// Set the subject as the URL if it is not set
			if (msg.Subject == null || msg.Subject.Trim().Length == 0) {
				// The URL is used as the subject only when the config gave no non-blank subject
				// and a request URL is available. Otherwise the subject stays as loaded, which may
				// be empty.
				if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.Url != null) {
					msg.Subject = StringDecoder.Decode("ᒼᓎᓛᓟᓎᓛᒉᒮᓛᓛᓘᓛᒉᓒᓗᒉ") + HttpContext.Current.Request.Url.AbsoluteUri;
				}
			}

			bool appendOriginalBody = true;
			try {
				if (ConfigurationSettings.AppSettings[key] != null) {
					// The setting turns off appending the original body, so "true" means "do not
					// append". A value that bool.Parse rejects is ignored, and the default of
					// appending stays in place.
					appendOriginalBody = !System.Boolean.Parse(ConfigurationSettings.AppSettings[key]);
				}
			}
			catch {
			}

			// The body format comes from the configuration loaded above, not from the caller.
			msg.FormatException(msg.BodyFormat, ex, appendOriginalBody, sections);
		}

		public static void SendASPNETException(string mailServer, string fromAddress, string toAddress, string subject, MailFormat bodyFormat, Exception exception, params ServerErrorSection[] sections)
		{
			EmailMessage msg = new EmailMessage(mailServer);

			msg.FromAddress = fromAddress;
			msg.To = toAddress;
			// A null subject leaves the default subject from the constructor in place; an empty
			// string still replaces it.
			if (subject != null) {
				msg.Subject = subject;
			}
			msg.BodyFormat = bodyFormat;
			// This overload always appends the original body; it does not read the configuration
			// setting.
			msg.FormatException(msg.BodyFormat, exception, true, sections);
		}

		#endregion

        #region HTMLToPlainText

		/// <summary>
		/// Removes HTML from an HTML body and formats carriage returns a linefeeds as they were displayed
		/// by the browser.
		/// </summary>
		/// <param name="htmlFormattedText"></param>
		public static string HtmlToPlainText(string htmlFormattedText)
		{
			return HtmlTextCleaner.StripHtml(htmlFormattedText, null);
		}

		/// <summary>
		/// Removes HTML from an HTML body and formats carriage returns a linefeeds as they were displayed
		/// by the browser.
		/// </summary>
		/// <param name="htmlFormattedText"></param>
		public static string HtmlToPlainText(string htmlFormattedText, HtmlRemovalOptions options, Uri baseUri)
		{
			return HtmlTextCleaner.StripHtml(htmlFormattedText, options, baseUri, null);
		}

		#endregion

        #region MIME Utilities

		/// <summary>
		/// <para>
		///		Converts the supplied text into a mime encoded string using the desired character
		///		set.
		/// </para>
		/// </summary>
		/// <param name="text">Text to encode</param>
		/// <param name="charSet">Character set - i.e. iso-8859-1 for latin 1.</param>
		/// <param name="mailEncoding">Desired mime encoding scheme: Base64 or QuotedPrintable</param>
		/// <returns>Encoded string.  Returns a value of String.Empty if input was null.</returns>
		public static string Encode(string text, string charSet, MailEncoding mailEncoding)
		{
			string buffer = String.Empty;

			if (text == null) {
				return buffer;
			}

			Encoding encoding;

			switch (mailEncoding) {
			case MailEncoding.Base64:
				// For Base64 the charset name is passed straight to ByteFormatter, so a bad name
				// is handled there and not by the fallback used for quoted-printable below.
				buffer = ByteFormatter.EncodeBase64(text, charSet);
				break;
			case MailEncoding.QuotedPrintable:
			case MailEncoding.QuotedPrintableRelaxed:
			case MailEncoding.QuotedPrintableMinimal:
				encoding = Encoding.Default;
				try {
					if (charSet != null) {
						encoding = Encoding.GetEncoding(charSet.Trim());
					}
				}
				catch {
					encoding = Encoding.Default;
				}
				// The text is turned into bytes with the resolved charset, falling back to
				// Encoding.Default if the name is invalid, and then encoded with a line length of
				// 72.
				buffer = ByteFormatter.EncodeQuotedPrintable(text, encoding, 72, mailEncoding);
				break;
			default:
				// Any other encoding returns the text unchanged, unlike the byte[] overload, which
				// throws for values it does not list.
				buffer = text;
				break;
			}

			return buffer;
		}

		/// <summary>
		/// <para>
		///		Converts the supplied data into a mime encoded string using the desired character
		///		set.
		/// </para>
		/// </summary>
		/// <param name="data">Data to encode</param>
		/// <param name="charSet">Character set - i.e. iso-8859-1 for latin 1.  Used for 8bit and binary.</param>
		/// <param name="mailEncoding">Desired mime encoding scheme: Base64, QuotedPrintable, 7bit, 8bit or binary.</param>
		/// <returns>Encoded string.  Returns a value of String.Empty if input was null or the array contained no bytes (0 length).</returns>
		public static string Encode(byte[] data, string charSet, MailEncoding mailEncoding)
		{
			string buffer = String.Empty;

			if (data == null || data.Length == 0) {
				return buffer;
			}

			Encoding encoding;

			switch (mailEncoding) {
			case MailEncoding.Base64:
				buffer = ByteFormatter.EncodeBase64(data);
				break;
			case MailEncoding.QuotedPrintable:
			case MailEncoding.QuotedPrintableMinimal:
			case MailEncoding.QuotedPrintableRelaxed:
				// charSet not required because we are just working directly with the bytes.
				buffer = ByteFormatter.EncodeQuotedPrintable(data, 72, mailEncoding);
				break;
			case MailEncoding.Bit7:
				// 7-bit doesn't require a charSet.
				buffer = Encoding.ASCII.GetString(data);
				break;
			case MailEncoding.Bit8:
			case MailEncoding.Binary:
				// 8-bit or binary do REQUIRE a charset.
				encoding = Encoding.Default;

				try {
					if (charSet != null) {
						// An unknown or invalid charset falls back to Encoding.Default without
						// raising an error, so the decoded text can differ from what the caller
						// expected.
						encoding = Encoding.GetEncoding(charSet.Trim());
					}
				}
				catch {
					// The character set wasn't correct.  Assuming Encoding.Default.
					// Will not raise an exception.
					encoding = Encoding.Default;
				}

				buffer = encoding.GetString(data);
				break;
			default:
				// Any MailEncoding value not listed above, including values added to the enum
				// later, throws an exception here instead of returning the text unchanged.
				throw new NotSupportedException(StringDecoder.Decode("ᒬᓞᓛᓛᓎᓗᓝᓕᓢᒕᒉᓘᓗᓕᓢᒉᓝᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᒶᓊᓒᓕᒮᓗᓌᓘᓍᓒᓗᓐᓜᒉᓊᓛᓎᒉᓌᓞᓛᓛᓎᓗᓝᓕᓢᒉᓜᓞᓙᓙᓘᓛᓝᓎᓍᒉᓠᓒᓝᓑᒉᓝᓑᓒᓜᒉᓖᓎᓝᓑᓘᓍᒣᒉᒫᓊᓜᓎᒟᒝᒕᒉᒫᓒᓝᒠᒕᒉᒫᓒᓝᒡᒕᒉᒫᓒᓗᓊᓛᓢᒕᒉᒺᓞᓘᓝᓎᓍᒹᓛᓒᓗᓝᓊᓋᓕᓎᒕᒉᒺᓞᓘᓝᓎᓍᒹᓛᓒᓗᓝᓊᓋᓕᓎᒶᓒᓗᓒᓖᓊᓕᒕᒉᓊᓗᓍᒉᒺᓞᓘᓝᓎᓍᒹᓛᓒᓗᓝᓊᓋᓕᓎᒻᓎᓕᓊᓡᓎᓍᒗ"));
			}

			return buffer;
		}

		#endregion

        #region FormToDataTable

		/// <summary>
		///     Copies the user Form and Querystring variables and most commonly accessed server variables
		///     to a Data Table for easy uploading via SqlBulkCopy or ADO.NET Datasets.
		/// </summary>
		/// <returns>A Data Table containing the URL, date and time, HTTP Method, ASP.NET Content encoding, ASP.NET Response encoding, Request/Response encoding details, Querystring and Form contents.</returns>
		public static DataTable FormToDataTable()
		{
			// All flags except the two marking options are used, because marking fields has no
			// meaning when no control is passed.
			HtmlFormOptions options = HtmlFormOptions.All;
			options = options & ~HtmlFormOptions.MarkInvalidFields;
			options = options & ~HtmlFormOptions.MarkMissingControls;

			return FormToDataTable(null, options);
		}

		/// <summary>
		///     Copies the user Form and Querystring variables and most commonly accessed server variables
		///     to a Data Table for easy uploading via SqlBulkCopy or ADO.NET Datasets.
		/// </summary>
		/// <param name="control">The control/page to pull form variable contents from</param>
		/// <param name="options">The form options that you would like to include.</param>
		/// <returns>A Data Table containing the URL, date and time, HTTP Method, ASP.NET Content encoding, ASP.NET Response encoding, Request/Response encoding details, Querystring and Form contents.</returns>
		public static DataTable FormToDataTable(Control control, HtmlFormOptions options)
		{

			HttpContext app = HttpContext.Current;
			// HttpContext.Current is null outside a request thread, such as in a background task,
			// so this method can only be called while a request is being served.
			if (app == null) {
				throw new ArgumentNullException(StringDecoder.Decode("ᒽᓑᓎᒉᒱᓝᓝᓙᒬᓘᓗᓝᓎᓡᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
			}

			NameValueCollection formPairs = new NameValueCollection();
			// Handling the options
			bool replaceUnderscore = ByteFormatter.ContentLoader.HasFlag(options, HtmlFormOptions.ReplaceUnderscore);
			bool form = ByteFormatter.ContentLoader.HasFlag(options, HtmlFormOptions.Form);
			bool cookies = ByteFormatter.ContentLoader.HasFlag(options, HtmlFormOptions.Cookies);
			bool queryString = ByteFormatter.ContentLoader.HasFlag(options, HtmlFormOptions.QueryString);
			bool server = ByteFormatter.ContentLoader.HasFlag(options, HtmlFormOptions.ServerVariables);
			bool htmlEncode = ByteFormatter.ContentLoader.HasFlag(options, HtmlFormOptions.HtmlEncode);
			bool projectDetails = ByteFormatter.ContentLoader.HasFlag(options, HtmlFormOptions.RequestDetails);

			// Each detail is wrapped in its own try block so one failure, such as a page with no
			// session making app.Session null, does not stop the other details from being added.
			if (projectDetails) {
				try {
					formPairs.Add(StringDecoder.Decode("ᒾᓛᓒ"), app.Request.Url.AbsoluteUri);
				}
				catch {
				}

				try {
					// The timestamp is recorded twice, in server local time and then in UTC, each
					// as a short date followed by a long time.
					formPairs.Add(StringDecoder.Decode("ᒻᓎᓚᓞᓎᓜᓝᓈᒽᓒᓖᓎ"), DateTime.Now.ToShortDateString() + StringDecoder.Decode("ᒉ") + DateTime.Now.ToLongTimeString() + StringDecoder.Decode("ᒉᒑ") + DateTime.Now.ToUniversalTime().ToShortDateString() + StringDecoder.Decode("ᒉ") + DateTime.Now.ToUniversalTime().ToLongTimeString() + StringDecoder.Decode("ᒉᒾᒽᒬᒒ"));
				}
				catch {
				}

				try {
					formPairs.Add(StringDecoder.Decode("ᒼᓎᓜᓜᓒᓘᓗᓈᒲᓍ"), app.Session.SessionID);
				}
				catch {
				}

				try {
					formPairs.Add(StringDecoder.Decode("ᒻᓎᓚᓞᓎᓜᓝᓈᒽᓢᓙᓎ"), app.Request.HttpMethod);
				}
				catch {
				}

				try {
					formPairs.Add(StringDecoder.Decode("ᒼᓝᓊᓝᓞᓜᓈᒬᓘᓍᓎ"), app.Response.StatusCode.ToString());
				}
				catch {
				}

				try {
					formPairs.Add(StringDecoder.Decode("ᒻᓎᓚᓞᓎᓜᓝᓈᒮᓗᓌᓘᓍᓒᓗᓐ"), app.Request.ContentEncoding.HeaderName);
				}
				catch {
				}

				try {
					formPairs.Add(StringDecoder.Decode("ᒻᓎᓜᓙᓘᓗᓜᓎᓈᒮᓗᓌᓘᓍᓒᓗᓐ"), app.Response.ContentEncoding.HeaderName);
				}
				catch {
				}

				try {
					formPairs.Add(StringDecoder.Decode("ᒗᒷᒮᒽᓈᒯᓛᓊᓖᓎᓠᓘᓛᓔᓈᒿᓎᓛᓜᓒᓘᓗ"), Environment.Version.ToString());
				}
				catch {
				}
			}

			#region Iterating Through Form and QueryString
			// The sources are added in a fixed order: details, form, query string, cookies, server
			// variables, then control values. Where keys collide, values are joined in that order.
			if (form == true) {
				// Extracting Page values
				foreach (string key in app.Request.Form) {
					// NameValueCollection.Add joins repeated keys into one comma-separated value,
					// so a name that appears in several sources ends up as a single combined
					// entry.
					formPairs.Add(ByteFormatter.ReplaceUnderscore(key, replaceUnderscore), app.Request.Form[key]);
				}
			}

			if (queryString == true) {
				// Extracting Querystring values
				foreach (string key in app.Request.QueryString) {
					formPairs.Add(ByteFormatter.ReplaceUnderscore(key, replaceUnderscore), app.Request.QueryString[key]);
				}
			}

			if (cookies == true) {
				// Extracting Cookie values
				foreach (string key in app.Request.Cookies) {
					// This reads the Value of each request cookie found by name in the loop.
					formPairs.Add(ByteFormatter.ReplaceUnderscore(key, replaceUnderscore), app.Request.Cookies[key].Value);
				}
			}

			if (server == true) {
				// Extracting Server variable values
				foreach (string key in app.Request.ServerVariables) {
					formPairs.Add(ByteFormatter.ReplaceUnderscore(key, replaceUnderscore), app.Request.ServerVariables[key]);
				}
			}

			// Control values are collected only when a control is passed in. The parameterless
			// overload passes null, so it never includes them.
			if (control != null) {
				CollectControlValues(control, formPairs);
			}
			#endregion

			DataTable res = BuildValueTable(formPairs, htmlEncode);
			return res;
		}
		#endregion
    }
}

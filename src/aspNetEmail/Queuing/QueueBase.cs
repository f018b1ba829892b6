using System;
using System.Text;
using System.Data;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using aspNetEmailInternal;

namespace aspNetEmail.Queuing
{
	/// <summary>
	/// Provides base methods and properties for AspNetMailQueue and SmtpMailQueue.
	/// </summary>
	public abstract class QueueBase
	{		
		/// <summary>
		/// The EmailMessage associated with the queuing object.  Implementation of QueueBase is by association.
		/// </summary>
		private EmailMessage m_emailMessage;
		/// <summary>
		/// Null until set or resolved; ValidateMessage stores the result of ResolveEncoding here,
		/// so later calls reuse that encoding instead of resolving it again.
		/// </summary>
		private Encoding	m_encoding;
		/// <summary>
		/// When set, both merge events are queued through BeginInvoke and the sender carries on
		/// without waiting for the handlers.
		/// </summary>
		private ISynchronizeInvoke m_synchronizingObject;
		// Events called on asynchronous calls 
		[NonSerialized]
		internal BeforeRowMergeEventHandler beforeRowMergeHandler;
		[NonSerialized]
		internal MergedRowSentEventHandler mergedRowSentHandler;

		/// <summary>
		/// Constructor.
		/// </summary>
		public QueueBase()
		{
		}

        #region Public Abstract Methods

        /// <summary>
        /// Sends an email message using the internal EmailMessage object.
        /// </summary>
        /// <returns>Boolean indicating if email message was sent successfully.</returns>
        public abstract bool Send();
        /// <summary>
        /// Sends a mail merge email message using the passed in DataTable.  The internal EmailMessage object is used.
        /// </summary>
        /// <param name="dataTable">DataTable to merge a message and send.</param>
        /// <returns>Boolean indicating if email messages were sent succesfully.</returns>
        public abstract bool SendMailMerge(DataTable dataTable);
        #endregion

        #region Public Properties

        /// <summary>
        /// The EmailMessage associated with the internal confirguration object queue.  
        /// </summary>		
        public EmailMessage EmailMessage
        {
            get { return m_emailMessage; }
            set { m_emailMessage = value; }
        }
        /// <summary>
        /// Encoding object used when loading both message templates and attachments.
        /// </summary>
        [XmlIgnore]
        public Encoding Encoding
        {
            get { return m_encoding; }
            set { m_encoding = value; }
        }

        /// <summary>
        /// Gets or sets the object used to marshal event-handler calls that are issued 
        /// when an asynchronous action completes.
        /// </summary>
        public ISynchronizeInvoke SynchronizingObject
        {
            get
            {
                return this.m_synchronizingObject;
            }
            set
            {
                this.m_synchronizingObject = value;
            }
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Raised just before a row is merged into the email message.
        /// </summary>
        public event BeforeRowMergeEventHandler BeforeRowMerge
        {
            add { beforeRowMergeHandler += value; }
            remove { beforeRowMergeHandler -= value; }
        }

        /// <summary>
        /// Called by the system to raise the BeforeRowMerge event.
        /// </summary>
        /// <param name="e">BeforeRowMergeEventArgs</param>
        protected virtual void OnBeforeRowMerge(BeforeRowMergeEventArgs e)
        {
            if (beforeRowMergeHandler != null)
            {
                // BeginInvoke returns before the handler runs, so changes a handler makes to e may
                // not be seen when the merge continues.
                if (this.SynchronizingObject != null)
                    this.SynchronizingObject.BeginInvoke(beforeRowMergeHandler, new object[] { this, e });
                else
                    beforeRowMergeHandler(this, e);
            }
        }

        /// <summary>
        /// Raised just after an email message is sent for a row.
        /// </summary>
        public event MergedRowSentEventHandler MergedRowSent
        {
            add { mergedRowSentHandler += value; }
            remove { mergedRowSentHandler -= value; }
        }

        /// <summary>
        /// Called by the system to raise the MergedRowSent event.
        /// </summary>
        /// <param name="e">MergedRowSentEventArgs</param>
        protected virtual void OnMergedRowSent(MergedRowSentEventArgs e)
        {
            if (mergedRowSentHandler != null)
            {
                // Same marshalling rule as OnBeforeRowMerge: with a synchronizing object the
                // handler runs later, on that object's thread.
                if (this.SynchronizingObject != null)
                    this.SynchronizingObject.BeginInvoke(mergedRowSentHandler, new object[] { this, e });
                else
                    mergedRowSentHandler(this, e);
            }
        }

        #endregion

        #region Public Destination Methods
        
        /// <summary>
        /// Sends an email message using the passed in EmailMessage object.
        /// </summary>
        /// <param name="emailMessage">EmailMessage object used to send the message.</param>
        /// <returns>Boolean indicating if email message was sent successfully.</returns>
        public bool Send(EmailMessage emailMessage)
        {
            // This replaces the queue's message for good, so later calls to Send() or
            // SendMailMerge reuse it.
            this.EmailMessage = emailMessage;

            return this.Send();
        }

        /// <summary>
        /// Sends a mail merge email message using the passed in DataSet.  The internal EmailMessage object is used.
        /// </summary>
        /// <param name="dataSet">DataSet to merge a message and send.</param>
        /// <returns>Boolean indicating if email messages were sent succesfully.</returns>
        public bool SendMailMerge(DataSet dataSet)
        {
            if (dataSet == null)
                throw new ArgumentNullException(StringDecoder.Decode("ᓍᓊᓝᓊᒼᓎᓝ"));
                    
            // Only the first table is merged and any other tables in the set are ignored.
            return SendMailMerge(dataSet.Tables[0]);
        }

        /// <summary>
        /// Sends a mail merge email message using the passed in DataView.
        /// </summary>
        /// <param name="dataView">DataView to merge a message and send.</param>
        /// <returns>Boolean indicating if email messages were sent succesfully.</returns>
        public bool SendMailMerge(DataView dataView)
        {
            if (dataView == null)
                throw new ArgumentNullException(StringDecoder.Decode("ᓍᓊᓝᓊᒿᓒᓎᓠ"), StringDecoder.Decode("ᓍᓊᓝᓊᒿᓒᓎᓠᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
            if (dataView.Table == null)
                throw new ArgumentNullException(StringDecoder.Decode("ᓍᓊᓝᓊᒿᓒᓎᓠᒗᒽᓊᓋᓕᓎ"), StringDecoder.Decode("ᒽᓑᓎᒉᓙᓊᓛᓎᓗᓝᒉᒽᓊᓋᓕᓎᒉᓘᓏᒉᓝᓑᓎᒉᓍᓊᓝᓊᒿᓒᓎᓠᒉᓖᓞᓜᓝᒉᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));

            // The conversion is given the current message, so the message should be set before a
            // view is merged.
            DataTable dataTable = ByteFormatter.Convert(dataView, this.EmailMessage);

            return SendMailMerge(dataTable);	
        }

        /// <summary>
        /// Sends a mail merge email message using the passed in data store.  The internal EmailMesaage object is used.
        /// </summary>
        /// <param name="enumerableObject">An object that implements IEnumerable.  This object will be converted for mail merging.</param>
        /// <returns>Boolean indicating if email messages were sent succesfully.</returns>
        public bool SendMailMerge(IEnumerable enumerableObject)
        {
            if (enumerableObject == null)
            {
                throw new ArgumentException(StringDecoder.Decode("ᓎᓗᓞᓖᓎᓛᓊᓋᓕᓎᒸᓋᓓᓎᓌᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"), StringDecoder.Decode("ᓎᓗᓞᓖᓎᓛᓊᓋᓕᓎᒸᓋᓓᓎᓌᓝ"));
            }
			
            DataTable dataTable;
            // A reader gets its own conversion, which also receives the message, while other
            // enumerables are converted without it.
            if (enumerableObject is IDataReader)
            {
                dataTable = ByteFormatter.Convert((IDataReader)enumerableObject, this.EmailMessage);
                return SendMailMerge(dataTable);
            }
		
            dataTable = ByteFormatter.Convert(enumerableObject);
            // A failed conversion is logged and returned as false, not thrown. This matches the
            // other sends, which report failure by their return value.
            if (dataTable == null)
            {
                LogMessage(StringDecoder.Decode("ᒷᓘᒉᓛᓘᓠᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᓝᓑᓎᒉᓎᓗᓞᓖᓎᓛᓊᓋᓕᓎᒸᓋᓓᓎᓌᓝᒗᒉᒮᓡᓒᓝᓒᓗᓐᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒗ"));
                return false;
            }

            return SendMailMerge(dataTable);
        }

        /// <summary>
        /// Sends a mail merge to a list of file path strings contained in the email file.  Useful for batch processing files in a group.
        /// You probably want to use SendMailMergeList(ArrayList emailList) instead.
        /// </summary>
        /// <param name="emailFile">Name of email file containing the email template and list of file paths separated by a new line.</param>
        /// <returns>Boolean indicating if email messages were sent succesfully.</returns>
        public bool SendMailMergeList(string emailFile)
        {
            if (File.Exists(emailFile) == false)
                throw new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓏᓒᓕᓎᒉ") + emailFile);

            StreamReader emailReader = new StreamReader(emailFile);

            string emailPath;
            ArrayList emailList = new ArrayList();
            // Every line is kept after trimming, so a blank line in the file becomes an empty
            // entry in the list.
            while((emailPath = emailReader.ReadLine()) != null)
            {
                emailList.Add(emailPath.Trim());
            }
            emailReader.Close();

            return SendMailMergeList(emailList);
        }

        /// <summary>
        /// Sends a mail merge to a list of file path strings contained in the arrayList.  Useful for batch processing files in a group.
        /// </summary>
        /// <param name="emailList">ArrayList of file path strings used for mail merge.</param>
        /// <returns>Boolean indicating if email messages were sent succesfully.</returns>
        public bool SendMailMergeList(ArrayList emailList)
        {
            if (emailList == null || emailList.Count == 0)
            {
                throw new ArgumentNullException(StringDecoder.Decode("ᓎᓖᓊᓒᓕᒵᓒᓜᓝ"), StringDecoder.Decode("ᒽᓑᓎᒉᓎᓖᓊᓒᓕᒉᓕᓒᓜᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓑᓊᓟᓎᒉᓣᓎᓛᓘᒉᓎᓕᓎᓖᓎᓗᓝᓜᒗ"));
            }

            // Every element must be a string, because ToArray(typeof(string)) throws
            // InvalidCastException on any other type.
            string[] emailArray = (string[])emailList.ToArray(typeof(string));
            bool result = SendMailMergeList(emailArray);

            return result;
        }

        /// <summary>
        /// Sends a mail merge to a list of file path strings contained in the emailArray.  Useful for batch processing files in a group.
        /// </summary>
        /// <returns>Boolean indicating if email messages were sent succesfully.</returns>
        public bool SendMailMergeList(string[] emailArray)
        {
            if (emailArray == null || emailArray.Length == 0)
            {
                throw new ArgumentNullException(StringDecoder.Decode("ᓎᓖᓊᓒᓕᒪᓛᓛᓊᓢ"), StringDecoder.Decode("ᒽᓑᓎᒉᓎᓖᓊᓒᓕᒉᓊᓛᓛᓊᓢᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓑᓊᓟᓎᒉᓣᓎᓛᓘᒉᓎᓕᓎᓖᓎᓗᓝᓜᒗ"));
            }

            // Add a new entry to the internal EmailMessage to ensure To is valid
            this.EmailMessage.AddTo(this.EmailMessage.MMPrefix + StringDecoder.Decode("ᒮᓖᓊᓒᓕᓈᒪᓍᓍᓛᓎᓜᓜ") + this.EmailMessage.MMSuffix);
            // The array becomes a one-column table whose column name matches the merge field added
            // to To above. Each path therefore yields one merged row.
            DataTable emailTable = ByteFormatter.Convert(emailArray, StringDecoder.Decode("ᒮᓖᓊᓒᓕᓈᒪᓍᓍᓛᓎᓜᓜ"));
            return SendMailMerge(emailTable);
        }

        /// <summary>
        /// Sends a mail merge to a list of file path strings contained in the emailList string.  Useful for batch processing files in a group.  
        /// Email string used to seperate file names is a carraige return new line character. 
        /// Remember you can pass in just the body of an emwil filet if you want, ie, body of the file only with file pathes
        /// which means you can just send the file separated by a new line character, and strip off the email as well.
        /// </summary>
        /// <returns>Boolean indicating if email messages were sent succesfully.</returns>
        public bool SendMailMergeList(string emailList, string emailSeparator)
        {
            // A list holding only whitespace is rejected the same way as null.
            if (emailList == null || emailList.Trim().Length == 0)
            {
                throw new ArgumentNullException(StringDecoder.Decode("ᓎᓖᓊᓒᓕᒵᓒᓜᓝ"), StringDecoder.Decode("ᒽᓑᓎᒉᓎᓖᓊᓒᓕᒉᓕᓒᓜᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓑᓊᓟᓎᒉᓣᓎᓛᓘᒉᓎᓕᓎᓖᓎᓗᓝᓜᒗ"));
            }

            if (emailSeparator == null)
            {
                throw new ArgumentNullException(StringDecoder.Decode("ᓎᓖᓊᓒᓕᒼᓎᓙᓊᓛᓊᓝᓘᓛ"), StringDecoder.Decode("ᒽᓑᓎᒉᓎᓖᓊᓒᓕᒼᓎᓙᓊᓛᓊᓝᓘᓛᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
            }

            // The separator is escaped so it matches literally; "." or "|" are not treated as
            // patterns. For example, "a.txt\r\nb.txt" split on "\r\n" gives two entries, and a
            // trailing separator adds an empty last entry.
            string seperator2 = Regex.Escape(emailSeparator);
            string[] emailArray = Regex.Split(emailList, seperator2);

            bool rslt = SendMailMergeList(emailArray);

            return rslt;
        }
        #endregion

        #region Internal Private Common Send Methods
        /// <summary>
        /// The order of checks matters. The message must not be null, then the encoding is fixed,
        /// then a From address is required, and only then are recipients checked across all three
        /// header collections.
        /// </summary>
        internal void ValidateMessage()
        {
            if (this.m_emailMessage == null)
                throw new ArgumentNullException(StringDecoder.Decode("ᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎ"), StringDecoder.Decode("ᒽᓑᓎᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒉᓘᓋᓓᓎᓌᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));

            // Set encoding
            m_encoding = ResolveEncoding();

            // An empty From address is rejected as well as a null one.
            if (this.EmailMessage.FromAddress == null || this.EmailMessage.FromAddress.Length < 1)
            {
                throw new EmailException(StringDecoder.Decode("ᒶᓊᓒᓕᒉᒶᓎᓜᓜᓊᓐᓎᒉᓖᓞᓜᓝᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᒉᒯᒻᒸᒶᒉᓎᓖᓊᓒᓕᒉᓊᓍᓍᓛᓎᓜᓜ"));
            }

            MessageUtilities.ValidateRecipients(this.EmailMessage.GetToList(), this.EmailMessage.GetCcList(), this.EmailMessage.GetBccList(), this.EmailMessage);
        }

        internal void HandleException(Exception ex)
        {
            ReportError(string.Empty, ex);
        }

        /// <summary>
        /// With a message, the error is handed to it and nothing is thrown here. Without a message
        /// there is nowhere to report, so the exception is thrown again.
        /// </summary>
        internal void ReportError(string optionalMessage, Exception ex)
        {
            if (this.m_emailMessage != null)
            {
                this.m_emailMessage.HandleError(optionalMessage, ex);
            }
            else
            {
                throw ex;
            }
        }

        internal void LogDebug(string debugString)
        {
            // This needs EmailMessage to be set. Use IsDebugLogging where the message may be null.
            if (this.EmailMessage.LogDebugStatements)
            {
                LogMessage(StringDecoder.Decode("ᓄᒉᒭᒮᒫᒾᒰᒉᒼᒽᒪᒽᒮᒶᒮᒷᒽᒉᓆᒉ") + debugString + StringDecoder.Decode("ᑶᑳ"));
            }
        }

        /// <summary>
        /// Returns false when no message is set, instead of throwing.
        /// </summary>
        internal bool IsDebugLogging()
        {
            bool debugState = false;
            if (this.EmailMessage != null)
            {
                debugState = this.EmailMessage.LogDebugStatements;
            }

            return debugState;
        }
        /// <summary>
        /// When no message is set, nothing is written.
        /// </summary>
        internal void LogMessage(string format)
        {
            if (this.m_emailMessage != null)
                this.m_emailMessage.WriteLog(format);
        }

        /// <summary>
        /// The precedence is an explicitly set encoding, then the message's internal encoding after
        /// InitializeEncodings, then Encoding.Default. The resolved value is not stored here.
        /// </summary>
        internal Encoding ResolveEncoding()
        {
            if (this.m_encoding != null)
                return this.m_encoding;

            // Used when loading the message body and each attachment
            Encoding encoding = Encoding.Default;
            if (this.m_emailMessage != null)
            {
                this.m_emailMessage.InitializeEncodings();	
                if (this.m_emailMessage.InternalEncoding != null)
                    encoding = this.m_emailMessage.InternalEncoding;
                else
                    encoding = Encoding.Default;
            }

            return encoding;
        }

        /// <summary>
        /// Keys are collected from the headers, then the extra headers, then the custom headers, in
        /// that order. Duplicate names are kept, and an empty array is returned when there is no
        /// message.
        /// </summary>
        internal string[] GetHeaderNames()
        {
            string[] emailArray;
            ArrayList arrayList = new ArrayList();

            if (this.EmailMessage == null)
            {
                emailArray = new String[0];
                return emailArray;
            }

            NameValueCollection toColl = this.EmailMessage.GetToList();
            if (toColl != null && toColl.Count > 0)
            {
                IEnumerator toEnum = toColl.Keys.GetEnumerator();
                while (toEnum.MoveNext())
                {
                    arrayList.Add(toEnum.Current);
                }
            }
			
            NameValueCollection ccColl = this.EmailMessage.GetCcList();
            if (ccColl != null && ccColl.Count > 0)
            {	
                IEnumerator ccEnum = ccColl.Keys.GetEnumerator();
                while (ccEnum.MoveNext())
                {
                    arrayList.Add(ccEnum.Current);
                }
            }

            NameValueCollection bccColl = this.EmailMessage.GetBccList();
            if (bccColl != null && bccColl.Count > 0)
            {	
                IEnumerator bccEnum = bccColl.Keys.GetEnumerator();
                while (bccEnum.MoveNext())
                {
                    arrayList.Add(bccEnum.Current);
                }
            }

            emailArray = (string[])arrayList.ToArray(typeof(string));
	
            return emailArray;
        }

        /// <summary>
        /// A non-empty ReversePath takes priority over FromAddress for the MAIL FROM envelope. The
        /// result is an empty string only when there is no message.
        /// </summary>
        internal string GetReturnAddress()
        {
            string envelopeFrom = string.Empty;

            if (this.EmailMessage == null)
                return envelopeFrom;

            // ReversePath is the MAIL FROM: envelope
            if (this.EmailMessage.ReversePath != null && this.EmailMessage.ReversePath.Length > 0)
            {
                envelopeFrom = this.EmailMessage.ReversePath;
            }
            else
            {
                envelopeFrom = this.EmailMessage.FromAddress;
            }

            return envelopeFrom;
        }
        #endregion
    }
}

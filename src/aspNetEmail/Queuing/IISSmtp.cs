namespace aspNetEmail.Queuing
{
	using System;
	using System.Collections.Specialized;
	using System.Data;
	using System.IO;
	using System.Text;
	using aspNetEmail;
	using aspNetEmailInternal;

	/// <summary>
	/// Queueing component for sending mail through IIS.
	/// </summary>
	[Serializable(), CLSCompliant(true)]
	public class IISSmtp : QueueBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public IISSmtp() : base() {}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">The <see cref="EmailMessage" /> to set.</param>
		public IISSmtp(EmailMessage message) : this()
		{
			this.EmailMessage = message;
		}

		private bool m_dotStuff;
		/// <summary>
		/// Gets or sets whether dot-stuffing is kept in the message written to the pickup directory.
		/// </summary>
		/// <value>True for keeping dot-stuffing.</value>
		public bool DotStuff
		{
			get { return this.m_dotStuff; }
			set { this.m_dotStuff = value; }
		}

		private string m_fileExtension = StringDecoder.Decode("ᒗᓎᓖᓕ");
		/// <summary>
		/// Gets or sets the file extension to use for the file.
		/// </summary>
		public string FileExtension
		{
			get 
			{
				// A null extension is stored as empty, so file names never end in the text "null".
				if(this.m_fileExtension == null) this.m_fileExtension = String.Empty;
				return this.m_fileExtension; 
			}
			set { this.m_fileExtension = value; }
		}

		private string m_pickupDirectory;
		/// <summary>
		/// Gets or sets the pickup directory for IIS.
		/// </summary>
		public string PickupDirectory
		{
			get { return this.m_pickupDirectory; }
			set { this.m_pickupDirectory = value; }
		}

		private string m_xReceiver = EmailMessage.MSXReceiver;
		/// <summary>
		/// Gets or sets the format string to use for each X-Receiver parameter.
		/// </summary>
		/// <value>The default is <see cref="aspNetEmail.EmailMessage.MSXReceiver" />.</value>
		public string XReceiver
		{
			get 
			{
				if(this.m_xReceiver == null) this.m_xReceiver = EmailMessage.MSXReceiver;
				return this.m_xReceiver; 
			}
			set { this.m_xReceiver = value; }
		}

		private string m_xSender = EmailMessage.MSXSender;
		/// <summary>
		/// Gets or sets the format string to use for the X-Sender parameter.
		/// </summary>
		/// <value>The default is <see cref="aspNetEmail.EmailMessage.MSXSender" />.</value>
		public string XSender
		{
			get 
			{
				if(this.m_xSender == null) this.m_xSender = EmailMessage.MSXSender;
				return this.m_xSender; 
			}
			set { this.m_xSender = value; }
		}

		/// <summary>
		/// Occurs before the message is written out to the pickup directory.
		/// </summary>
		/// <remarks>
		/// <para>
		/// You can use this event to add information for routing and billing/tracking. You can also use it to manipulate or add the message body or headers before they are sent.
		/// </para>
		/// <para>
		/// Or you could use it as a filter to only write specific mail to the filesystem.
		/// </para>
		/// </remarks>
		[field: NonSerialized]
		public event PickupWriteEventHandler PickupWrite;
		/// <summary>
		/// Raises the <see cref="PickupWrite"/> event.
		/// </summary>
		/// <param name="e">The <see cref="PickupWriteEventArgs"/> object containing the path the message will be written to and the actual contents. These can be modified to manipulate the output, or the 'Cancel' property can be set to true to cancel the write.</param>
		protected virtual void OnPickupWrite(PickupWriteEventArgs e) 
		{
			if( null != PickupWrite )
			{
				if (null != SynchronizingObject)
				{
					// When a synchronizing object is set, handlers run on its thread and the call
					// waits for them, so WriteOutMessage reads the args after any changes or Cancel.
					SynchronizingObject.Invoke(PickupWrite,new object[] {this,e});
				}
				else 
				{
					PickupWrite(this,e);
				}
			}
		}

		/// <summary>
		/// Adds the original arrival time header to the <see cref="QueueBase.EmailMessage" />.
		/// </summary>
		public void AddOriginalArrivalTime()
		{
			if (this.EmailMessage != null) 
			{
				string val = IISSmtpTime(DateTime.Now);
				this.EmailMessage.AddHeader(StringDecoder.Decode("ᓁᒖᒸᓛᓒᓐᓒᓗᓊᓕᒪᓛᓛᓒᓟᓊᓕᒽᓒᓖᓎ"), val);
			}
		}

		/// <summary>
		/// Sends the <see cref="QueueBase.EmailMessage" /> object through IIS.
		/// </summary>
		/// <exception cref="EmailException"><see cref="QueueBase.EmailMessage" /> contains no properties or <see cref="PickupDirectory" /> has not been set.</exception>
		public override bool Send()
		{
			bool retVal = true;
			InitializeSend();

			// The dashes are removed from a new GUID, so every Send writes a fresh file and two
			// messages never overwrite each other.
			string filename = System.Guid.NewGuid().ToString().Replace(StringDecoder.Decode("ᒖ"), String.Empty) + this.FileExtension;
			string path = Path.Combine(this.PickupDirectory, filename);

			string contentType = String.Empty;
			string contents = CreateSmtpMessage(out contentType);
			retVal = WriteOutMessage(path, contents, contentType);

			return retVal;
		}

		/// <summary>
		/// Sends the <paramref name="emailMessage" /> object through IIS.
		/// </summary>
		/// <param name="emailMessage">The <see cref="EmailMessage" /> object to send.</param>
		/// <param name="pickupDirectory">The directory to save the message into.</param>
		/// <exception cref="EmailException"><paramref name="emailMessage" /> contains no properties or <paramref name="pickupDirectory" /> has not been set.</exception>
		public bool Send(EmailMessage emailMessage, string pickupDirectory)
		{
			this.PickupDirectory = pickupDirectory;
			return Send(emailMessage);
		}

		/// <summary>
		/// Sends a mail merged message through SMTP.
		/// </summary>
		/// <param name="dataTable">The data table that contains the data to merge into the message.</param>
		/// <returns>True if successful.</returns>
		/// <exception cref="EmailException">picupDirectory contains no value or the <paramref name="dataTable"/> does not contain at least one row.</exception>
		public override bool SendMailMerge(DataTable dataTable) 
		{
			return SendMailMergeIIS(dataTable);
		}

		/// <summary>
		/// Returns the current date and time in the format needed for the original arrival time header.
		/// </summary>
		public static string IISSmtpTime()
		{
			return IISSmtpTime(DateTime.Now);
		}

		/// <summary>
		/// Formats the date and time in the format needed for the original arrival time header.
		/// </summary>
		/// <param name="currentTime">The date and time to get a string for.</param>
		public static string IISSmtpTime(DateTime currentTime)
		{
			DateTime utcTime = currentTime.ToUniversalTime();
			string retVal = utcTime.ToString(StringDecoder.Decode("ᓍᓍᒉᒶᒶᒶᒉᓢᓢᓢᓢᒉᒱᒱᒣᓖᓖᒣᓜᓜᒗᓏᓏᓏᓏ"));
			retVal += StringDecoder.Decode("ᒉᒑᒾᒽᒬᒒᒉ");
			// Get in FILETIME format (number of 100 nanosecond intervals since Jan 1, 1601 UTC)
			string ftStr = utcTime.ToFileTime().ToString(StringDecoder.Decode("ᓁᒚᒟ"));
			string fHi, fLow;
			// The high and low halves are only appended when the hex FILETIME has exactly 16
			// digits; for shorter values the suffix is left out.
			if(ftStr.Length == 16)
			{
				// The first 8 hex digits are the high half and the last 8 the low half, and the
				// format writes the low half first.
				fHi = ftStr.Substring(0,8);
				fLow = ftStr.Substring(8);
				retVal += String.Format(StringDecoder.Decode("ᒯᒲᒵᒮᒽᒲᒶᒮᒦᓄᓤᒙᓦᒣᓤᒚᓦᓆ"),fLow,fHi);
			}

			return retVal;
		}

		private string CreateSmtpMessage(out string contentType)
		{
			StringBuilder msg = new StringBuilder();

			// An explicit reverse path takes priority over the From address as the envelope
			// sender.
			if(this.EmailMessage.ReversePath != null && this.EmailMessage.ReversePath.Length > 0)
			{
                msg.Append(string.Format(this.XSender, EmailMessage.ReversePath));
            }
			else
			{
				msg.Append(string.Format(this.XSender, EmailMessage.FromAddress));
			}

			// The recipient lines are returned through contentType only so they can be logged next
			// to the file name.
			contentType = GetRecipsForProtocol(this.EmailMessage);
			msg.Append(contentType); 

			string retVal = msg.ToString();

			string mContents = this.EmailMessage.ToString();
			if(mContents != null)
			{
				// Unless dot-stuffing is kept, doubled dots at the start of a line are collapsed,
				// because the pickup file is read directly rather than sent through a dot-stuffed
				// SMTP DATA stream.
				if(this.m_dotStuff == false) mContents = mContents.Replace(StringDecoder.Decode("ᑶᑳᒗᒗ"), StringDecoder.Decode("ᑶᑳᒗ"));
				retVal += mContents;
			}
	
			return retVal;
		}

		/// <summary>
		/// Builds one XReceiver line per key in each of the three collections; duplicate keys
		/// across collections produce duplicate receiver lines.
		/// </summary>
		private string GetRecipsForProtocol(EmailMessage m)
		{
			StringBuilder recips = new StringBuilder();   
			recips.Append(String.Empty);
			NameValueCollection toRecips = m.GetToList();
			if(toRecips != null && toRecips.Count > 0)
			{
				foreach(string key in toRecips)
				{
					recips.Append(String.Format(this.XReceiver, key));
				}
			}
			NameValueCollection ccRecips = m.GetCcList();
			if(ccRecips != null && ccRecips.Count > 0)
			{
				foreach(string key in ccRecips)
				{
					recips.Append(String.Format(this.XReceiver, key));
				}
			}
			NameValueCollection bccRecips = m.GetBccList();
			if(bccRecips != null && bccRecips.Count > 0)
			{
				foreach(string key in bccRecips)
				{
					recips.Append(String.Format(this.XReceiver, key));
				}
			}
			
			return recips.ToString();
		}

		private string ValidatePickupDirectory(string inPickupDirectory)
		{
			string retVal = null;
			// Lookup order: the argument, then the stored field, then the app setting, then the
			// registry.
			if (inPickupDirectory == null || inPickupDirectory.Length == 0)	
			{
				if(this.m_pickupDirectory == null || this.m_pickupDirectory.Length == 0)
				{
					// Look for the setting in the app.config
					if(global::System.Configuration.ConfigurationSettings.AppSettings[ConfigStrings.Text24] != null)
					{
						try
						{
							retVal = global::System.Configuration.ConfigurationSettings.AppSettings[ConfigStrings.Text24];
						} catch 
						{
							LogMessage(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓛᓎᓊᓍᒉ") + ConfigStrings.Text24 + StringDecoder.Decode("ᒉᓒᓗᒉᓝᓑᓎᒉᓊᓙᓙᒼᓎᓝᓝᓒᓗᓐᓜᒉᓘᓏᒉᓝᓑᓎᒉᓌᓘᓗᓏᓒᓐᒉᓏᓒᓕᓎᒑᓜᒒᒗ"));
						}
					} 
					else
					{
						// Check the registry to see where it was installed
						string keyName = ConfigStrings.Text23;
						try 
						{
							Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName);
							string regPath = key.GetValue(StringDecoder.Decode("ᒹᓊᓝᓑᓀᓀᓀᒻᓘᓘᓝ")).ToString();
							// The file name is cut off the registry path so that only its folder
							// is kept; with no separator the whole value is kept.
							int sepIndex = regPath.LastIndexOf(Path.DirectorySeparatorChar.ToString());
							if(sepIndex > -1) regPath = regPath.Substring(0,sepIndex);
							retVal = regPath + ConfigStrings.Text25;
						}
						catch
						{
							// A missing key or value ends here as well, because GetValue on a null
							// key or ToString on a null value throws inside the try.
							EmailException ex = new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓘᓛᒉᓘᓙᓎᓗᒉᓝᓑᓎᒉᓛᓎᓐᓒᓜᓝᓛᓢᒉᓔᓎᓢᒉ") + keyName + StringDecoder.Decode("ᒉᓏᓘᓛᒉᓕᓘᓌᓊᓝᓒᓗᓐᒉᓝᓑᓎᒉᒶᒼᒉᒺᓞᓎᓞᓎᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒉᓊᓗᓍᒉᓞᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉ") + ConfigStrings.Text24 + StringDecoder.Decode("ᒉᓒᓗᒉᓝᓑᓎᒉᓊᓙᓙᓜᓎᓝᓝᓒᓗᓐᓜᒉᓘᓏᒉᓝᓑᓎᒉᓌᓘᓗᓏᓒᓐᒉᓏᓒᓕᓎᒑᓜᒒᒗ"));
							HandleException(ex);
						}
					}
				} 
				else
				{
					retVal = this.m_pickupDirectory;
				}
			} 
			else
			{
				retVal = inPickupDirectory;
			}

			if(retVal != null && retVal.Length > 0)
			{
				// A trailing separator is added so the result can be joined to a file name.
				if(retVal.LastIndexOf(Path.DirectorySeparatorChar.ToString()) != (retVal.Length - 1)) retVal += Path.DirectorySeparatorChar.ToString();
				if(Directory.Exists(retVal) == false) 
				{
					this.HandleException(new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᒶᒼᒹᓒᓌᓔᓞᓙᒭᓒᓛᓎᓌᓝᓘᓛᓢᒉᓜᓙᓘᓘᓕᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒉ") + retVal));
				}
			}
			else
			{
				// An empty result reaches HandleException; whether it throws depends on that
				// method, so null may still be returned.
				HandleException(new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᒶᒼᒹᓒᓌᓔᓞᓙᒭᓒᓛᓎᓌᓝᓘᓛᓢᒉ")));
			}
			return retVal;
		}

		private string GetInternalQueueFileName()
		{
			string retVal = System.Guid.NewGuid().ToString().Replace(StringDecoder.Decode("ᒖ"), String.Empty) + StringDecoder.Decode("ᓈᓤᒙᓦ");

			// Use the ordered message ids
			if(this.EmailMessage != null && this.EmailMessage.BaseEFN != null && this.EmailMessage.BaseEFN.Trim().Length > 0)
			{
                    DateTime now = DateTime.Now;
					// The parts are not zero padded, so different times can give the same text;
					// for example 1:23 and 12:3 both become "123".
					string curTime = now.Year.ToString() + now.Month.ToString() + now.Day.ToString() + now.Hour.ToString() + now.Minute.ToString() + now.Second.ToString() + now.Millisecond.ToString();
					if(this.EmailMessage.BaseEFN != null)
					{
						retVal = this.EmailMessage.BaseEFN + curTime + StringDecoder.Decode("ᓈᓤᒙᓦ");
					}
			}
			// The extension follows the numbered placeholder, so formatting with the row index
			// yields one distinct file per row.
			retVal += this.FileExtension;

			return retVal;
		}

        #region New Events System
        private void InitializeSend()
		{
			this.ValidateMessage();

			// A DotStuff value of true set by the caller always wins; the message setting only
			// applies while the property is false, and after one send the field stays true if the
			// message asked for it.
			if(this.m_dotStuff == false) this.m_dotStuff = this.EmailMessage.MSPickupDotStuff;
			// The resolved directory is stored back in the field, so later sends skip the config
			// and registry lookup.
			this.m_pickupDirectory = ValidatePickupDirectory(this.m_pickupDirectory);
		}

		private bool WriteOutMessage(string fileName, string contents, string contentType)
		{
			bool retVal = true;
			bool cancelWrite = false;
			if(this.PickupWrite != null)
			{
				PickupWriteEventArgs ea = new PickupWriteEventArgs();
				ea.Contents = contents;
				ea.Path = fileName;
				this.OnPickupWrite(ea);
				// Cancel, Contents and Path are taken back only when the args report a change; a
				// handler that leaves them alone keeps the original file name and text.
				if(ea.modified)
				{
					cancelWrite = ea.Cancel;
					contents = ea.Contents;
					fileName = ea.Path;
				}
			}
			// A cancelled write returns false and writes no file, but it is logged and raises no
			// exception.
			if(cancelWrite)
			{
				LogMessage(String.Format(StringDecoder.Decode("ᒹᓒᓌᓔᓞᓙᒉᓠᓛᓒᓝᓎᒉᓌᓊᓗᓌᓎᓕᓕᓎᓍᒉᓏᓘᓛᒉᓤᒙᓦᑶᑳ"),fileName));
				retVal = false;
			}
			else
			{
				LogMessage(StringDecoder.Decode("ᓀᓛᓒᓝᓒᓗᓐᒉᓝᓘᒉᒹᓊᓝᓑᒣᒉ") + fileName + StringDecoder.Decode("ᑶᑳ")); 
				LogMessage(StringDecoder.Decode("ᒻᓎᓌᓒᓙᓒᓎᓗᓝᓜᒣᑶᑳ") + contentType);
			
				StreamWriter sw = null;
				try
				{
					sw = new StreamWriter(fileName,false,this.Encoding);
					sw.Write(contents);
					sw.Flush();
					sw.Close();
					retVal = true;
				}
				catch(Exception exc)
				{
					retVal = false;
					this.HandleException(exc);
				}
				finally
				{
					// Close is called again here so the writer is released when Write or Flush
					// throws; errors from this second close are swallowed so they cannot hide the
					// first failure.
					try
					{
						if(sw != null)
						{
							sw.Close();
							sw = null;
						}
					}
					catch{}
				}
			}

			return retVal;
		}

		private bool SendMailMergeIIS(DataTable dataTable)
		{
			bool retVal = true;
			InitializeSend();
 
			try
			{
				// An empty table is reported through HandleException and stops the merge before
				// any row is processed.
				if(dataTable == null || dataTable.Rows.Count == 0)
				{
					retVal = false;
					throw new EmailException(StringDecoder.Decode("ᒽᓑᓎᒉᒭᓊᓝᓊᒽᓊᓋᓕᓎᒉᓌᓘᓗᓝᓊᓒᓗᓒᓗᓐᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓍᓊᓝᓊᒉᓖᓞᓜᓝᒉᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒕᒉᓊᓗᓍᒉᓖᓞᓜᓝᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᓝᒉᓕᓎᓊᓜᓝᒉᒚᒉᓛᓘᓠᒉᓘᓏᒉᓍᓊᓝᓊᒗ"));
				}

			}
			catch(EmailException exc)
			{	
				retVal = false;
				this.HandleException(exc);
			}
			catch(Exception exc)
			{
				retVal = false;
				this.ReportError(StringDecoder.Decode("ᓊᓗᒉᓞᓗᓑᓊᓗᓍᓕᓎᓍᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᓝᓑᓎᒉᒶᓊᓒᓕᒶᓎᓛᓐᓎᒼᓎᓗᓍᒉᓖᓎᓝᓑᓘᓍᒗ"), exc);
			}

			// The return value is discarded; the directory was already resolved and stored by
			// InitializeSend.
			ValidatePickupDirectory(this.m_pickupDirectory);
			
			// Now do the work
			if(retVal == true) 
			{
				try 
				{
					// Create an internally usable file name
					string tempFileName = GetInternalQueueFileName();
					string toPath = Path.Combine(this.PickupDirectory,tempFileName);
					int columnCount = dataTable.Columns.Count;

					// Create the usable delimiters
					ColumnReplacer msgReplacer = new ColumnReplacer(this.EmailMessage.MMPrefix,this.EmailMessage.MMSuffix);
					for(int i=0;i<columnCount;i++) msgReplacer.AddColumn(dataTable.Columns[i].ColumnName);

					int rowCount = dataTable.Rows.Count;

					// Actually merge
					MailMergeProcessor ctl = new MailMergeProcessor();
					ctl.Snapshot(this.EmailMessage);
					for(int i=0;i<rowCount;i++) 
					{
						DataRow sDR = dataTable.Rows[i];

						bool mergeSuccess = true;
						try
						{
							// The message is reset from the template before each row, so fields
							// from the previous row do not carry over.
							this.EmailMessage = ctl.Restore(this.EmailMessage);
							if(this.beforeRowMergeHandler != null)
							{
								BeforeRowMergeEventArgs bma = new BeforeRowMergeEventArgs(sDR);
								this.OnBeforeRowMerge(bma);
							}
							this.EmailMessage = ctl.ResolveRecipients(sDR,this.EmailMessage);

							// See if we have enough addresses at this point. if not, report the error
							int totAddrCount = MessageUtilities.ReportCollectionCounts(this.EmailMessage);
							// A row that merges to no recipients is skipped and reported; the
							// merge continues with the next row.
							if(totAddrCount < 1)
							{
								mergeSuccess = false;
								ReportError(string.Empty, new EmailException(StringDecoder.Decode("ᒷᓘᒉᓟᓊᓕᓒᓍᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᒭᓊᓝᓊᒻᓘᓠᒉᒑᓒᓗᓍᓎᓡᒉᓘᓏᒉᓛᓘᓠᒣᒉ") + i.ToString() + StringDecoder.Decode("ᒒ")));
								if(this.IsDebugLogging()) 
								{
									LogMessage(StringDecoder.Decode("ᒵᓘᓐᓐᓒᓗᓐᒉᒭᓊᓝᓊᒻᓘᓠᒉᓌᓘᓗᓝᓎᓗᓝᓜᑶᑳ"));
									MessageUtilities.AppendDataRow(sDR,this.EmailMessage);
								}
							}
							else 
							{
								this.EmailMessage = ctl.ReplaceTokens(msgReplacer,sDR,this.EmailMessage, out mergeSuccess);

								if(mergeSuccess)
								{
									// toPath holds a format placeholder, so each row index gives
									// its own file name.
									string cFilePath = String.Format(toPath, i);
									string cType = String.Empty;
									string cContents = CreateSmtpMessage(out cType);
									mergeSuccess = WriteOutMessage(cFilePath, cContents, cType);
								}
							}
						}
						catch(Exception exc) 
						{
							// A failure on one row is reported and counted as unsuccessful, but it
							// does not stop the remaining rows.
							mergeSuccess = false;
							ReportError(StringDecoder.Decode("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓎᓖᓊᓒᓕᓒᓗᓐᒉᓝᓑᓎᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᓜᒉᓘᓏᒉᓝᓑᓎᒉᒶᓊᓒᓕᒉᒶᓎᓛᓐᓎᒉᒭᓊᓝᓊᒽᓊᓋᓕᓎᒣᒉ"),exc);
						}

						if(this.mergedRowSentHandler != null) 
						{
							MergedRowSentEventArgs mma = new MergedRowSentEventArgs(sDR, mergeSuccess);
							this.OnMergedRowSent(mma);
							// Only a handler's Cancel stops the loop; the rows already written
							// remain in the pickup folder.
							if(mma.Cancel) 
							{
								retVal = false;
								LogMessage(StringDecoder.Decode("ᒮᓡᓒᓝᓒᓗᓐᒉᒶᓊᓒᓕᒶᓎᓛᓐᓎᒉᓋᓎᓌᓊᓞᓜᓎᒉᓌᓊᓗᓌᓎᓕᒉᓠᓊᓜᒉᓌᓊᓕᓕᓎᓍᒗᑶᑳ"));
								break;
							}
						}
					}

					// Clear the temporary EmailMessage
					this.EmailMessage = ctl.Restore(this.EmailMessage);

				}
				catch(Exception exc) 
				{
					retVal = false;
					ReportError(StringDecoder.Decode("ᓊᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓌᓊᓕᓕᒗ"), exc);
				}
			}

			return retVal;
		}

		#endregion
	}
}

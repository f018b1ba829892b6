using System;
using System.Data;
using System.IO;
using aspNetEmail;
using aspNetEmailInternal;

namespace aspNetEmail.Queuing
{
	///	<summary>
	///	Represents a queue of RFC2822 formatted message files that will be
	///	sent by a mail dispatcher.
	///	</summary>
	[Serializable]	
	[CLSCompliant(true)]
	public class Rfc2822Queue : QueueBase
	{
		#region Fields

		private string fileExtension;
		private string directory;

		#endregion

		#region Properties

		///	<summary>
		///	Gets or sets the extension of the files are written, e.g. '.eml' or '.txt'.
		///	</summary>
		public string FileExtension
		{
			get 
			{ 
				// A null extension is stored as empty, so callers can append it without a null
				// check.
				if (this.fileExtension==null)
					this.fileExtension = String.Empty;
				return this.fileExtension; 
			}
			set { this.fileExtension = value; }
		}

		///	<summary>
		///	Gets or sets the directory in which the files will be written, e.g. 'c:\mail\queue' or './mail/queue'.
		///	</summary>
		public string Directory 
		{ 
			get { return this.directory; } 
			set { this.directory = value; } 
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public Rfc2822Queue()
		{
			this.fileExtension = ExtensionInterfaceConstants.QueueLocationParameterValue;
		}

		/// <summary>
		/// Parameterised constructor.
		/// </summary>
		/// <param name="message">An <code>EmailMessage</code> object.</param>
		public Rfc2822Queue(aspNetEmail.EmailMessage message) : this()
		{
			this.EmailMessage = message;
		}

		#endregion

		#region Events
		///	<summary>
		///	Raised when writing of an message file is starting.
		///	</summary>
		///	<remarks>Allows writing of the line to be stopped.</remarks>
		[field: NonSerialized]
		public event Rfc2822QueueWriteEventHandler Rfc2822QueueWrite;

		///	<summary>
		///	Raises the <code>Rfc2822QueueWrite</code> event.
		///	</summary>
		///	<param name="e">An <code>Rfc2822QueueWriteEventArgs</code> that contains the event data.</param>
		protected virtual void OnRfc2822QueueWrite(Rfc2822QueueWriteEventArgs e)
		{
			if(this.Rfc2822QueueWrite!=null)
			{
				if(this.SynchronizingObject != null)
				{
					// With a synchronizing object the handler runs through Invoke and this
					// method waits for it, so WriteMessage reads the args after the handler ran.
					this.SynchronizingObject.Invoke(this.Rfc2822QueueWrite, new object[]{this, e});
				}
				else
				{
					this.Rfc2822QueueWrite(this, e);
				}
			}
		}
		#endregion

		#region Methods

		///	<summary>
		///	Sends the <code>EmailMessage</code> data by writing the content
		///	to a file.
		///	</summary>
		///	<returns>true when the file is written, false if writing failed.</returns>
		public override bool Send()
		{
			bool bResult = true;

			// Check state of object(s)
			this.DoPreSendTests();

			// messageFile
			string messageFile = Guid.NewGuid().ToString().Replace("-", String.Empty) + this.FileExtension;
			string pathFile = Path.Combine(this.Directory, messageFile);

			// Get message text.
			string text = this.GetMessageText() ;

			// Write the file.
			bResult = this.WriteMessage(pathFile, text);

			// Return result.
			return bResult;
		}

		///	<summary>
		///	Sends the <code>EmailMessage</code> data by writing the content
		///	to a file.
		///	</summary>
		///	<param name="emailMessage">The email message to be queued.</param>
		///	<param name="directory">The queue directory to write the email message file to.</param>
		///	<returns>true when the message has been written, false if write failed.</returns>	
		public bool Send(aspNetEmail.EmailMessage emailMessage, string directory)
		{
			// The directory is stored on the instance, so later Send calls keep using it.
			this.Directory = directory;
			return this.Send(emailMessage);
		}

		///	<summary>
		///	Sends one message for each row of a given <code>DataTable</code>. 
		///	</summary>
		///	<param name="dataTable">A <code>DataTable</code> that contains the data to be merged.</param>
		///	<returns>true if all messages were queued successfully.</returns>
		public override bool SendMailMerge(DataTable dataTable)
		{
			return this.MailMerge(dataTable);
		}
		#endregion
		
		#region Private Methods
		///	<summary>
		///	Returns a string containing the EmailMessage data.
		///	</summary>
		private string GetMessageText()
		{
			return this.EmailMessage.ToString();
		}

		///	<summary>
		///	Generates a unique message id and returns the filename of the message.
		///	</summary>
		private string GetMessageFilename()
		{
			string fileName = Guid.NewGuid().ToString().Replace("-", String.Empty) + StringDecoder.Decode("ᓈᓤᒙᓦ");
			DateTime dt;
			string postfix;

			if (this.EmailMessage != null && this.EmailMessage.BaseEFN != null && this.EmailMessage.BaseEFN.Trim().Length > 0)
			{
				dt = DateTime.Now;
				// The date parts are joined without padding, so one timestamp string can stand for
				// different times; 1 Nov at 1:05 and 11 Jan at 0:5 both give "1110" after the
				// year. Time is also only taken to the millisecond.
				postfix = string.Concat(dt.Year.ToString(),
					dt.Month.ToString(),
					dt.Day.ToString(),
					dt.Hour.ToString(),
					dt.Minute.ToString(),
					dt.Second.ToString(),
					dt.Millisecond.ToString());
				fileName = this.EmailMessage.BaseEFN + postfix + StringDecoder.Decode("ᓈᓤᒙᓦ");
			}

			// The extension follows the row placeholder, which a merge fills with the row index.
			fileName = fileName + this.FileExtension;

			return fileName;
		}

		///	<summary>
		///	Performs tests before the email is sent.
		///	</summary>
		private void DoPreSendTests()
		{
			base.ValidateMessage();

			// Checked before any path is built; Path.Combine would otherwise fail on a null
			// directory.
			if(this.Directory==null || this.Directory.Trim().Length==0)
				throw new ArgumentNullException(ErrorCodeHelper.QueueDirNotSpecifiedEx, ErrorHelper.QueueDirNotSpecifiedEx);
		}
		
		///	<summary>
		///	Writes the message out to specified location.
		///	</summary>
		private bool WriteMessage(string path, string contents)
		{
			bool bResult = true;
			bool cancelRequested = false;

			if(this.Rfc2822QueueWrite!=null)
			{
				Rfc2822QueueWriteEventArgs queueWriteEvent = new Rfc2822QueueWriteEventArgs();
				queueWriteEvent.Contents = contents;
				queueWriteEvent.Path = path;

				this.OnRfc2822QueueWrite(queueWriteEvent);

				// Client response to the event raised...
				if(queueWriteEvent.modified)
				{
					cancelRequested = queueWriteEvent.Cancel;
					contents = queueWriteEvent.Contents;
					path     = queueWriteEvent.Path;
				}
			}
			
			if(cancelRequested)
			{
				this.LogMessage(String.Format(DebugLogMessageHelper.WriteCancelledForMessage, path));
				bResult = false;
			}
			else
			{
				this.LogMessage(DebugLogMessageHelper.WritingMessageToFile + path + DebugLogMessageHelper.DotThree);

				StreamWriter writer = null;
				try
				{
					// The false argument overwrites any existing file at the path instead of
					// appending to it.
					writer = new StreamWriter(path, false, this.Encoding);
					writer.Write(contents);
					writer.Flush();
					writer.Close();
					bResult = true;
				}
				catch(Exception anyEx)
				{
					bResult = false;
					this.HandleException(anyEx);
				}
				finally
				{
					// Close in finally covers a failed Write; errors from this second Close are
					// ignored so they cannot hide the first exception.
					try
					{
						if(writer!=null)
						{
							writer.Close();
							writer = null;
						}
					}
					catch{}
				}
			}

			return bResult;
		}

		///	<summary>
		///	Performs mail merge on a message.
		///	</summary>
		private bool MailMerge(DataTable dataTable)
		{
			bool bResult = true;
			
			this.DoPreSendTests();

			try
			{
				// Check contents of datatable
				if(dataTable==null || dataTable.Rows.Count==0)
				{
					bResult = false;
					throw new EmailException(ErrorHelper.MailMergeNoData);
				}
			}
			catch(EmailException emailEx)
			{
				bResult = false;
				this.HandleException(emailEx);
			}
			catch(Exception anyEx)
			{
				bResult = false;
				this.ReportError(ErrorHelper.MailMergeTableErrors, anyEx);
			}

			// Set "base" email file name. Validation should have been done prior to calling this function.
			string outputPath = this.Directory;

			// Process datatable, error code should be trapped internally. If caught write will have been aborted.
			if(bResult)
			{
				try
				{
					string fileName = this.GetMessageFilename();
					string outputFilename = Path.Combine(outputPath, fileName);
					int numColumns = dataTable.Columns.Count;
					ColumnReplacer dsc=new ColumnReplacer(this.EmailMessage.MMPrefix, this.EmailMessage.MMSuffix);

					for(int j = 0; j < numColumns; j++)
					{
						string key = dataTable.Columns[j].ColumnName;
						dsc.AddColumn(key);
					}

					int numRows = dataTable.Rows.Count;
					MailMergeProcessor mergeProcessor = new MailMergeProcessor();
					mergeProcessor.Snapshot(this.EmailMessage);

					// Send a message for each row
					for (int i=0;i<numRows;i++) 
					{
						DataRow row = dataTable.Rows[i];

						// Row level processing started
						bool messageSent = true;

						try
						{
							// Destination headers are undone before each row so addresses merged
							// for the previous row do not carry into the next.
							this.EmailMessage = mergeProcessor.Restore(this.EmailMessage);
							// Fire BeforeRowMerge - perform mail merge

							if(this.beforeRowMergeHandler!=null)
							{
								BeforeRowMergeEventArgs beforeRowMerge = new BeforeRowMergeEventArgs(row);
								this.OnBeforeRowMerge(beforeRowMerge);
							}
							
							this.EmailMessage = mergeProcessor.ResolveRecipients(row, this.EmailMessage);

							// Check for empty recipient field
							int recipientCount = MessageUtilities.ReportCollectionCounts(this.EmailMessage);
							// A row that merges to no recipients is reported and skipped, and the
							// loop goes on to the next row.
							if(recipientCount<1)
							{
								messageSent = false;
								this.ReportError(String.Empty, new EmailException(ErrorHelper.MailMergeNoRecipients + i.ToString() + ErrorHelper.GenericFullStop));
								if(this.IsDebugLogging())
								{
									this.LogMessage(DebugLogMessageHelper.IgnoreErrorsEventArgsOff);
									MessageUtilities.AppendDataRow(row, this.EmailMessage);
								}
							}
							else
							{
								// Mail merge destination string in Dictionary
								this.EmailMessage = mergeProcessor.ReplaceTokens(dsc, row, this.EmailMessage, out messageSent);

								// Put it in the queue
								if(messageSent)
								{
									// The row index fills the placeholder of the file name.
									string path = String.Format(outputFilename, i);
									string contents = this.GetMessageText();
									messageSent = WriteMessage(path, contents);
								}
							}

						}
						catch(Exception anyEx)
						{
							messageSent = false;
							this.ReportError(ErrorHelper.MailMergeCouldntSend, anyEx);
						}

						// Setting Cancel in the MergedRowSent handler stops the remaining rows and
						// makes the result false; the rows already written stay on disk.
						if(this.mergedRowSentHandler != null)
						{
							MergedRowSentEventArgs mergedRowSentEvent = new MergedRowSentEventArgs(row, messageSent);
							this.OnMergedRowSent(mergedRowSentEvent);
	
							if(mergedRowSentEvent.Cancel)
							{
								bResult = false;
								this.LogMessage(DebugLogMessageHelper.MergedRowSentRequestedCancel);
								break;
							}
						}
					}

					// Restore original headers
					this.EmailMessage = mergeProcessor.Restore(this.EmailMessage);
				}
				catch(Exception anyEx)
				{
					bResult = false;
					this.ReportError(ErrorHelper.MailMergeTableErrors, anyEx);
				}
			}
			// Return result
			return bResult;
		}
		#endregion
	}
}

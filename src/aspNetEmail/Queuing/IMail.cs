#region Using Directives

using System;
using System.IO;
using System.Text;
using System.Data;
using System.Timers;
using System.Security;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Configuration;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Net.Sockets;
using aspNetEmailInternal;

#endregion

namespace aspNetEmail.Queuing
{
	/// <summary>
	/// Write email messages to the IMail queue.
	/// </summary>
	public class IMail : QueueBase
	{
		#region Private Members
		private string _host;
		private string _spoolDirectory;
		#endregion

		#region Events

		/// <summary>
		/// Occurs when an email is written to the IMail mail queue.
		/// This can be used to override default values before email 
		/// is written to the queue.
		/// </summary>
		[field: NonSerialized]
		public event aspNetEmail.Queuing.IMailWriteEventHandler  IMailWrite;
		
		/// <summary>
		/// Called when an email is written to the IMail spool directory.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnIMailWrite (IMailWriteEventArgs e)
		{
			if (IMailWrite != null)
			{
				if (SynchronizingObject != null)
				{
					// With a synchronizing object the handler runs on its thread and the call
					// waits for it, so edits made by the handler are seen when the event args
					// are read back after this returns.
					SynchronizingObject.Invoke(IMailWrite, new object[]{this, e});
				}
				else
				{
					IMailWrite(this, e);
				}
			}
		}
		

		#endregion



		#region Constructors
		/// <summary>
		/// Constructs an IMail object.
		/// </summary>
		public IMail()
		{
			
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// The SMTP host that will receive the messages placed in 
		/// the IMail spool directory.
		/// </summary>
		public string Host
		{
			get 
			{
				return _host;
			}
			set
			{
				_host = value;
			}
		}
		
		/// <summary>
		/// The IMail spool directory.  Emails are placed in this 
		/// directory.
		/// </summary>
		public string SpoolDirectory
		{
			get 
			{
				return _spoolDirectory;
			}
			set
			{
				_spoolDirectory = value;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Validates that an EmailMessage was set.  
		/// Returns true if the email is written to the IMail spool directory.
		/// Returns false if there were errors.
		/// <code lang="C#">
		/// IMail iMail = new IMail();
		/// iMail.SpoolDirectory = "c:\\imail\\spool\\";
		/// EmailMessage emailMessage = new EmailMessage();
		/// emailMessage.ToAddress = "someone@anywhere.example";
		/// emailMessage.FromAddress = "me@mycompany.example";
		/// emailMessage.BodyText = "Hello world.";
		/// emailMessage.Subject = "Some email";
		/// iMail.EmailMessage = emailMessage;
		/// iMail.Send();
		/// </code>
		/// </summary>
		/// <returns></returns>
		public override bool Send()
		{
			ValidateSettings();
			return SaveToIMailQueue();
		}

		/// <summary>
		/// Writes an email to the IMail queue to be sent at another time.
		/// </summary>
		/// <param name="emailMessage">
		/// Email to write to the IMail queue
		/// </param>
		/// <param name="spoolDirectory"></param>
		/// <returns>
		/// True if the email is written to the queue successfully
		/// </returns>
		public bool Send(EmailMessage emailMessage, string spoolDirectory)
		{
			// This sets the property permanently, so later calls to Send without a directory also
			// use this folder.
			this.SpoolDirectory = spoolDirectory;
			return this.Send(emailMessage);
		}
		


		/// <summary>
		/// Sends mail merge emails from a DataTable.
		/// </summary>
		/// <param name="dataTable">
		/// DataTable that holds the MailMerge data.
		/// </param>
		/// <returns>True if there were no errors.</returns>
		public override bool SendMailMerge(DataTable dataTable)
		{
			return MailMergeForDataTable(dataTable);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Writes a mail merge of email messages to the spool directory.
		/// </summary>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		private bool MailMergeForDataTable(DataTable dataTable)
		{
			bool success = true;
			
			// validate email message was set
			ValidateSettings();
			
			#region Validate DataTable Input
			try
			{
				// A null or empty table is thrown and caught immediately below. That sets success
				// to false, and no rows are processed.
				if (dataTable == null || dataTable.Rows.Count == 0)
				{
					success = false;
					throw new EmailException(StringDecoder.Decode("ᒽᓑᓎᒉᒭᓊᓝᓊᒽᓊᓋᓕᓎᒉᓌᓘᓗᓝᓊᓒᓗᓒᓗᓐᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓍᓊᓝᓊᒉᓖᓞᓜᓝᒉᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒕᒉᓊᓗᓍᒉᓖᓞᓜᓝᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᓝᒉᓕᓎᓊᓜᓝᒉᒚᒉᓛᓘᓠᒉᓘᓏᒉᓍᓊᓝᓊᒗ"));
				}
			}
			catch(EmailException ex)
			{
				success = false;
                HandleException(ex);
			}
			catch(Exception ex)
			{
				success = false;
				ReportError(StringDecoder.Decode("ᒪᓗᒉᓞᓗᓑᓊᓗᓍᓕᓎᓍᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᓝᓑᓎᒉᒶᓊᓒᓕᒶᓎᓛᓐᓎᒼᓎᓗᓍᒉᓖᓎᓝᓑᓘᓍᒗ"), ex);
			}
			#endregion

			#region Mail Merge Data
			
			if (success)
			{
				try
				{
					int columnCount = dataTable.Columns.Count;
					// Every column name is registered as a merge field, with the message's prefix
					// and suffix wrapped around it.
					ColumnReplacer mergeFields = new ColumnReplacer(this.EmailMessage.MMPrefix, this.EmailMessage.MMSuffix);
					
					// Add all the column names as valid merge fields
					for (int i = 0; i < columnCount; i ++)
					{
						mergeFields.AddColumn(dataTable.Columns[i].ColumnName);
					}

					int rowCount = dataTable.Rows.Count;

					// Get the current To value before the loop
					MailMergeProcessor mergeHelper = new MailMergeProcessor();
					// Captures the To value once, before any row changes it. Each row and the
					// final cleanup restore from this copy.
					mergeHelper.Snapshot(this.EmailMessage);
					
					// Loop through rows now and get mail merge values for each row
					for (int i = 0; i < rowCount; i ++)
					{
						#region Email Process Loop
						DataRow row = dataTable.Rows[i];
						
						bool ok = true;
						try
						{
							// set the to address back to the original if it was changed last time
							EmailMessage = mergeHelper.Restore(EmailMessage);

							// Handle BeforeRowMerge Event
							if (beforeRowMergeHandler != null)
							{
								BeforeRowMergeEventArgs e = new BeforeRowMergeEventArgs(row);
								OnBeforeRowMerge(e);
							}

							EmailMessage = mergeHelper.ResolveRecipients(row, EmailMessage);

							// If there are no recipients, report an error and don't send this row
							int count = MessageUtilities.ReportCollectionCounts(EmailMessage);
							// A row with no recipients is skipped and reported, but the overall
							// result stays true. Only exceptions and cancellation make the merge
							// return false.
							if (count < 1)
							{
								ok = false;
								ReportError(string.Empty, new EmailException(StringDecoder.Decode("ᒷᓘᒉᓟᓊᓕᓒᓍᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᒭᓊᓝᓊᒻᓘᓠᒉᒑᓒᓗᓍᓎᓡᒉᓘᓏᒉᓛᓘᓠᒣᒉ") + i.ToString() + StringDecoder.Decode("ᒒ")));
								
								if (IsDebugLogging())
								{
									LogMessage(StringDecoder.Decode("ᒵᓘᓐᓐᓒᓗᓐᒉᒭᓊᓝᓊᒻᓘᓠᒉᓌᓘᓗᓝᓎᓗᓝᓜᑶᑳ"));
									MessageUtilities.AppendDataRow(row, EmailMessage);
								}
							}
							else
							{
								// The replacement reports failure through ok, and the row is
								// written only when ok is true.
								EmailMessage = mergeHelper.ReplaceTokens(mergeFields, row, EmailMessage, out ok);
								if (ok)
								{
									ok = SaveToIMailQueue();
								}
							}
						}
						catch(Exception ex)
						{
							ok = false;
							ReportError(StringDecoder.Decode("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓎᓖᓊᓒᓕᓒᓗᓐᒉᓝᓑᓎᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᓜᒉᓘᓏᒉᓝᓑᓎᒉᒶᓊᓒᓕᒉᒶᓎᓛᓐᓎᒉᒭᓊᓝᓊᒽᓊᓋᓕᓎᒣᒉ"), ex);
						}
						
						// This is raised for every row that was attempted, whether it succeeded,
						// failed or was skipped. The args carry the row's outcome.
						if (mergedRowSentHandler != null)
						{
							MergedRowSentEventArgs e = new MergedRowSentEventArgs(row, ok);
							OnMergedRowSent(e);
							
							// A handler cancel stops all remaining rows and makes the merge return
							// false. Rows already written stay in the spool directory.
							if (e.Cancel == true)
							{
								success = false;
								LogMessage(StringDecoder.Decode("ᒮᓡᓒᓝᓒᓗᓐᒉᒶᓊᓒᓕᒶᓎᓛᓐᓎᒉᓋᓎᓌᓊᓞᓜᓎᒉᓌᓊᓗᓌᓎᓕᒉᓠᓊᓜᒉᓌᓊᓕᓕᓎᓍᒗᑶᑳ"));
								break;
							}
						}
						#endregion
					}
				
					// Always leave this email in its original state
					EmailMessage = mergeHelper.Restore(EmailMessage);
				}
				catch(Exception ex)
				{
					success = false;
					ReportError(StringDecoder.Decode("ᓊᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓌᓊᓕᓕᒗ"), ex);
				}
			}

			#endregion
			
			return success;
		}

		/// <summary>
		/// Setup default values.
		/// </summary>
		private void ValidateSettings()
		{
			base.ValidateMessage();
			// The resolved path, with a trailing separator, is stored back in the field, so later
			// sends reuse it without reading the settings or the registry again.
			_spoolDirectory = GetSpoolDirectory(_spoolDirectory);
		}

		/// <summary>
		/// Uses the given folder, the SpoolDirectory property, the 
		/// appSettings or the registry to determine the 
		/// spool directory to use.
		/// </summary>
		/// <returns></returns>
		private string GetSpoolDirectory(string optionalFolder)
		{
			// The lookup order is: the argument, then the field, then appSettings, then the
			// registry. ValidateSettings passes the field itself, so appSettings and the registry
			// are consulted only when it is empty.
			string spoolDirectory = null;
			// If the optionalFolder is not empty, use that instead
			if (optionalFolder == null || optionalFolder.Length == 0)
			{
				// Use the local _spoolDirectory value, or else the value from the config file or the registry
				if (_spoolDirectory == null || _spoolDirectory.Length == 0)
				{
                    // Try to get the setting from the Web.Config/app.config
                    if (ConfigurationSettings.AppSettings[ConfigStrings.Text27] != null)
                    {
                        try
                        {
                            spoolDirectory = ConfigurationSettings.AppSettings[ConfigStrings.Text27];
                        }
                        catch
                        {
                            LogMessage(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓛᓎᓊᓍᒉ") + ConfigStrings.Text27 + StringDecoder.Decode("ᒉᓒᓗᒉᓝᓑᓎᒉᓊᓙᓙᒼᓎᓝᓝᓒᓗᓐᓜᒉᓘᓏᒉᓝᓑᓎᒉᓌᓘᓗᓏᓒᓐᒉᓏᓒᓕᓎᒑᓜᒒᒗ"));
                        }
                    }
					else
					{

                        // Get the default value from the registry
                        string registryPath = ConfigStrings.Text26;
						try
						{
							// If the key is missing, OpenSubKey returns null, and the dereference
							// on the next line throws. The catch reports it, and spoolDirectory
							// stays null.
							RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath);
							spoolDirectory = key.GetValue(StringDecoder.Decode("ᒼᓙᓘᓘᓕᒭᓒᓛ")).ToString();
						}
						catch
						{
                            string logExtra = string.Empty;
							ReportError(logExtra,
								new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓘᓛᒉᓘᓙᓎᓗᒉᓝᓑᓎᒉᓛᓎᓐᓒᓜᓝᓛᓢᒉᓔᓎᓢᒉ") + registryPath + StringDecoder.Decode("ᒉᓏᓘᓛᒉᓕᓘᓌᓊᓝᓒᓗᓐᒉᓝᓑᓎᒉᒲᒶᓊᓒᓕᒉᓜᓙᓘᓘᓕᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒗᓊᓗᓍᒉᓞᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉ") + ConfigStrings.Text27 + StringDecoder.Decode("ᒉᓒᓗᒉᓝᓑᓎᒉᓊᓙᓙᓜᓎᓝᓝᓒᓗᓐᓜᒉᓘᓏᒉᓝᓑᓎᒉᓌᓘᓗᓏᓒᓐᒉᓏᓒᓕᓎᒑᓜᒒᒗ")));
						}
					}
				}
				else
				{
					spoolDirectory = _spoolDirectory;
				}
			}
			else
			{
				spoolDirectory = optionalFolder;
			}

			// Validate the spool directory
			if (spoolDirectory != null && spoolDirectory.Length > 0)
			{
                // Ensures a trailing separator. For example, "c:\imail\spool" becomes
                // "c:\imail\spool\".
                if (spoolDirectory.LastIndexOf(Path.DirectorySeparatorChar.ToString()) != (spoolDirectory.Length - 1))
				{
					spoolDirectory = spoolDirectory + Path.DirectorySeparatorChar.ToString();
				}

				// A missing directory is only reported. The path is still returned and used, so
				// the later file writes are where the failure surfaces.
				if (! Directory.Exists(spoolDirectory))
				{
					// Missing Spool Directory
					this.ReportError(string.Empty, 
						new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᒲᒶᓊᓒᓕᒉᓜᓙᓘᓘᓕᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒉ") + spoolDirectory));
				}
			}
			else
			{
				// An empty result is reported but still returned, and the writes then combine file
				// names with an empty directory.
				ReportError(string.Empty, 
					new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᒲᒶᓊᓒᓕᒉᓜᓙᓘᓘᓕᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒗᒉ")));
			}

			return spoolDirectory;
		}

		/// <summary>
		/// Returns the Host if it is set; otherwise the part of the 
		/// given address that follows the separator character.
		/// </summary>
		/// <param name="fromAddress"></param>
		/// <returns></returns>
		private string GetPlainFromAddress(string fromAddress)
		{
			// A non-blank Host always takes precedence over any value derived from the address.
			if (_host != null && _host.Trim().Length > 0)
			{
				return _host;
			}

			string plainAddress = string.Empty;
			if (fromAddress != null && fromAddress.Length > 0 )
			{				
				int separatorPos = fromAddress.IndexOf(StringDecoder.Decode("ᒩ"));
				
				// The separator must be neither the first nor the last character. Otherwise the
				// result is an empty string.
				if (separatorPos > 0 && separatorPos < fromAddress.Length - 1)
				{
					// Take the substring starting after the separator
					plainAddress = fromAddress.Substring(separatorPos + 1);
				}
			}

			return plainAddress;
		}

		/// <summary>
		/// Saves the email properties to the IMail spool directory.
		/// </summary>
		/// <returns>true if the email was written successfully.</returns>
		private bool SaveToIMailQueue()
		{
			bool success = true;
			
			// get basic properties
			Guid guid = Guid.NewGuid();
			
			// Removes the separator characters from the GUID text, leaving 32 hex digits to use in
			// both file names.
			string uniqueId = guid.ToString().Replace(StringDecoder.Decode("ᒖ"), string.Empty); ;

			// dFilePath and qFilePath are fully qualified file names
			string theDFileName = string.Format(ConfigStrings.DataFileFormat, uniqueId);
			string theQFileName = string.Format(ConfigStrings.ControlFileFormat, uniqueId);
			string qFilePath = Path.Combine(_spoolDirectory, theQFileName);
			string dFilePath = Path.Combine(_spoolDirectory, theDFileName);
				

			StringBuilder sb = new StringBuilder();
			sb.AppendFormat(ConfigStrings.DataFileLineFormat, dFilePath);
			// When a reverse path is set, it supplies both of these sender lines, and the From
			// address is ignored.
			if (EmailMessage.ReversePath != null && EmailMessage.ReversePath.Length > 0)
			{
				sb.AppendFormat(ConfigStrings.DomainLineFormat, GetPlainFromAddress(EmailMessage.ReversePath));
				sb.AppendFormat(ConfigStrings.SenderLineFormat, EmailMessage.ReversePath);
			}
			else
			{
				sb.AppendFormat(ConfigStrings.DomainLineFormat, GetPlainFromAddress(EmailMessage.FromAddress));
				sb.AppendFormat(ConfigStrings.SenderLineFormat, EmailMessage.FromAddress);
			}
			
			// Every recipient from all three collections is written with the same format, so the Q
			// file does not record which collection an address came from.
			if (EmailMessage.CcAddresses != null && EmailMessage.CcAddresses.Count > 0)
			{
				foreach (string to in EmailMessage.CcAddresses)
				{
					sb.AppendFormat(ConfigStrings.RecipientLineFormat, to);
				}
			}
			
			if (EmailMessage.CarbonCopyAddresses != null && EmailMessage.CarbonCopyAddresses.Count > 0)
			{
				foreach (string cc in EmailMessage.CarbonCopyAddresses)
				{
					sb.AppendFormat(ConfigStrings.RecipientLineFormat, cc);
				}
			}
			
			if (EmailMessage.BccAddresses != null && EmailMessage.BccAddresses.Count > 0)
			{
				foreach (string bcc in EmailMessage.BccAddresses)
				{
					sb.AppendFormat(ConfigStrings.RecipientLineFormat, bcc);
				}
			}
			
			// The D file holds the whole message text. The Q file holds only the path and envelope
			// lines built above.
			string dFileContents = EmailMessage.ToString();
			string qFileContents = sb.ToString();
			
			#region Handle Write Event
					
			if (IMailWrite != null)
			{
				IMailWriteEventArgs e = new IMailWriteEventArgs();
				e.DFileContents = dFileContents;
				e.DFilePath = dFilePath;
				e.QFileContents = qFileContents;
				e.QFilePath = qFilePath;
				OnIMailWrite(e);

				// Handler edits, including Cancel, are applied only when the args report
				// themselves modified. Setting Cancel without marking the args modified still
				// writes the original files.
				if (e.modified)
				{
					dFileContents = e.DFileContents;
					dFilePath = e.DFilePath;
					qFileContents = e.QFileContents;
					qFilePath = e.QFilePath;
					success = (e.Cancel == false);
					if (e.Cancel)
					{
						LogMessage(string.Format(StringDecoder.Decode("ᒲᒶᓊᓒᓕᒉᓠᓛᓒᓝᓎᒉᓌᓊᓗᓌᓎᓕᓕᓎᓍᒉᓏᓘᓛᒉᒭᒯᓒᓕᓎᒉᒑᓤᒙᓦᒒᒉᓊᓗᓍᒉᒺᒯᓒᓕᓎᒉᒑᓤᒚᓦᒒ"), dFilePath, qFilePath));
						// Do not continue down into create files code
					}
				}
			}

			#endregion

			#region Create the Files
				
			// The D file is written before the Q file, and the Q file only if the D file
			// succeeded, so a Q entry never points to a D file that failed to write.
			if (success)
			{
				bool okay = true;
				// Create the D file
				try
				{				
					// The second argument false overwrites any existing file at this path. A
					// GUID-based name makes a collision unlikely.
					StreamWriter sw = new StreamWriter(dFilePath, false, Encoding);
					sw.Write(dFileContents);				
					sw.Flush();
					sw.Close();
				}
				catch(Exception ex)
				{
					LogMessage(string.Format(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓠᓛᓒᓝᓎᒉᓌᓘᓗᓝᓎᓗᓝᓜᒉᓝᓘᒉᒭᒯᓒᓕᓎᒹᓊᓝᓑᒉᒑᓤᒙᓦᒒ"), dFilePath));
					HandleException(ex);
					okay = false;
					success = false;
				}

				if (okay)
				{
					try
					{
						StreamWriter sw = new StreamWriter(qFilePath, false, Encoding);
						sw.Write(qFileContents);
						sw.Flush();
						sw.Close();
					}
					catch(Exception ex)
					{
						LogMessage(string.Format(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓠᓛᓒᓝᓎᒉᓌᓘᓗᓝᓎᓗᓝᓜᒉᓝᓘᒉᒺᒯᓒᓕᓎᒹᓊᓝᓑᒉᒑᓤᒙᓦᒒ"), qFilePath));
						HandleException(ex);
						// If the D file is already written when the Q file fails, the D file is
						// left in the spool directory.
						success = false;
					}
				}
			}

			#endregion
			
			return success;
		}
		#endregion
	}
}

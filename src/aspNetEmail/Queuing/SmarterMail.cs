using System;
using System.IO;
using System.Data;
using System.Web;
using System.Text;
using System.Configuration;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using aspNetEmailInternal;
namespace aspNetEmail.Queuing 
{
	/// <summary>
	/// This is described under the title "Appendix D - Integrating with other Email Systems from within ASP pages, Send to another email system through a queue directory".
	/// </summary>
	public class SmarterMail : QueueBase
	{

		#region PUBLIC METHODS
		/// <summary>
		/// Creates a new SmarterMail instance.
		/// </summary>
		public SmarterMail() : base()
		{
		}
		/// <summary>
		/// Creates a new SmarterMail instance.
		/// </summary>
		public SmarterMail(EmailMessage message) : this()
		{
			EmailMessage = message;
		}
		#endregion


		#region PUBLIC PROPERTIES
		private string _spoolDirectory;
		/// <summary>
		/// Specifies the directory to write the files. By default, the class reads it from the application settings
		/// or from the Registry.
		/// The class generates a GUID for each file. It appends <b>.hdr</b> for the header of each message,  and <b>.eml</b> for the 
		/// <i>Internet Message</i>, which itself contains the header.
		/// </summary>
		public string SpoolDirectory 
		{ 
			get { return _spoolDirectory; } 
			set { _spoolDirectory = value; }
		}
		#endregion


		#region PUBLIC EVENTS
		[field: NonSerialized] private SmarterMailWriteEventHandler _onSmarterMailWrite;
		public event SmarterMailWriteEventHandler SmarterMailWrite
		{ 
			add { _onSmarterMailWrite += value; }
			remove { _onSmarterMailWrite -= value; }
		}
		protected virtual void OnSmarterMailWrite(SmarterMailWriteEventArgs e) 
		{ 
			if ( _onSmarterMailWrite != null )
			{
				if (SynchronizingObject != null)
				{
					// With a synchronizing object the handler runs through Invoke and this
					// method waits for it, so CreateFilesAndClose reads the args after the handler ran.
					SynchronizingObject.Invoke(_onSmarterMailWrite,new object[]{this,e});
				}
				else
				{
					_onSmarterMailWrite(this,e);
				}
			}
		}
		#endregion


		#region ABSTRACT AND OVERRIDABLE METHODS
		/// <summary>
		/// Sends an email through SmarterMail, as discussed on section <i>APPENDIX D - INTEGRATING WITH OTHER EMAIL SYSTEMS FROM WITHIN ASP PAGES,
		/// Send to another email system through a queue directory</i> of the <i>aspNetEmail Manual</i>.
		/// </summary>
		/// <exception cref="EmailException">If if was not  possible to establish a valid destination for the queue.
		///  SpoolDirectory first, then the application settings, otherwise tries the Registry.
		/// </exception>
		/// <returns>True if the email was successfully sent.</returns>
		public override bool Send()
		{
			// Send returns false if a write handler cancels or a file write fails.
			bool returnValue = true;

			/* Initialization of the object
			 ***************************************************************************/
			LoadConfigurationSettings();
			/* Build the files with an unique name
			 ***************************************************************************/
			string guid = System.Guid.NewGuid().ToString().Replace(StringDecoder.Decode("ᒖ"), String.Empty);	
			string eml = guid + StringDecoder.Decode("ᒗᓎᓖᓕ"); 
			string hdr = guid + StringDecoder.Decode("ᒗᓑᓍᓛ");
			string filePathEml = Path.Combine(SpoolDirectory,eml) ;
			string hdrPath = Path.Combine(SpoolDirectory,hdr) ;

			string tempString = string.Empty;
			string emlString = CreateEmlFile();
			string hdrString = CreateHeaderFile(out tempString);
			returnValue = CreateFilesAndClose(hdrPath,filePathEml,hdrString,emlString,tempString);
			return returnValue;
		}

		/// <summary>
		/// Sends an email through SmarterMail, as discussed on section <i>APPENDIX D - INTEGRATING WITH OTHER EMAIL SYSTEMS FROM WITHIN ASP PAGES,
		/// Send to another email system through a queue directory</i> of the <i>aspNetEmail Manual</i>. This method allows you to
		/// specify <i>SpoolDirectory</i> in the parameter <i>directory</i>.
		/// </summary>
		/// <exception cref="EmailException">If it  was not  possible to establish a valid destination for the queue.
		///  SpoolDirectory first, then the application settings, otherwise tries the Registry.
		/// </exception>
		/// <returns>True if the email was successfully sent.</returns>
		/// <param name="emailMessage">A valid instance of <b><a>EmailMessage</a></b>, from which the email will be sent.</param>
		/// <param name="directory">The directory to sent the <i>.hdr</i> and <i>.eml</i> files to.</param>
		public bool Send(EmailMessage emailMessage, string directory)
		{
			// Setting the property first means the explicit folder wins over settings and the
			// registry.
			SpoolDirectory = directory;
			return Send(emailMessage);
		}

		/// <summary>
		/// Sends a mail merge in bulk through SmarterMail, as discussed on section <i>APPENDIX D - INTEGRATING WITH OTHER EMAIL SYSTEMS FROM WITHIN ASP PAGES,
		/// Send bulk and mail merge</i> of the <i>aspNetEmail Manual</i>. 
		/// </summary>
		/// <exception cref="EmailException">By itself, or via an <a>AfterMergedRowSentEventHandler</a>. If there is a problem in one record, 
		/// the file is not written and an <a>EmailExceptionEvent</a> is raised.</exception>
		/// <returns>True if the entire mail merge was sent without errors.</returns>
		/// <param name="dataTable">A <b><a>DataTable</a></b> with the list of records to be mailed to. Each column
		/// is referred to as <code>##Column##</code> or <code>#@Column@#</code>, according to the setting in the property 
		/// <a>MMSuffix</a>. When properties <a>To</a> or <a>MessageBody</a> are set with <code>##Column##</code>, they are replaced on the fly with the date
		/// received in that column.</param>
		public override bool SendMailMerge(DataTable dataTable)
		{
			return SendIt(dataTable);
		}
		#endregion


		#region PRIVATE METHODS
		private string CreateEmlFile()
		{
			string emlPart = EmailMessage.ToString(false);
			return emlPart;
		}

		/// <summary>
		/// The companion text starts with the reverse path, or with the from address when no
		/// reverse path is set. Addresses from the three header collections follow in order,
		/// separated after the first entry. With no addresses the list is empty. The list alone is
		/// also returned through tempString for logging.
		/// </summary>
		private string CreateHeaderFile(out string tempString)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(StringDecoder.Decode("ᓀᓛᓒᓝᓝᓎᓗᑶᑳ"));
			if (EmailMessage.ReversePath != null && EmailMessage.ReversePath.Length > 0) 
			{
				sb.Append(EmailMessage.ReversePath); 	
			} 
			else 
			{
				sb.Append(EmailMessage.FromAddress); 	
			}
			sb.Append(StringDecoder.Decode("ᑶᑳ"));
			bool comma = false;
			tempString = string.Empty;
			StringBuilder sbr = new StringBuilder();
			if (EmailMessage.GetToList() != null && EmailMessage.GetToList().Count > 0)
			{
				foreach(string add in EmailMessage.GetToList())
				{
					if (comma) sbr.Append(StringDecoder.Decode("ᒕᒉ"));
					sbr.Append(add);
					comma=true;
				}
			}
			if (EmailMessage.GetCcList() != null && EmailMessage.GetCcList().Count > 0)
			{
				foreach(string add in EmailMessage.GetCcList())
				{
					if (comma) sbr.Append(StringDecoder.Decode("ᒕᒉ"));
					sbr.Append(add);
					comma=true;
				}
			}
			if (EmailMessage.GetBccList() != null && EmailMessage.GetBccList().Count> 0)
			{
				foreach(string add in EmailMessage.GetBccList())
				{
					if (comma) sbr.Append(StringDecoder.Decode("ᒕᒉ"));
					sbr.Append(add);
					comma=true;
				}
			}
			tempString = sbr.ToString();
			sb.Append(tempString);
			return sb.ToString();
		}
		
		private string GetSpoolDirectory(string directory)
		{
			string _directory = null;
			// An explicit argument wins outright. Otherwise application settings are used, then
			// the registry. Because callers pass SpoolDirectory itself, a non-empty property is
			// returned as given, after trimming.
			if (directory != null)
			{
				_directory = directory;
			} 
			else 
			{	
				if (SpoolDirectory == null || SpoolDirectory.Length == 0) 
				{
					if (ConfigurationSettings.AppSettings[ConfigStrings.Text29] != null)
					{
						// Fast route.
						_directory = ConfigurationSettings.AppSettings[ConfigStrings.Text29];
					}
					else
					{
						// Any failure in the registry and file lookup is reported rather than
						// rethrown. _directory then stays null and falls through to the null
						// branch below.
						try 
						{
							LogMessage(string.Format(StringDecoder.Decode("ᒻᓎᓊᓍᓒᓗᓐᒉᓛᓎᓐᓒᓜᓝᓛᓢᒉᓔᓎᓢᒉᓤᒙᓦᒉᓏᓘᓛᒉᓝᓑᓎᒉᒼᓖᓊᓛᓝᓎᓛᒶᓊᓒᓕᒉᓜᓎᓛᓟᓒᓌᓎᒉᓕᓘᓌᓊᓝᓒᓘᓗᒗᑶᑳ"),ConfigStrings.Text28));
							RegistryKey rk = Registry.LocalMachine.OpenSubKey(ConfigStrings.Text28);
							LogMessage(StringDecoder.Decode("ᒻᓎᓊᓍᓒᓗᓐᒉᒼᓖᓊᓛᓝᓎᓛᒶᓊᓒᓕᒉᒲᓖᓊᓐᓎᒹᓊᓝᓑᒉᓟᓊᓕᓞᓎᒗᑶᑳ"));
							string simlocation = rk.GetValue(StringDecoder.Decode("ᒲᓖᓊᓐᓎᒹᓊᓝᓑ")).ToString();
							simlocation=simlocation.Replace(StringDecoder.Decode("ᒋ"),String.Empty);
							LogMessage(string.Format(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᒼᓖᓊᓛᓝᓎᓛᒶᓊᓒᓕᒉᓜᓎᓛᓟᓒᓌᓎᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒉᓠᓊᓜᒉᓕᓘᓌᓊᓝᓎᓍᒣᒉᓄᓤᒙᓦᓆᑶᑳ"),simlocation));
							// The companion file is looked for in the folder that holds the
							// executable named by the registry value, after the character stripped
							// above has been removed.
							string spoolFileFormat = Path.GetDirectoryName(simlocation);
							string spoolFileFormatXsl = StringDecoder.Decode("ᓖᓊᓒᓕᒬᓘᓗᓏᓒᓐᒗᓡᓖᓕ");
							string spoolFileFormatPath= Path.Combine(spoolFileFormat,spoolFileFormatXsl);
							LogMessage(string.Format(StringDecoder.Decode("ᒻᓎᓊᓍᓒᓗᓐᒉᓝᓑᓎᒉᓖᓊᓒᓕᒬᓘᓗᓏᓒᓐᒗᓡᓖᓕᒉᓏᓒᓕᓎᒉᓏᓘᓞᓗᓍᒉᓊᓝᒣᒉᓄᓤᒙᓦᓆᑶᑳ"),spoolFileFormatPath));
							StreamReader sr = new StreamReader(spoolFileFormatPath);
							string xsLines = sr.ReadToEnd();
							sr.Close();
							// The spool path is the named group of the static pattern matched
							// against the whole file text. If nothing matches, the group value is
							// empty rather than null, so the existence check below decides the
							// outcome.
							_directory = rx.Match(xsLines).Groups[StringDecoder.Decode("ᓜᓙᓘᓘᓕᒹᓊᓝᓑ")].Value;
							LogMessage(string.Format(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓜᓙᓘᓘᓕᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒉᓠᓊᓜᒉᓕᓘᓌᓊᓝᓎᓍᒉᓒᓗᒉᓝᓑᓎᒉᓖᓊᓒᓕᒬᓘᓗᓏᓒᓐᒗᓡᓖᓕᒉᓏᓒᓕᓎᒣᒉᓤᒙᓦᑶᑳ"),_directory));
						} 
						catch(Exception e) 
						{
							ReportError(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓠᓊᓜᒉᓛᓊᓒᓜᓎᓍᒉᓊᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓝᓑᓎᒉᒼᓖᓊᓛᓝᓎᓛᒶᓊᓒᓕᒉᓜᓙᓘᓘᓕᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒗ"),e);
						}	
					}
				}
			}
			if (_directory != null)
			{
				// A trailing separator is added only when the folder exists. A missing folder is
				// passed to HandleException, which may or may not throw.
				_directory = _directory.Trim();
				if (Directory.Exists(_directory)) 
				{
					if (!_directory.EndsWith(Path.DirectorySeparatorChar.ToString()))
					{
						_directory = _directory + Path.DirectorySeparatorChar;
					}
				}
				else
				{
					HandleException(new EmailException(string.Format(StringDecoder.Decode("ᒽᓑᓎᒉᒼᓖᓊᓛᓝᓎᓛᒶᓊᓒᓕᒉᓜᓙᓘᓘᓕᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒣᒉᓤᒙᓦᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓎᓡᓒᓜᓝᒗ"),_directory)));
				}
			} 
			else 
			{
				HandleException(new EmailException(StringDecoder.Decode("ᒽᓑᓎᒉᒼᓖᓊᓛᓝᓎᓛᒶᓊᓒᓕᒉᓜᓙᓘᓘᓕᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ")));
			}
			return _directory;
		}

		private string CreateFileName()
		{
			// When the message has a non-blank BaseEFN, that value is used in place of the GUID.
			// The timestamp parts are appended without padding, so 1:02:03 and 10:20:3 could
			// produce the same digits within a day.
			string guid = System.Guid.NewGuid().ToString().Replace(StringDecoder.Decode("ᒖ"), String.Empty) + StringDecoder.Decode("ᓈᓤᒙᓦ");
			if (EmailMessage != null)
			{
				if (EmailMessage.BaseEFN != null && EmailMessage.BaseEFN.Trim().Length > 0)
				{
					// DateTime.Now is local time. Two rows created in the same millisecond with
					// the same BaseEFN would get the same name.
					DateTime dt = DateTime.Now;
					// For example, 2024-03-05 09:07:06.045 gives the stamp "202435976" followed by
					// "45".
					string stamp = dt.Year.ToString() + dt.Month.ToString() + dt.Day.ToString() + dt.Hour.ToString() +
						dt.Minute.ToString() + dt.Second.ToString() + dt.Millisecond.ToString();
					guid = EmailMessage.BaseEFN + stamp + StringDecoder.Decode("ᓈᓤᒙᓦ"); 
				}
			}
			return guid;
		}

		private void LoadConfigurationSettings()
		{
			base.ValidateMessage();
			// Validation runs before the folder lookup, so an invalid message is rejected before
			// any settings or registry access.
			_spoolDirectory = GetSpoolDirectory(SpoolDirectory);
		}

		/// <summary>
		/// The message file is written first and the companion file only if that write succeeded. A
		/// reader polling the folder then never sees a companion file whose message file is absent.
		/// If the companion write fails, the message file stays on disk and false is returned.
		/// </summary>
		private bool CreateFilesAndClose(string hdrPath,string filePathEml,string hdrString, string emlString, string recipients)
		{
			bool returnValue = true;
			bool cancel = false;
			if (_onSmarterMailWrite != null)
			{
				SmarterMailWriteEventArgs e = new SmarterMailWriteEventArgs();
				e.HdrPath = hdrPath;
				e.EmlPath = filePathEml;
				e.HdrContents = hdrString;
				e.EmlContents = emlString;
				OnSmarterMailWrite(e);
				// Handler changes are taken only when the args report themselves modified. A
				// handler that sets Cancel without marking the args modified does not stop the
				// write.
				if (e.modified)
				{
					cancel = e.Cancel;
					hdrPath = e.HdrPath;
					filePathEml = e.EmlPath;
					hdrString = e.HdrContents;
					emlString = e.EmlContents;
				}
			}
			if (cancel)
			{
				LogMessage(string.Format(StringDecoder.Decode("ᒼᓖᓊᓛᓝᓎᓛᒶᓊᓒᓕᒉᓠᓛᓒᓝᓎᒉᓌᓊᓗᓌᓎᓕᓕᓎᓍᒉᓏᓘᓛᒉᓤᒙᓦᑶᑳ"),filePathEml));
				returnValue =false;
			}
			else
			{
				LogMessage(StringDecoder.Decode("ᓀᓛᓒᓝᓒᓗᓐᒉᓝᓘᒉᓎᓖᓕᒉᓏᓒᓕᓎᒣᒉ") + filePathEml + StringDecoder.Decode("ᑶᑳ"));
				StreamWriter swEml=null;
				try 
				{	
					swEml = new StreamWriter(filePathEml,false,Encoding);
					swEml.Write(emlString);
					swEml.Flush();
					swEml.Close();
					returnValue=true;
				} 
				catch(Exception ex) 
				{
					returnValue = false;
					LogMessage(string.Format(StringDecoder.Decode("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓛᓒᓝᓒᓗᓐᒉᓝᓑᓎᒉᓎᓖᓕᒉᓌᓘᓗᓝᓎᓗᓝᓜᒉᓝᓘᒉᓤᒙᓦᑶᑳ"),filePathEml));
					HandleException(ex);
				}
				finally 
				{
					try 
					{
						if (swEml!=null)
						{
							swEml.Close();
							swEml = null;
						}
					} 
					catch {}
				}
				if (returnValue) 
				{
					LogMessage(StringDecoder.Decode("ᓀᓛᓒᓝᓒᓗᓐᒉᓝᓘᒉᓑᓍᓛᒉᓏᓒᓕᓎᒣᒉ") + hdrPath + StringDecoder.Decode("ᑶᑳ"));
					LogMessage(StringDecoder.Decode("ᒻᓎᓌᓒᓙᓒᓎᓗᓝᓜᒣᑶᑳ") + recipients + StringDecoder.Decode("ᑶᑳ"));
					StreamWriter swHdr=null;
					try 
					{	
						swHdr = new StreamWriter(hdrPath,false,Encoding);
						swHdr.Write(hdrString);
						swHdr.Flush();
						swHdr.Close();
						returnValue=true;
					} 
					catch(Exception ex) 
					{
						returnValue = false;
						LogMessage(string.Format(StringDecoder.Decode("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓒᓛᓝᓒᓗᓐᒉᓠᓛᓒᓝᓒᓗᓐᒉᓝᓑᓎᒉᓑᓍᓛᒉᓌᓘᓗᓝᓎᓗᓝᓜᒉᓝᓘᒉᓤᒙᓦ"),hdrPath));
						HandleException(ex);
					}
					finally 
					{
						try 
						{
							if (swHdr!=null)
							{
								swHdr.Close();
								swHdr = null;
							}
						} 
						catch {}
					}
				}
			}
			return returnValue;
		}


		private bool SendIt(DataTable dataTable) 
		{
			bool result=true;

			LoadConfigurationSettings();
			try 
			{
				// An empty or null table is rejected before any file is built. The exception is
				// routed through HandleException, so whether it reaches the caller depends on that
				// method.
				if (dataTable == null || dataTable.Rows.Count == 0)
				{
					result=false;
					throw new EmailException(StringDecoder.Decode("ᒽᓑᓎᒉᒭᓊᓝᓊᒽᓊᓋᓕᓎᒉᓌᓘᓗᓝᓊᓒᓗᓒᓗᓐᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓍᓊᓝᓊᒉᓖᓞᓜᓝᒉᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒕᒉᓊᓗᓍᒉᓖᓞᓜᓝᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᓝᒉᓕᓎᓊᓜᓝᒉᒚᒉᓛᓘᓠᒉᓘᓏᒉᓍᓊᓝᓊᒗ"));
				}
			} 
			catch (EmailException eEx) 
			{
				result=false;
				HandleException(eEx);
			} 
			catch (Exception ex) 
			{
				result=false;
				ReportError(StringDecoder.Decode("ᓊᓗᒉᓞᓗᓑᓊᓗᓍᓕᓎᓍᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᓝᓑᓎᒉᒶᓊᓒᓕᒶᓎᓛᓐᓎᒼᓎᓗᓍᒉᓖᓎᓝᓑᓘᓍᒗ"),ex);
			}

			GetSpoolDirectory(SpoolDirectory);
			if (result) 
			{
				try 
				{
					string guid = CreateFileName();
					string hdr = guid + StringDecoder.Decode("ᒗᓑᓍᓛ");
					string eml = guid + StringDecoder.Decode("ᒗᓎᓖᓕ");
					string filePathHdr = Path.Combine(SpoolDirectory,hdr);
					string filePathEml = Path.Combine(SpoolDirectory,eml);
					int nCols = dataTable.Columns.Count;
					// The replacer is given every column name once, before the row loop, using the
					// message's merge prefix and suffix.
					aspNetEmailInternal.ColumnReplacer _row = new aspNetEmailInternal.ColumnReplacer(EmailMessage.MMPrefix,EmailMessage.MMSuffix);
					int index=0;
					for(;index<nCols;index++) 
					{
						// register every column with the replacer
						_row.AddColumn(dataTable.Columns[index].ColumnName);
					}
					
					int nRows = dataTable.Rows.Count;

					aspNetEmailInternal.MailMergeProcessor st = new aspNetEmailInternal.MailMergeProcessor();
					// The unmerged message is saved once. Each row restarts from that copy, so
					// values from one row never leak into the next.
					st.Snapshot(EmailMessage);
					for (int indexR=0; indexR<nRows; indexR++)
					{
						DataRow row = dataTable.Rows[indexR];
						bool sendThisVersion=true;
						try 
						{
							EmailMessage = st.Restore(EmailMessage);
							if (beforeRowMergeHandler != null)
							{
								OnBeforeRowMerge(new BeforeRowMergeEventArgs(row));
							}			
							EmailMessage = st.ResolveRecipients(row,EmailMessage);
							// A row that yields fewer than one recipient after merging is reported
							// and skipped. Its contents are logged only when debug logging is on.
							int swapThem = MessageUtilities.ReportCollectionCounts(EmailMessage);	
							if (swapThem < 1)
							{
								sendThisVersion = false;
								ReportError(String.Empty,new EmailException(StringDecoder.Decode("ᒷᓘᒉᓟᓊᓕᓒᓍᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᒭᓊᓝᓊᒻᓘᓠᒉᒑᓒᓗᓍᓎᓡᒉᓘᓏᒉᓛᓘᓠᒣᒉ") + indexR.ToString() + StringDecoder.Decode("ᒒ")));
								if (IsDebugLogging()) 
								{ 
									LogMessage(StringDecoder.Decode("ᒵᓘᓐᓐᓒᓗᓐᒉᒭᓊᓝᓊᒻᓘᓠᒉᓌᓘᓗᓝᓎᓗᓝᓜᑶᑳ"));
									MessageUtilities.AppendDataRow(row,EmailMessage);
								}
							}
							else
							{
								EmailMessage = st.ReplaceTokens(_row,row,EmailMessage,out sendThisVersion);
								if (sendThisVersion)
								{
									// The per-row file name comes from formatting the base path
									// with the row index.
									string hdrPath = string.Format(filePathHdr,indexR);
									string filePathEmlPath = string.Format(filePathEml,indexR);
									string tempString=string.Empty;
									string emlString = CreateEmlFile();
									string hdrString = CreateHeaderFile(out tempString);
									sendThisVersion = CreateFilesAndClose(hdrPath,filePathEmlPath,hdrString,emlString,tempString);
								}
							}
						} 
						catch(Exception ex) 
						{
							// A failure in one row is reported and marked unsent, and the loop
							// moves on to the next row.
							sendThisVersion=false;
							ReportError(StringDecoder.Decode("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓎᓖᓊᓒᓕᓒᓗᓐᒉᓝᓑᓎᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᓜᒉᓘᓏᒉᓝᓑᓎᒉᒶᓊᓒᓕᒉᒶᓎᓛᓐᓎᒉᒭᓊᓝᓊᒽᓊᓋᓕᓎᒣᒉ"),ex);
						}
						
						if (mergedRowSentHandler != null) 
						{
							MergedRowSentEventArgs e = new MergedRowSentEventArgs(row,sendThisVersion);
							OnMergedRowSent(e);
							// A handler may stop the whole run. The result becomes false and the
							// remaining rows are not processed.
							if (e.Cancel) 
							{
								result = false;
								LogMessage(StringDecoder.Decode("ᒮᓡᓒᓝᓒᓗᓐᒉᒶᓊᓒᓕᒶᓎᓛᓐᓎᒉᓋᓎᓌᓊᓞᓜᓎᒉᓌᓊᓗᓌᓎᓕᒉᓠᓊᓜᒉᓌᓊᓕᓕᓎᓍᒗᑶᑳ"));
								break ;
							}
						}
					}
					// The template is restored after the loop, so EmailMessage holds the unmerged
					// original again for later use.
					EmailMessage = st.Restore(EmailMessage);

				} 
				catch (Exception er) 
				{
					result = false;
					ReportError(StringDecoder.Decode("ᓊᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓌᓊᓕᓕᒗ"),er);
				}
			}
			return result;
		}
		#endregion


		#region STATIC VARIABLES

		/// <summary>
		/// The pattern is compiled once and shared by all instances. It is case-insensitive and
		/// multiline, and it ignores whitespace written in the pattern itself.
		/// </summary>
		private static Regex rx = new Regex(StringDecoder.Decode("ᓅᒥᓜᓙᓘᓘᓕᒹᓊᓝᓑᓅᒧᒑᒨᒥᓜᓙᓘᓘᓕᒹᓊᓝᓑᒧᓄᓇᒥᓆᒔᒒ"),RegexOptions.IgnorePatternWhitespace | RegexOptions.Multiline | RegexOptions.IgnoreCase  | RegexOptions.Compiled);
		#endregion
	}
}

using System;
using System.Text;
using System.Web;
using System.Web.Mail;
using Attachment=aspNetEmail.Attachment;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.Serialization.Advanced;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using System.Data;
using System.Net.Sockets;
	
using System.Runtime.InteropServices;
using System.Net.Security;

using aspNetEmailInternal;

namespace aspNetEmail {
	//##############################################################################################################
	public partial class EmailMessage : IDisposable {

		/// <summary>
		/// send many messages as a mail merge<br/>
		/// this method will send as many messages as there are rows in the dataView that you pass in.<br/>
		/// Don't forget to call AddTo(string) before calling this method, so that you can specify the name of
		/// the column containing the email address of each recipient<br/>
		/// <example>
		/// [VB.net example]
		/// Dim email as EmailMessage = new EmailMessage()
		/// email.AddTo("emailAddress")
		/// email.Subject = "This is a test email"
		/// email.Body = "Hello &lt;name&gt;, this is a test mail merge."
		/// email.SendMailMerge(dataView)
		/// </example>
		/// </summary>
		/// <param name="dataView">the rows to send to</param>
		/// <returns>true if the queries were completed successfully.</returns>
		public bool SendMailMerge(DataView dataView) {
			return this.SendMailMerge(dataView, -1, -1);
		}

		/// <summary>
		/// send many messages as a mail merge<br/>
		/// this method will send as many messages as there are rows in the dataView that you pass in.<br/>
		/// Don't forget to call AddTo(string) before calling this method, so that you can specify the name of
		/// the column containing the email address of each recipient<br/>
		/// <example>
		/// [VB.net example]
		/// Dim email as EmailMessage = new EmailMessage()
		/// email.AddTo("emailAddress")
		/// email.Subject = "This is a test email"
		/// email.Body = "Hello &lt;name&gt;, this is a test mail merge."
		/// email.SendMailMerge(dataView, 100, 1000)
		/// </example>
		/// </summary>
		/// <param name="dataView">the rows to send to</param>
		/// <param name="batchSize">pause after sending batchSize queries; use -1 to not pause</param>
		/// <param name="pause">how long (in milliseconds) to pause between batchSize queries; use -1 to not pause</param>
		/// <returns>true if the queries were completed successfully.</returns>
		public bool SendMailMerge(DataView dataView, int batchSize, int pause) {
			if(null == dataView) throw new ArgumentNullException("dataView", StringDecoder.Decode("ᓍᓊᓝᓊᒿᓒᓎᓠᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
			if(null == dataView.Table) throw new ArgumentNullException("dataView.Table", StringDecoder.Decode("ᒽᓑᓎᒉᓙᓊᓛᓎᓗᓝᒉᒽᓊᓋᓕᓎᒉᓘᓏᒉᓝᓑᓎᒉᓍᓊᓝᓊᒿᓒᓎᓠᒉᓖᓞᓜᓝᒉᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));

			// Only the rows visible through the view are sent. Its filter and sort are applied by
			// copying it into a table before the merge.
			DataTable dataTable = ByteFormatter.Convert(dataView, this);
			return this.SendMailMerge(dataTable, batchSize, pause);
		}

		/// <summary>
		/// send many messages as a mail merge<br/>
		/// this method will send as many messages as there are rows in the DataReader that you pass in.<br/>
		/// Don't forget to call AddTo(string) before calling this method, so that you can specify the name of
		/// the column containing the email address of each recipient<br/>
		/// <example>
		/// [VB.net example]
		/// Dim conn as new SqlConnection(connectionString) // remember to open the conn
		/// Dim command As SqlCommand = New SqlCommand(selectQuery, conn)
		/// Dim reader As SqlDataReader = command.ExecuteReader(System.Data.CommandBehavior.Default) 
		/// Dim email as EmailMessage = new EmailMessage()
		/// email.AddTo("emailAddress")
		/// email.Subject = "This is a test email"
		/// email.Body = "Hello &lt;name&gt;, this is a test mail merge."
		/// email.SendMailMerge(reader)
		/// reader.Close()
		/// conn.Close()
		/// </example>
		/// </summary>
		/// <param name="enumerableObject">a DataReader that is currently open and has not been incremented to the first row</param>
		/// <returns>true if the queries were completed successfully.</returns>
		public bool SendMailMerge(IEnumerable enumerableObject) {
			if(null == enumerableObject) throw new ArgumentNullException("enumerableObject", StringDecoder.Decode("ᓎᓗᓞᓖᓎᓛᓊᓋᓕᓎᒸᓋᓓᓎᓌᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
			// A reader is processed directly, row by row, without batching. Any other sequence
			// goes through the overload that converts it to a table first.
			if(enumerableObject is IDataReader) {
				// handle it quickly
				return this.SendMailMergeReader((IDataReader)enumerableObject);
			} else {
				// -1 for both values means no pause between batches.
				return this.SendMailMerge(enumerableObject, -1, -1);
			}
		}

		/// <summary>
		/// send many messages as a mail merge<br/>
		/// this method will send as many messages as there are rows in the DataReader that you pass in.<br/>
		/// Don't forget to call AddTo(string) before calling this method, so that you can specify the name of
		/// the column containing the email address of each recipient<br/>
		/// <example>
		/// [VB.net example]
		/// Dim conn as new SqlConnection(connectionString) // remember to open the conn
		/// Dim command As SqlCommand = New SqlCommand(selectQuery, conn)
		/// Dim reader As SqlDataReader = command.ExecuteReader(System.Data.CommandBehavior.Default) 
		/// Dim email as EmailMessage = new EmailMessage()
		/// email.AddTo("emailAddress")
		/// email.Subject = "This is a test email"
		/// email.Body = "Hello &lt;name&gt;, this is a test mail merge."
		/// email.SendMailMerge(reader, 100, 1000)
		/// reader.Close()
		/// conn.Close()
		/// </example>
		/// </summary>
		/// <param name="enumerableObject">a DataReader that is currently open and has not been incremented to the first row</param>
		/// <param name="batchSize">pause after sending batchSize queries; use -1 to not pause</param>
		/// <param name="pause">how long (in milliseconds) to pause between batchSize queries; use -1 to not pause</param>
		/// <returns>true if the queries were completed successfully.</returns>
		public bool SendMailMerge(IEnumerable enumerableObject, int batchSize, int pause) {
			if(null == enumerableObject) throw new ArgumentException(StringDecoder.Decode("ᓎᓗᓞᓖᓎᓛᓊᓋᓕᓎᒸᓋᓓᓎᓌᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"), "enumerableObject");
			// Readers are sent straight from the open reader. Other sequences are first copied
			// into a DataTable.
			if(enumerableObject is IDataReader) {
				// handle it quickly
				return this.SendMailMergeReaderInBatches((IDataReader)enumerableObject, batchSize, pause);
			} else {
				DataTable dataTable = ByteFormatter.Convert(enumerableObject);
				// When the sequence cannot be turned into a table, the failure is logged and
				// reported as false, not thrown.
				if(null == dataTable) {
					this.WriteLog(StringDecoder.Decode("ᒷᓘᒉᓛᓘᓠᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᓝᓑᓎᒉᓎᓗᓞᓖᓎᓛᓊᓋᓕᓎᒸᓋᓓᓎᓌᓝᒗᒉᒮᓡᓒᓝᓒᓗᓐᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒗ"));
					return false;
				}
				

				return this.SendMailMerge(dataTable, batchSize, pause);
			}
		}

		/// <summary>
		/// send many messages as a mail merge from a file<br/>
		/// </summary>
		/// <param name="emailFile">path to a file holding one email address per line</param>
		/// <param name="batchSize">pause after sending batchSize queries; use -1 to not pause</param>
		/// <param name="pause">how long (in milliseconds) to pause between batchSize queries; use -1 to not pause</param>
		/// <returns>true if all messages are sent successfully</returns>
		public bool SendMailMergeList(string emailFile, int batchSize, int pause) {
			// A whitespace-only path is rejected along with null.
			if(emailFile == null || emailFile.Trim().Length == 0) {
				throw new ArgumentNullException("emailFile", StringDecoder.Decode("ᓎᓖᓊᓒᓕᒯᓒᓕᓎᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));
			}

			if(!File.Exists(emailFile)) {
				throw new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓏᓒᓕᓎᒉ") + emailFile);
			}

			// parse the emailList
			StreamReader reader = new StreamReader(emailFile);
			string text;
			ArrayList emailListCollection = new ArrayList();
			// Blank lines are kept here as empty strings and are dropped later by the array
			// overload.
			while((text = reader.ReadLine()) != null) {
				emailListCollection.Add(text.Trim());
			}
			reader.Close();

			return this.SendMailMergeList(emailListCollection, batchSize, pause);
		}
		/// <summary>
		/// send many messages as a mail merge<br/>
		/// this method will send as many messages as there are rows in the DataTable that you create <br/>
		/// using the specified ArrayList of email addresses<br/>
		/// </summary>
		/// <param name="emailList">ArrayList of email addresses</param>
		/// <param name="batchSize">pause after sending batchSize queries; use -1 to not pause</param>
		/// <param name="pause">how long (in milliseconds) to pause between batchSize queries; use -1 to not pause</param>
		/// <returns>true if all messages are sent successfully</returns>
		public bool SendMailMergeList(ArrayList emailList, int batchSize, int pause) {
			// An empty list is treated the same as null and reported as ArgumentNullException.
			if(emailList == null || emailList.Count == 0) {
				throw new ArgumentNullException("emailList", StringDecoder.Decode("ᒽᓑᓎᒉᓎᓖᓊᓒᓕᒉᓕᓒᓜᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓑᓊᓟᓎᒉᓣᓎᓛᓘᒉᓎᓕᓎᓖᓎᓗᓝᓜᒗ"));
			}
			// Every element must be a string. Any other element type makes the conversion to
			// string[] throw.
			string[] emailArray = (string[])emailList.ToArray(typeof(string));
			return this.SendMailMergeList(emailArray, batchSize, pause);
		}
		/// <summary>
		/// send many messages as a mail merge<br/>
		/// this method will send as many messages as there are rows in the DataTable that you create <br/>
		/// using the specified array of email addresses<br/>
		/// </summary>
		/// <param name="emailArray">array of email addresses</param>
		/// <param name="batchSize">pause after sending batchSize queries; use -1 to not pause</param>
		/// <param name="pause">how long (in milliseconds) to pause between batchSize queries; use -1 to not pause</param>
		/// <returns>true if all messages are sent successfully</returns>
		public bool SendMailMergeList(string[] emailArray, int batchSize, int pause) {
			if(emailArray == null || emailArray.Length == 0) {
				throw new ArgumentNullException("emailList", StringDecoder.Decode("ᒽᓑᓎᒉᓎᓖᓊᓒᓕᒉᓕᓒᓜᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓑᓊᓟᓎᒉᓣᓎᓛᓘᒉᓎᓕᓎᓖᓎᓗᓝᓜᒗ"));
			}			

			// The recipient column is registered under the same name as the column filled below,
			// so each row's address is used as the To address.
			this.AddTo(this.MMPrefix + StringDecoder.Decode("ᒮᓖᓊᓒᓕᓈᒪᓍᓍᓛᓎᓜᓜ") + this.MMSuffix);
			DataTable mergeTable = ByteFormatter.CreateMergeTable();

			DataRow newRow;
			// Blank and whitespace-only entries are dropped and the rest are trimmed. A list of
			// only blanks yields an empty table, which is passed on rather than rejected.
			foreach(string emailAddress in emailArray) {
				if(emailAddress.Trim().Length > 0) {
					newRow = mergeTable.NewRow();
					newRow[StringDecoder.Decode("ᒮᓖᓊᓒᓕᓈᒪᓍᓍᓛᓎᓜᓜ")] = emailAddress.Trim();
					mergeTable.Rows.Add(newRow);
				}
			}
			return this.SendMailMerge(mergeTable, batchSize, pause);
		}

		/// <summary>
		/// send many messages as a mail merge<br/>
		/// this method will send as many messages as there are rows in the DataTable that you create <br/>
		/// using the specified email list separated by the separator in the emailList. <br/>
		/// </summary>
		/// <param name="emailList">email list to break up using regex</param>
		/// <param name="emailSeparator">text for how the email list is delimited<br/>
		/// Example: ";"</param>
		/// <param name="batchSize">pause after sending batchSize queries; use -1 to not pause</param>
		/// <param name="pause">how long (in milliseconds) to pause between batchSize queries; use -1 to not pause</param>
		/// <returns>true if all messages are sent successfully</returns>
		public bool SendMailMergeList(string emailList, string emailSeparator, int batchSize, int pause) {
			if(emailList == null || emailList.Trim().Length == 0) {
				throw new ArgumentNullException("emailList", StringDecoder.Decode("ᒽᓑᓎᒉᓎᓖᓊᓒᓕᒉᓕᓒᓜᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓑᓊᓟᓎᒉᓣᓎᓛᓘᒉᓎᓕᓎᓖᓎᓗᓝᓜᒗ"));
			}
			if(emailSeparator == null) {
				throw new ArgumentNullException("emailSeparator", StringDecoder.Decode("ᒽᓑᓎᒉᓎᓖᓊᓒᓕᒼᓎᓙᓊᓛᓊᓝᓘᓛᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
			}

			// The separator is escaped, so characters such as '.' or '|' are matched literally
			// rather than as regex syntax.
			string pattern = Regex.Escape(emailSeparator);

			string[] emailArray = Regex.Split(emailList, pattern);
			StringCollection emailCollection = new StringCollection();
			int i;
			string one;
			for(i=0;i<emailArray.Length;i++) {
				one = emailArray[i].Trim();
				if(one.Length > 0) {
					emailCollection.Add(one);
				}
			}


			string[] emailSimpleArray = new string[emailCollection.Count];
			emailCollection.CopyTo(emailSimpleArray, 0);

			return this.SendMailMergeList(emailSimpleArray, batchSize, pause);
		}

		/// <summary>
		/// Sends the message to a spool directory<br/>
		/// In the spool directory there will be one or more .rcp files. Those files will be put into the specified subdirectory. <br/>
		/// The subdirectory name will include the recipient email address as well as the &lt;Read Receipt> value. <br/>
		/// For each distinct value of the &lt;Read Receipt> value, a different spool subdirectory will be created.<br/>
		/// When the IMailQueue service processes the message, the &lt;Read Receipt> value will be streamed encoded as a new
		/// X-Header to the message in accordance with the Return-Receipt-To header<br/>
		/// The "To", "cc" and "bcc" fields will be populated with the email addresses specified. They will all be the same for 
		/// each message, regardless if mail merge or not.
		/// </summary>
		/// <param name="spoolDirectoryPath">path to the spool directory. Must end with a '\'</param>
		/// <returns></returns>
		public bool SendToIMailQueue(string spoolDirectoryPath) {
			bool success = true;

			// Encodings are set up before the body is written, since the body writer depends on
			// them.
			this.InitializeEncodings();
			try {
				// A From address is required before anything is written. The resulting
				// EmailException is caught below, so the method returns false instead of throwing.
				if(defaultFrom == null || defaultFrom.Length < 1) {
					throw new EmailException(StringDecoder.Decode("ᒶᓊᓒᓕᒉᒶᓎᓜᓜᓊᓐᓎᒉᓖᓞᓜᓝᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᒉᒯᒻᒸᒶᒉᓎᓖᓊᓒᓕᒉᓊᓍᓍᓛᓎᓜᓜ"));
				}
				MessageUtilities.ValidateRecipients(CcAddresses, CarbonCopyAddresses, BccAddresses, this);
				
				MessageBodyWriter bodyWriter = new MessageBodyWriter();
				this.WriteMessageBody(bodyWriter);

				// cache the value
				string bodyText = bodyWriter.ToString();

				Guid guid = Guid.NewGuid();
				// The GUID without dashes is 32 hex digits. It makes each queued message's file
				// names unique without checking the folder.
				string fileSuffix = guid.ToString().Replace("-", string.Empty);
				string queueDirectory = ResolveQueueFolder(spoolDirectoryPath);
				// The line naming the body file is put in front once the handler has run, so it
				// names the folder and file that are actually written.
				StringBuilder controlData = new StringBuilder();
				// A non-empty fileNameColumn takes precedence over defaultFrom for both lines. The
				// domain line is derived from the same address as the address line.
				if(fileNameColumn != null && fileNameColumn.Length > 0) {
					controlData.AppendFormat(ConfigStrings.DomainLineFormat, ResolveDomain(fileNameColumn));
					controlData.AppendFormat(ConfigStrings.SenderLineFormat, fileNameColumn);
				} else {
					controlData.AppendFormat(ConfigStrings.DomainLineFormat, ResolveDomain(this.defaultFrom));
					controlData.AppendFormat(ConfigStrings.SenderLineFormat,  this.defaultFrom);
				}
				// Cc, carbon copy and Bcc addresses are all written with the same format. The
				// queue file does not distinguish them, and every queued message gets the same
				// list.
				if(CcAddresses != null && CcAddresses.Count > 0)  {
					foreach(string one in CcAddresses) {
						controlData.AppendFormat(ConfigStrings.RecipientLineFormat, one);
					}
				}
				if(CarbonCopyAddresses != null && CarbonCopyAddresses.Count > 0)  {
					foreach(string one in CarbonCopyAddresses) {
						controlData.AppendFormat(ConfigStrings.RecipientLineFormat, one);
					}
				}
				if(BccAddresses != null && BccAddresses.Count > 0)  {
					foreach(string one in BccAddresses) {
						controlData.AppendFormat(ConfigStrings.RecipientLineFormat, one);
					}
				}
				
				// These defaults are used when no handler is attached. Both names come from the
				// same GUID, so the body and recipient files of one message share one suffix.
				bool doWrite = true;
				string destinationDirectory = queueDirectory;
				string controlFileName = string.Format(ConfigStrings.ControlFileFormat, fileSuffix);
				string dataFileName = string.Format(ConfigStrings.DataFileFormat, fileSuffix);

				// let the handler change the file names, the directory or skip the write
				if(this.beforeQueueWriteHandler != null) {
					BeforeQueueWriteEventArgs args = new BeforeQueueWriteEventArgs();
					args.Filenames = new string[]{controlFileName, dataFileName};
					args.Directory = destinationDirectory;
					args.DoWrite = true;
					this.OnBeforeQueueWrite(args);
					if(args.Filenames[0] == null || args.Filenames[0].Trim().Length == 0) {
						throw new ArgumentNullException(StringDecoder.Decode("ᒽᓑᓎᒉᒺᒉᓏᓒᓕᓎᓗᓊᓖᓎᒉᒑᒉᓎᒗᒯᓒᓕᓎᓗᓊᓖᓎᓜᓄᒙᓆᒉᒒᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));
					}
					if(args.Filenames[1] == null || args.Filenames[1].Trim().Length == 0) {
						throw new ArgumentNullException(StringDecoder.Decode("ᒽᓑᓎᒉᒭᒉᓏᓒᓕᓎᓗᓊᓖᓎᒉᒑᒉᓎᒗᒯᓒᓕᓎᓗᓊᓖᓎᓜᓄᒚᓆᒉᒒᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));
					}
					controlFileName = args.Filenames[0];
					dataFileName = args.Filenames[1];
					destinationDirectory = args.Directory;
					doWrite = args.DoWrite;
				}
				controlData.Insert(0, string.Format(ConfigStrings.DataFileLineFormat, destinationDirectory + dataFileName));

				// do the actual writes!
				if(doWrite) {
					bool allWritesSuccessful = false;
					StreamWriter writer = null;
					try {
						writer = new StreamWriter(Path.Combine(destinationDirectory, dataFileName));
						writer.AutoFlush = true;
					
						if(bodyText != null) {
							// write the actual body text
							writer.Write(bodyText.Replace(StringDecoder.Decode("ᑶᑳᒗᒗ"), StringDecoder.Decode("ᑶᑳᒗ")));
							writer.Flush();
						}
						allWritesSuccessful = true;
					} catch {
						allWritesSuccessful = false;
						success = false;
						this.HandleError(string.Empty, new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓌᓛᓎᓊᓝᓎᒉᓊᓗᓍᒉᓠᓛᓒᓝᓎᒉᓝᓑᓎᒉᒐᒭᒐᒉᓎᓖᓊᓒᓕᒉᓖᓎᓜᓜᓊᓐᓎᒉᓝᓘᒉᓝᓑᓎᒉᒲᒶᓊᓒᓕᒉᒼᓙᓘᓘᓕᒉᒭᓒᓛᓎᓌᓝᓘᓛᓢᒉᒑᒉ") + destinationDirectory + dataFileName + StringDecoder.Decode("ᒉᒒ")));
					} finally {
						// Close failures are swallowed so that they cannot replace the error
						// already reported, or fail a write that succeeded.
						try {
							if(writer != null) {
								writer.Close();
							}
						} catch {
						}
					} // end try/catch

					// Reached only when the first write completed, so the body file already exists
					// under its final name when the recipient file appears.
					if(allWritesSuccessful) {
						try {
							// write the actual recipient text
							writer = new StreamWriter(Path.Combine(destinationDirectory, controlFileName));
							writer.AutoFlush = true;

							writer.Write(controlData.ToString());
							writer.Flush();
						} catch {
							success = false;
							this.HandleError(string.Empty, new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓌᓛᓎᓊᓝᓎᒉᓊᓗᓍᒉᓠᓛᓒᓝᓎᒉᓝᓑᓎᒉᒐᒺᒐᒉᓎᓖᓊᓒᓕᒉᓖᓎᓜᓜᓊᓐᓎᒉᓝᓘᒉᓝᓑᓎᒉᒲᒶᓊᓒᓕᒉᒼᓙᓘᓘᓕᒉᒭᓒᓛᓎᓌᓝᓘᓛᓢᒉᒑᒉ") + destinationDirectory + StringDecoder.Decode("ᒉᒒ")));
						} finally {
							try {
								if(writer != null) {
									writer.Close();
								}
							} catch {
							}
						} // end try/catch
					} // end if allWritesSuccessful
				}
			} catch(EmailException smex) {
				success = false;
				this.HandleError(string.Empty, smex);
			} catch(Exception ex) {
				success = false;
				this.HandleError(StringDecoder.Decode("ᓊᓗᒉᓞᓗᓑᓊᓗᓍᓕᓎᓍᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᓝᓑᓎᒉᒼᓎᓗᓍᒑᒒᒉᓖᓎᓝᓑᓘᓍᒗ"), ex);
			}
			return success;
		}
		/// <summary>
		/// Sends the message to the queue folder<br/>
		/// The subdirectory name will include the recipient email address as well as the &lt;Read Receipt> value. <br/>
		/// For each distinct value of the &lt;Read Receipt> value, a different spool subdirectory will be created.<br/>
		/// When the IMailQueue service processes the message, the &lt;Read Receipt> value will be streamed encoded as a new
		/// X-Header to the message in accordance with the Return-Receipt-To header<br/>
		/// The "To", "cc" and "bcc" fields will be populated with the email addresses specified. They will all be the same for 
		/// each message, regardless if mail merge or not.
		/// </summary>
		/// <returns></returns>
		public bool SendToIMailQueue() {
			// Uses the configured QueueFolder as the spool directory.
			return this.SendToIMailQueue(this.QueueFolder);
		}

		/// <summary>
		/// Sends the message to the queue folder<br/>
		/// In the spool directory there will be one or more .rcp files. Those files will be put into the specified subdirectory. <br/>
		/// The subdirectory name will include the recipient email address as well as the &lt;Read Receipt> value. <br/>
		/// For each distinct value of the &lt;Read Receipt> value, a different spool subdirectory will be created.<br/>
		/// When the IMailQueue service processes the message, the &lt;Read Receipt> value will be streamed encoded as a new
		/// X-Header to the message in accordance with the Return-Receipt-To header<br/>
		/// The "To", "cc" and "bcc" fields will be populated with the email addresses specified. Then the dataset will be parsed and
		/// create hundreds of different recipients. The field specified with AddTo() will be used as the email address, and the body of 
		/// the message will have &lt;name> values in it replaced with similarly named column names.
		/// </summary>
		/// <param name="dataSet">the dataset that contains the data to be used for the message recipients</param>
		/// <returns></returns>
		public bool SendMailMergeToIMailQueue(DataSet dataSet) {
			return this.SendMailMergeToIMailQueue(dataSet, this.QueueFolder);
		}

		/// <summary>
		/// Sends the message to a spool directory<br/>
		/// In the spool directory there will be one or more .rcp files. Those files will be put into the specified subdirectory. <br/>
		/// The subdirectory name will include the recipient email address as well as the &lt;Read Receipt> value. <br/>
		/// For each distinct value of the &lt;Read Receipt> value, a different spool subdirectory will be created.<br/>
		/// When the IMailQueue service processes the message, the &lt;Read Receipt> value will be streamed encoded as a new
		/// X-Header to the message in accordance with the Return-Receipt-To header<br/>
		/// The "To", "cc" and "bcc" fields will be populated with the email addresses specified. Then the dataset will be parsed and
		/// create hundreds of different recipients. The field specified with AddTo() will be used as the email address, and the body of 
		/// the message will have &lt;name> values in it replaced with similarly named column names.
		/// </summary>
		/// <param name="dataSet">the dataset that contains the data to be used for the message recipients</param>
		/// <param name="spoolDirectoryPath">path to the spool directory. Must end with a '\'</param>
		/// <returns></returns>
		public bool SendMailMergeToIMailQueue(DataSet dataSet, string spoolDirectoryPath) {
			// Only the first table of the set is used, so the set must contain at least one table.
			return this.SendMailMergeToIMailQueue(dataSet.Tables[0], spoolDirectoryPath);
		}
		/// <summary>
		/// Sends the message to the queue folder<br/>
		/// In the spool directory there will be one or more .rcp files. Those files will be put into the specified subdirectory. <br/>
		/// The subdirectory name will include the recipient email address as well as the &lt;Read Receipt> value. <br/>
		/// For each distinct value of the &lt;Read Receipt> value, a different spool subdirectory will be created.<br/>
		/// When the IMailQueue service processes the message, the &lt;Read Receipt> value will be streamed encoded as a new
		/// X-Header to the message in accordance with the Return-Receipt-To header<br/>
		/// The "To", "cc" and "bcc" fields will be populated with the email addresses specified.
		/// </summary>
		/// <param name="dataTable">the dataTable that contains the data to be used for the message recipients<br/>The field specified with AddTo() will be used as the email address, and the body of 
		/// the message will have &lt;name> values in it replaced with similarly named column names.</param>
		/// <returns></returns>
		public bool SendMailMergeToIMailQueue(DataTable dataTable) {
			return this.SendMailMergeToIMailQueue(dataTable, this.QueueFolder);
		}
	}
	//##############################################################################################################
}

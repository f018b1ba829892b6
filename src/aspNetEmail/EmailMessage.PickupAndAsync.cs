using System;
using System.IO;
using System.Text;
using System.Xml.Schema;
using System.Collections;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Data;
using System.Runtime.Remoting.Messaging;

using aspNetEmailInternal;

namespace aspNetEmail
{
	/// <summary>
	/// This is the class used to create email messages and send them to an SMTP server.
	/// </summary>
	public partial class EmailMessage : IDisposable
	{
		#region public methods

		/// <summary>
		/// This function sends a mail merge to the specified MSPickup directory, one message
		/// for each non-empty entry of the emailArray.
		/// 
		/// Each entry is trimmed and added as a row of the mail merge table. A merge field
		/// recipient is added to the message before the merge is sent.
		/// 
		/// The EmailMessage properties to, cc, bcc, from, subject and messagebody are used as a template.
		/// If you want to customize the message you add merge field names like {ItemOne} into these fields.
		/// </summary>
		/// <param name="emailArray"></param>
		/// <param name="MSPickupDirectoryPath"></param>
		/// <returns></returns>
		public bool SendMailMergeListToMSPickup(Array emailArray, string MSPickupDirectoryPath)
		{
			// The merge-field recipient is added once, before the rows are built. Every row then
			// supplies its address through the column filled below.
			this.AddTo(this.MMPrefix + StringDecoder.Decode("ᒮᓖᓊᓒᓕᓈᒪᓍᓍᓛᓎᓜᓜ") + this.MMSuffix);

			DataTable dataTable = ByteFormatter.CreateMergeTable();
			
			// Each element is cast to string, so an array holding a non-string throws
			// InvalidCastException.
			foreach(string item in emailArray)
			{
				// Entries that are empty or only whitespace produce no row, so they produce no
				// message.
				if( item.Trim().Length > 0)
				{
					DataRow dataRow = dataTable.NewRow();
					dataRow[StringDecoder.Decode("ᒮᓖᓊᓒᓕᓈᒪᓍᓍᓛᓎᓜᓜ")] = item.Trim();
					dataTable.Rows.Add(dataRow);
				}
			}


			return this.SendMailMergeToMSPickup(dataTable, MSPickupDirectoryPath);

		}

		/// <summary>
		/// This function sends a mail merge to the specified MSPickup directory from a list of addresses
		/// joined together with a given delimeter.
		/// 	
		/// The emailList is split using the emailSeparator string passed into the method; the separator
		/// is matched literally.
		/// 
		/// The EmailMessage properties to, cc, bcc, from, subject and messagebody are used as a template.
		/// If you want to customize the message you must add merge field names like {ItemOne} anywhere
		/// into these fields.
		/// </summary>
		/// <param name="emailList"></param>
		/// <param name="emailSeparator"></param>
		/// <param name="MSPickupDirectoryPath"></param>
		public bool SendMailMergeListToMSPickup(string emailList, string emailSeparator, string MSPickupDirectoryPath)
		{
			// A list that is null, empty or only whitespace is rejected with
			// ArgumentNullException, not ArgumentException.
			if(emailList == null || emailList.Trim().Length == 0)
			{
				throw new ArgumentNullException(StringDecoder.Decode("ᓎᓖᓊᓒᓕᒵᓒᓜᓝ"), StringDecoder.Decode("ᒽᓑᓎᒉᓎᓖᓊᓒᓕᒉᓕᓒᓜᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓑᓊᓟᓎᒉᓣᓎᓛᓘᒉᓎᓕᓎᓖᓎᓗᓝᓜᒗ"));
			}

			if(emailSeparator == null)
			{
				throw new ArgumentNullException(StringDecoder.Decode("ᓎᓖᓊᓒᓕᒼᓎᓙᓊᓛᓊᓝᓘᓛ"), StringDecoder.Decode("ᒽᓑᓎᒉᓎᓖᓊᓒᓕᒼᓎᓙᓊᓛᓊᓝᓘᓛᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
			}

			// Escape any regex reserved characters sent in as the email separator.
			string separator = Regex.Escape(emailSeparator);

			// Store each email address in the string array
			string[] emailArray = Regex.Split(emailList, separator, RegexOptions.None);

			// Pieces left empty by adjacent or trailing separators are skipped by the array
			// overload.
			return this.SendMailMergeListToMSPickup(emailArray, MSPickupDirectoryPath);
			
		}

		/// <summary>
		/// Steps run in a fixed order. The default sender is checked first, recipients are
		/// validated next, and the body is rendered into messageBody before the header is built.
		/// The file name is a new GUID per call, so concurrent merge rows do not overwrite each
		/// other. Returns false when an exception escapes the outer block or the file cannot be written.
		/// </summary>
		private bool WriteMessageFile(string directory, PathResolver pathResolver, PickupFormat context)
		{
			bool retVal = true;
			this.InitializeEncodings();

			try
			{
				if(this.defaultFrom == null || defaultFrom.Length < 1)
				{
					throw new EmailException(StringDecoder.Decode("ᒶᓊᓒᓕᒉᒶᓎᓜᓜᓊᓐᓎᒉᓖᓞᓜᓝᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᒉᒯᒻᒸᒶᒉᓎᓖᓊᓒᓕᒉᓊᓍᓍᓛᓎᓜᓜ"));
				}
				MessageUtilities.ValidateRecipients(CcAddresses, CarbonCopyAddresses, BccAddresses, this);
                
				MessageBodyWriter bodyWriter = new MessageBodyWriter();
				WriteMessageBody(bodyWriter);
				messageBody = bodyWriter.ToString();

				StringBuilder theMessage = new StringBuilder();
				// A sender taken from the merge column takes precedence over defaultFrom in the
				// leading sender line.
				if(fileNameColumn != null && fileNameColumn.Length > 0)
				{
					theMessage.Append(string.Format(EmailMessage.MSXSender, fileNameColumn));
				}
				else
				{
					theMessage.Append(string.Format(EmailMessage.MSXSender, defaultFrom));
				}

				String headerString = this.FormatRecipients();
				theMessage.Append(headerString);
                
				string filename = System.Guid.NewGuid().ToString() + StringDecoder.Decode("ᒗᓎᓖᓕ");

				string filepath = null;
				WriteLineToLog(StringDecoder.Decode("ᒯᓒᓕᓎᓗᓊᓖᓎᒣᒉ") + filename);
				WriteLineToLog(StringDecoder.Decode("ᒻᓎᓌᓒᓙᓒᓎᓗᓝᓜᒣᑶᑳ") + headerString);

				// If connection options are set, we should use them to generate the Queue Path
				// for the emails
				if(connectionOptions != null)
				{
					// A round-robin queue path takes precedence over the directory argument. If it
					// yields null, the path resolver is used below.
					filepath = ByteFormatter.GetQueueDirectoryFromRoundRobinSet(connectionOptions.GetSendDate(), filename, context);
				}
                
				string pickupDirectory;

				if(filepath == null)
				{
					pickupDirectory = pathResolver(directory);
					filepath = Path.Combine(pickupDirectory, filename);
				}

				// The directory is taken from the final path, so the before-write event sees the
				// folder that will actually be used, whichever way it was chosen.
				pickupDirectory = Path.GetDirectoryName(filepath);


				BeforeQueueWriteEventArgs e = new BeforeQueueWriteEventArgs();
				
				string[] fileParams = new string[1];
				fileParams[0] = filename;
				e.DoWrite  = true;
				e.Filenames = fileParams;
				e.Directory = pickupDirectory;

				if(this.beforeQueueWriteHandler != null)
				{
					OnBeforeQueueWrite(e);
				}

				
				
				if(e.DoWrite == true)
				{
					StreamWriter sw = null;

					try
					{
						// The path is rebuilt from the event arguments because a handler may
						// change the directory or the file name. Only the first file name is used.
						filepath = Path.Combine(e.Directory, e.Filenames[0]);

						WriteLineToLog(StringDecoder.Decode("ᓀᓛᓒᓝᓒᓗᓐᒉᓝᓘᒉᓙᓊᓝᓑᒣᒉ") + filepath);

						if(this.encoding != null)
						{
							sw = new StreamWriter(filepath, false, this.encoding);
						}
						else
						{
							sw = new StreamWriter(filepath);
						}
						
						// AutoFlush makes each Write reach the file immediately, so a partly
						// written message is still on disk if a later write fails.
						sw.AutoFlush = true;

						sw.Write(theMessage.ToString());
						if(messageBody != null)
						{
							String messageBodyModified = messageBody;
							
							if(!msPickupDotStuffEnabled)
							{
								// When dot stuffing is disabled, doubled dots after line breaks in
								// the body are collapsed back to one, so the pickup service
								// receives unstuffed text.
								messageBodyModified = messageBodyModified.Replace(StringDecoder.Decode("ᑶᑳᒗᒗ"), StringDecoder.Decode("ᑶᑳᒗ"));
							}

							sw.Write(messageBodyModified);

							sw.Flush();
							WriteLineToLog(StringDecoder.Decode("ᒶᓎᓜᓜᓊᓐᓎᒉᒵᓎᓗᓐᓝᓑᒣᒉ") + messageBodyModified.Length);
                      
						}
						else
						{
							WriteLineToLog(StringDecoder.Decode("ᒶᓎᓜᓜᓊᓐᓎᒉᒵᓎᓗᓐᓝᓑᒣᒉᒙ"));
						}
					}
					catch(Exception ex)
					{
						// Failures while creating or writing the file are passed to HandleError
						// here. They do not reach the outer catches, so the return value is set to
						// false here.
						retVal = false;
						HandleError(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓌᓛᓎᓊᓝᓎᒉᓊᓗᓍᒉᓠᓛᓒᓝᓎᒉᓎᓖᓊᓒᓕᒉᓝᓘᒉᓝᓑᓎᒉᓏᓒᓕᓎᓜᓢᓜᓝᓎᓖᒗ"), ex);
					}
					finally
					{
						// Errors on Close are swallowed so they cannot hide the error reported
						// above.
						try
						{
							if(sw != null)
							{
								sw.Close();
								sw = null;
							}
						}
						catch
						{
            
						}
					}
				}
				else
				{
					WriteLog(StringDecoder.Decode("ᒯᓒᓕᓎᒉᓗᓘᓝᒉᓠᓛᓒᓝᓝᓎᓗᒗᒉᒬᓊᓗᓌᓎᓕᓕᓎᓍᒉᓏᓛᓘᓖᒉᓎᓟᓎᓗᓝᒗ"));
				}
			}
			catch(EmailException ex)
			{
				retVal = false;
				HandleError(String.Empty, ex);
			}
			catch(Exception ex)
			{
				retVal = false;
				HandleError(StringDecoder.Decode("ᓊᓗᒉᓞᓗᓑᓊᓗᓍᓕᓎᓍᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓜᓎᓗᓍᓒᓗᓐᒉᓝᓑᓎᒉᓎᓖᓊᓒᓕᒉᓝᓘᒉᓝᓑᓎᒉᓙᓒᓌᓔᓞᓙᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒗ"), ex);
			}

			return retVal;
		}
		
		private bool SendMailMergeReaderToDefaultMSPickup(IDataReader dataReader)
		{
			return this.SendMailMergeReaderToMSPickup(dataReader, this.PickupFolder);
		}

		private bool SendMailMergeReaderToMSPickup(IDataReader dataReader, string MSPickupDirectoryPath)
		{
			// The whole reader is copied into a table before anything is sent, so all rows are
			// held in memory at once.
			return this.SendMailMergeToMSPickup(ByteFormatter.Convert(dataReader, this), MSPickupDirectoryPath);
		}


		private bool SendMailMergeReaderToDefaultIMailQueue(IDataReader dataReader)
		{
			return this.SendMailMergeReaderToIMailQueue(dataReader, this.QueueFolder);
		}

		private bool SendMailMergeReaderToIMailQueue(IDataReader dataReader, string spoolDirectoryPath)
		{
			return this.SendMailMergeToIMailQueue(ByteFormatter.Convert(dataReader, this), spoolDirectoryPath);
		}


		private bool SendMailMergeReader(IDataReader dataReader)
		{
			// Minus one for both batch size and pause is passed straight through to SendMailMerge.
			return this.SendMailMergeReaderInBatches(dataReader, -1, -1);
		}

		private bool SendMailMergeReaderInBatches(IDataReader dataReader, int batchSize, int pause)
		{
			bool retVal = false;
			
			// Grab the data from the datareader
			DataTable dataTable = ByteFormatter.Convert(dataReader, this);

			retVal = SendMailMerge(dataTable, batchSize, pause);

			return retVal;
		}


		#endregion //end of public methods

		#region asynchronous methods

		/// <summary>
		/// The BeginSend method is used to call the Send method asynchronously. This 
		/// method takes two parameters that are used to access the results of the asynchronous 
		/// operation. The first one is an AsyncCallback delegate that references a 
		/// method to be called when the asynchronous operation has finished. The second 
		/// parameter is used to hold state information that you may want be available 
		/// later when the call completes. The BeginSend method returns an IAsyncResult 
		/// that is used to keep track of the processing of the asynchronous transaction.
		/// </summary>
		public IAsyncResult BeginSend(AsyncCallback callBack, Object state)
		{
			// EndSend casts the result to AsyncResult and to SendDelegate. It therefore only
			// accepts an IAsyncResult returned by this BeginSend; any other result throws
			// InvalidCastException. The same pairing applies to every Begin/End method below.
			SendDelegate sendDelegate = new SendDelegate(this.Send);
			IAsyncResult result = sendDelegate.BeginInvoke(callBack, state);

			return result;
		}

		/// <summary>
		/// The EndSend method is used to obtain the results of an asynchronous operation 
		/// of calling the Send method. It returns the result of the Send method.
		/// </summary>
		public bool EndSend(IAsyncResult result)
		{
			SendDelegate sendDelegate = (SendDelegate)((AsyncResult)result).AsyncDelegate;

			return sendDelegate.EndInvoke(result);
		}

		/// <summary>
		/// The BeginSendMailMerge method is used to call the SendMailMerge method asynchronously. 
		/// This method takes two parameters that are used to access the results of the asynchronous 
		/// operation. The first one is an AsyncCallback delegate that references a 
		/// method to be called when the asynchronous operation has finished. The second 
		/// parameter is used to hold state information that you may want be available 
		/// later when the call completes. The BeginSendMailMerge method returns an 
		/// IAsyncResult that is used to keep track of the processing of the asynchronous 
		/// transaction.
		/// </summary>
		public IAsyncResult BeginSendMailMerge(DataTable dataTable, int batchSize, int pause, AsyncCallback callBack, Object state)
		{
			SendMailMergeDelegate sendMailMergeDelegate = new SendMailMergeDelegate(this.SendMailMerge);
			IAsyncResult result = sendMailMergeDelegate.BeginInvoke(dataTable, batchSize, pause, callBack, state);

			return result;
		}

		/// <summary>
		/// The EndSendMailMerge method is used to obtain the results of an asynchronous operation 
		/// of calling the SendMailMerge method. It returns the result of the SendMailMerge method.
		/// </summary>
		public bool EndSendMailMerge(IAsyncResult result)
		{
			SendMailMergeDelegate sendMailMergeDelegate = (SendMailMergeDelegate)((AsyncResult)result).AsyncDelegate;

			return sendMailMergeDelegate.EndInvoke(result);
		}

		/// <summary>
		/// The BeginSendMailMergeToIMailQueue method is used to call the SendMailMergeToIMailQueue method asynchronously. 
		/// This method takes two parameters that are used to access the results of the asynchronous 
		/// operation. The first one is an AsyncCallback delegate that references a 
		/// method to be called when the asynchronous operation has finished. The second 
		/// parameter is used to hold state information that you may want be available 
		/// later when the call completes. The BeginSendMailMergeToIMailQueue method returns an 
		/// IAsyncResult that is used to keep track of the processing of the asynchronous 
		/// transaction.
		/// </summary>
		public IAsyncResult BeginSendMailMergeToIMailQueue(DataTable dataTable, string spoolDirectoryPath, AsyncCallback callBack, Object state)
		{
			SendMailMergeToIMailQueueDelegate sendMailMergeToIMailQueueDelegate = new SendMailMergeToIMailQueueDelegate(this.SendMailMergeToIMailQueue);
			IAsyncResult result = sendMailMergeToIMailQueueDelegate.BeginInvoke(dataTable, spoolDirectoryPath, callBack, state);

			return result;
		}

		/// <summary>
		/// The EndSendMailMergeToIMailQueue method is used to obtain the results of an asynchronous operation 
		/// of calling the SendMailMergeToIMailQueue method. It returns the result of the
		/// SendMailMergeToIMailQueue method.
		/// </summary>
		public bool EndSendMailMergeToIMailQueue(IAsyncResult result)
		{
			SendMailMergeToIMailQueueDelegate sendMailMergeToIMailQueueDelegate = (SendMailMergeToIMailQueueDelegate)((AsyncResult)result).AsyncDelegate;

			return sendMailMergeToIMailQueueDelegate.EndInvoke(result);
		}

		/// <summary>
		/// The BeginSendMailMergeToMSPickup method is used to call the SendMailMergeToMSPickup method asynchronously. 
		/// This method takes two parameters that are used to access the results of the asynchronous 
		/// operation. The first one is an AsyncCallback delegate that references a 
		/// method to be called when the asynchronous operation has finished. The second 
		/// parameter is used to hold state information that you may want be available 
		/// later when the call completes. The BeginSendMailMergeToMSPickup method returns an 
		/// IAsyncResult that is used to keep track of the processing of the asynchronous 
		/// transaction.
		/// </summary>
		public IAsyncResult BeginSendMailMergeToMSPickup(DataTable dataTable, string MSPickupDirectoryPath, AsyncCallback callBack, Object state)
		{
			SendMailMergeToMSPickupDelegate sendMailMergeToMSPickupDelegate = new SendMailMergeToMSPickupDelegate(this.SendMailMergeToMSPickup);
			IAsyncResult result = sendMailMergeToMSPickupDelegate.BeginInvoke(dataTable, MSPickupDirectoryPath, callBack, state);

			return result;
		}

		/// <summary>
		/// The EndSendMailMergeToMSPickup method is used to obtain the results of an asynchronous operation 
		/// of calling the SendMailMergeToMSPickup method. It returns the result of the
		/// SendMailMergeToMSPickup method.
		/// </summary>
		public bool EndSendMailMergeToMSPickup(IAsyncResult result)
		{
			SendMailMergeToMSPickupDelegate sendMailMergeToMSPickupDelegate = (SendMailMergeToMSPickupDelegate)((AsyncResult)result).AsyncDelegate;

			return sendMailMergeToMSPickupDelegate.EndInvoke(result);
		}
		#endregion

		#region private methods
		/// <summary>
		/// When a synchronizing object is set, the handler is queued asynchronously on that object
		/// and this call does not wait for it. Otherwise the handler runs inline on the sending
		/// thread.
		/// </summary>
		private void RaiseMailMergeRowProgress(DataRow dataRow, bool status)
		{
			if(this.mmRowProgressHandler != null)
			{
				if(this.synchronizer != null)
				{
					this.SynchronizingObject.BeginInvoke(this.mmRowProgressHandler, new object[] {dataRow, status });
				}
				else
				{
					this.mmRowProgressHandler(dataRow, status);
				}
			}
		}

		/// <summary>
		/// A semicolon always ends the current address. A comma ends it only when the text gathered
		/// so far contains the marker passed to IndexOf; otherwise the comma is kept as part of the
		/// address. A comma at the start of an address is dropped. Empty pieces are never returned,
		/// and null or whitespace input gives an empty array, not null.
		/// </summary>
		private string[] SplitAddresses(string emailString)
		{
			// this will hold the email addresses
			string[] emailAddresses = new string[0];

			if( emailString == null)
			{
				return emailAddresses;
			}

            // trim leading and trailing whitespace
			emailString = emailString.Trim();

			// first check for an empty string, this might mean
			// that the string was only whitespace or really empty
			if(emailString.Length == 0)
			{
				// return an empty string array
				return emailAddresses;
			}

			// this holds the email address temporarily
			// until we verify that it is ready to be added
			// to the string array
			ArrayList emailAddressesTemp = new ArrayList();
			string emailAddress = String.Empty;

			for(int x=0; x < emailString.Length; x++)
			{
				char character = emailString[x];

				if(character == ';')
				{
					if(emailAddress.Length > 0)
					{
						emailAddressesTemp.Add(emailAddress);
					}
					emailAddress = String.Empty;
				}else if(character == ',')
				{
					if(emailAddress.IndexOf(StringDecoder.Decode("ᒩ")) > -1)
					{
						if(emailAddress.Length > 0)
						{
							emailAddressesTemp.Add(emailAddress);
						}
						emailAddress = String.Empty;
					}else{
						if(emailAddress.Length > 0)
						{
							emailAddress += character;
						}
					}
				}else{
					emailAddress += character;
				}
			}

			//concluding anything left in the String after looping through
			if(emailAddress.Length > 0)
			{
				emailAddressesTemp.Add(emailAddress);
			}

			// copy all items from object array to string array
			if(emailAddressesTemp.Count > 0)
			{
                emailAddresses = (string[])emailAddressesTemp.ToArray(typeof(string));
			}

			return emailAddresses;
		}

		// this method will try to add the specified email addresses
		// to the appropriate collection
		private bool ValidateAndAddRecipients(string emailAddress, ref NameValueCollection collection)
		{
			
			bool retVal = true;
			if(collection == null)
			{
				collection = new NameValueCollection();
			}

			string[] addresses = this.SplitAddresses(emailAddress);
			System.Exception ex;
			string error = string.Empty;

			foreach(string str in addresses)
			{
				string temp = str.Trim();
				if( temp.Length > 0)
				{
					if(IsValidEmail(temp) || MessageUtilities.IsMergeField(temp, this))
					{
						// add the email address to the list
						// without a display name
						collection[temp] = String.Empty;
					}
					else
					{
						retVal = false;
						ex = new System.Exception(StringDecoder.Decode("ᒽᓑᓎᒉᒮᓖᓊᓒᓕᒉᒪᓍᓍᓛᓎᓜᓜᒣᒉᒐ") + temp + StringDecoder.Decode("ᒐᒉᓒᓜᒉᓗᓘᓝᒉᓟᓊᓕᓒᓍᒕᒉᓋᓊᓜᓎᓍᒉᓞᓙᓘᓗᒉᓝᓑᓎᒉᓙᓊᓝᓝᓎᓛᓗᒉᓜᓎᓝᒉᓋᓢᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒗᒿᓊᓕᓒᓍᓊᓝᓎᒻᓎᓐᒮᓡᒣᒉ") + this.errorContext + StringDecoder.Decode("ᒉᓄᒽᓘᒉᓍᓒᓜᓊᓋᓕᓎᒉᓟᓊᓕᓒᓍᓊᓝᓒᓘᓗᒉᓌᓑᓎᓌᓔᓒᓗᓐᒕᒉᓜᓎᓝᒉᒉᒿᓊᓕᓒᓍᓊᓝᓎᒪᓍᓍᓛᓎᓜᓜᒉᒦᒉᓏᓊᓕᓜᓎᒉᓆᒉ"));
						HandleError(error, ex);
					}
				}
			}

			return retVal;
		}


		/// <summary>
		/// The collection is created only when the address is accepted. The address and the display
		/// name are trimmed before storing, and a null display name is stored as empty.
		/// </summary>
		private bool ValidateAndAddRecipient(string emailAddress, string displayName, ref NameValueCollection collection)
		{
			
			bool retVal = false;

			if(IsValidEmail(emailAddress) || MessageUtilities.IsMergeField(emailAddress, this))
			{
				if(collection == null)
				{
					collection = new NameValueCollection();
				}

				if(displayName == null)
				{
					displayName = string.Empty;
				}

				// add the email address with its display name to the list
				collection[emailAddress.Trim()] = displayName.Trim();
				retVal = true;
			}else{
				string error = string.Empty;
				System.Exception ex;
				ex = new System.Exception(StringDecoder.Decode("ᒽᓑᓎᒉᒉᒮᓖᓊᓒᓕᒪᓍᓍᓛᓎᓜᓜᒣᒉᒐ") + emailAddress + StringDecoder.Decode("ᒐᒉᓒᓜᒉᓗᓘᓝᒉᓟᓊᓕᓒᓍᒕᒉᓋᓊᓜᓎᓍᒉᓞᓙᓘᓗᒉᓝᓑᓎᒉᓙᓊᓝᓝᓎᓛᓗᒉᓜᓎᓝᒉᓋᓢᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒗᒿᓊᓕᓒᓍᓊᓝᓎᒻᓎᓐᒮᓡᒣᒉ") + this.errorContext + StringDecoder.Decode("ᒉᓄᒽᓘᒉᓍᓒᓜᓊᓋᓕᓎᒉᓟᓊᓕᓒᓍᓊᓝᓒᓘᓗᒉᓌᓑᓎᓌᓔᓒᓗᓐᒕᒉᓜᓎᓝᒉᒉᒿᓊᓕᓒᓍᓊᓝᓎᒪᓍᓍᓛᓎᓜᓜᒉᒦᒉᓏᓊᓕᓜᓎᒉᓆᒉ"));
				HandleError(error, ex);
			}
			return retVal;
		}

		/// <summary>
		/// Builds a byte block of the user name, a zero byte, the user name again, a zero byte,
		/// then the password, and returns it as Base64. For example, a 3-byte user name and a
		/// 4-byte password give 3 + 3 + 4 + 2 = 12 bytes, which is 16 Base64 characters. Text is
		/// encoded with charsetName when it is set, otherwise with the system default code page. A
		/// null user name or password contributes a single zero byte rather than nothing, because
		/// the arrays start as one zero byte.
		/// </summary>
		private string EncodeCredentials(string userName, string password)
		{
			
			byte[] tempUserName = new byte[1];
			byte[] tempPassword = new byte[1];

			System.Text.Encoding nonUnicode = System.Text.Encoding.Default;
			if(this.charsetName != null)
			{
				nonUnicode = Encoding.GetEncoding(this.charsetName);
			}

			if(userName != null)
			{
				tempUserName = nonUnicode.GetBytes(userName);
			}

			if(password != null)
			{
				tempPassword = nonUnicode.GetBytes(password);
			}

			// to make this as error free as possible, i used a seperate
			// array to keep some statements simpler. aka using a single
			// array threw more errors than a seperated array
			Byte[] tempArray = new Byte[tempUserName.Length + tempUserName.Length + tempPassword.Length + 2];

			// Copy username, followed by null, username, followed by null, and password to byte array

			int x = 0;
			for (int y = 0; y < tempUserName.Length; y++)
			{
				tempArray[x] = tempUserName[y];
				x++;
			}

			tempArray[x] = (byte) 0;
			x++;

			for (int y = 0; y < tempUserName.Length; y++)
			{
				tempArray[x] = tempUserName[y];
				x++;
			}

			tempArray[x] = (byte) 0;
			x++;

			for (int y = 0; y < tempPassword.Length; y++)
			{
				tempArray[x] = tempPassword[y];
				x++;
			}


			// Encode ByteArray as Base64
			String encodedString = Convert.ToBase64String(tempArray); 

			return encodedString;
		}

		private string ComputeDigest(string challengeReply, string userName, string password)
		{
			DigestCalculator digestCalculator = new DigestCalculator(userName, challengeReply, password);
			return digestCalculator.Calculate();
		}

		internal string FormatAddressHeader(NameValueCollection collection)
		{
			return FormatAddressCollection(collection, this.SuppressEmailName);
		}

		/// <summary>
		/// This function handles formatting the collection of email addresses provided and returns
		/// a string suitable for setting in the mail header (As to, As CC, etc).
		/// </summary>
		/// <param name="collection">A collection of email addresses to be formatted</param>
		/// <param name="suppressEmailName">Whether an address without a display name is written alone instead of also being used as its display name</param>
        /// <returns>A formatted string of addresses suitable for a mail header</returns>
		private string FormatAddressCollection(NameValueCollection collection, bool suppressEmailName)
		{
            // hold the results of our concatenation
		    StringBuilder result = new StringBuilder();

            // A separator and line break are written after every address except the last, which is
            // why the position is counted.
            int totalAddresses = collection.Count;
            int currentIndex = 0;

            // Loop through the collection
            foreach (string eachEmail in collection)
		    {
                currentIndex++;
                
                // if we have a display name, we will show it before the email address
		        if (collection[eachEmail] != null && collection[eachEmail].Length > 0)
		        {
		            result.Append(StringDecoder.Decode("ᒋ") + EncodeHeader(collection[eachEmail], 0, this.MaximumHeaderLength) + StringDecoder.Decode("ᒋᒉᒥ") + eachEmail + StringDecoder.Decode("ᒧ"));
                }
		        else
		        {
                    // Otherwise, based on user preference, we'll write the email address alone
                    // or use it as the display part as well.
		            if (suppressEmailName)
		            {
                        // write the email address
		                result.Append(eachEmail);
                    }
		            else
		            {
                        // write the email address as display name and address
                        result.Append(StringDecoder.Decode("ᒋ") + eachEmail + StringDecoder.Decode("ᒋᒉᒥ") + eachEmail + StringDecoder.Decode("ᒧ"));
                    }
		        }

                if(totalAddresses != currentIndex)
                {
                    // if we have multiple addresses, we need to add a comma
                    result.Append(StringDecoder.Decode("ᒕ") + this.lineBreak + this.contentCharset);
                }

            }

		    return result.ToString();
		}


		/// <summary>
		/// This function writes the email headers to the given writer
		/// </summary>
		/// <param name="headerBuilder">The MessageBodyWriter that receives the mail headers</param>
		private void WriteHeaders(MessageBodyWriter headerBuilder)
		{
			// From header
			string fromDisplayString = StringDecoder.Decode("ᒥ") + defaultFrom + StringDecoder.Decode("ᒧᒉ");

			if(this.fromDisplayName != null && this.fromDisplayName.Length > 0)
			{
				fromDisplayString = StringDecoder.Decode("ᒋ") + EncodeHeader(this.fromDisplayName, 0, this.MaximumHeaderLength) + StringDecoder.Decode("ᒋᒉ") + fromDisplayString;
			}
			headerBuilder.Append(StringDecoder.Decode("ᒯᓛᓘᓖᒣᒉ") + fromDisplayString + this.lineBreak);

			string toAddresses = string.Empty;
			if (this.CcAddresses != null && this.CcAddresses.Count > 0)
			{
				toAddresses = this.FormatAddressCollection(this.CcAddresses, this.SuppressEmailName);
			}

			if (toAddresses.Length > 0)
			{
				headerBuilder.Append(StringDecoder.Decode("ᒽᓘᒣᒉ") + toAddresses + this.lineBreak);
			}

			string ccAddresses = string.Empty;
			if (this.CarbonCopyAddresses != null && this.CarbonCopyAddresses.Count > 0)
			{
				ccAddresses = this.FormatAddressCollection(this.CarbonCopyAddresses, this.SuppressEmailName);
			}

			if (ccAddresses != null && ccAddresses.Length > 0)
			{
				headerBuilder.Append(StringDecoder.Decode("ᓌᓌᒣᒉ") + ccAddresses + this.lineBreak);
			}

			if (this.bccVisibleEnabled)
			{
				string bccAddresses = string.Empty;
				if (this.BccAddresses != null && this.BccAddresses.Count > 0)
				{
					bccAddresses = this.FormatAddressCollection(this.BccAddresses, this.SuppressEmailName);
				}

				if (bccAddresses != null && bccAddresses.Length > 0)
				{
					headerBuilder.Append(StringDecoder.Decode("ᓋᓌᓌᒣᒉ") + bccAddresses + this.lineBreak);
				}
			}

			// When neither To nor Cc produced a header and header encoding is on, a To line is
			// still written. It uses customText if set, otherwise a fixed placeholder.
			if ((toAddresses == null || toAddresses.Length == 0) && (ccAddresses == null || ccAddresses.Length == 0) && this.encodeHeaders)
			{
				if (this.customText == null)
				{
					headerBuilder.Append(StringDecoder.Decode("ᒽᓘᒣᒉᒥᒾᓗᓍᓒᓜᓌᓕᓘᓜᓎᓍᒖᒻᓎᓌᓒᓙᓒᓎᓗᓝᒣᒤᒧ") + this.lineBreak);
				}
				else
				{
					headerBuilder.Append(StringDecoder.Decode("ᒽᓘᒣᒉ") + this.customText + this.lineBreak);
				}
			}

			if (this.BaseUrl != null && this.BaseUrl.Length > 0)
			{
				headerBuilder.Append(StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒫᓊᓜᓎᒣᒉ") + RemoveLineBreaks(this.BaseUrl) + this.lineBreak);
			}

			if (this.contentLocationText != null && this.contentLocationText.Trim().Length > 0)
			{
				headerBuilder.Append(StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒵᓘᓌᓊᓝᓒᓘᓗᒣᒉ") + RemoveLineBreaks(this.contentLocationText).Trim() + this.lineBreak);
			}

			// A reply-to taken from the merge column takes precedence over replyToAddress, and it
			// is written without the delimiter wrapping below.
			if (this.ccColumn != null && this.ccColumn.Length > 0)
			{
				headerBuilder.Append(StringDecoder.Decode("ᒻᓎᓙᓕᓢᒖᒽᓘᒣᒉ") + RemoveLineBreaks(this.ccColumn).Trim() + this.lineBreak);
			}
			else
			{
                if(this.replyToAddress != null && this.replyToAddress.Trim().Length > 0)
                {
				    // The reply-to address has line breaks and one character removed. The
				    // delimiters are added only where they are missing, so an address that already
				    // has them is not wrapped twice.
				    string formattedReplyTo = RemoveLineBreaks(this.replyToAddress).Replace(StringDecoder.Decode("ᒉ"), string.Empty);

    				if(!formattedReplyTo.StartsWith(StringDecoder.Decode("ᒥ")))
                    {
                        formattedReplyTo = StringDecoder.Decode("ᒥ") + formattedReplyTo;
                    }

                    if(!formattedReplyTo.EndsWith(StringDecoder.Decode("ᒧ")))
                    {
                        formattedReplyTo += StringDecoder.Decode("ᒧ");
                    }

                    if(this.replyToDisplayName != null && this.replyToDisplayName.Trim().Length > 0)
                    {
                        formattedReplyTo = StringDecoder.Decode("ᒋ") + EncodeHeader(this.replyToDisplayName, 0, this.MaximumHeaderLength) + StringDecoder.Decode("ᒋᒉ") + formattedReplyTo;
                    }

                    headerBuilder.Append(StringDecoder.Decode("ᒻᓎᓙᓕᓢᒖᒽᓘᒣᒉ") + formattedReplyTo + this.lineBreak);
                }
			}

			// A sender from the merge field takes precedence over senderAddress. senderAddress is
			// normalized in the same way as the reply-to address.
			if (this.senderField != null && this.senderField.Length > 0)
			{
				headerBuilder.Append(StringDecoder.Decode("ᒼᓎᓗᓍᓎᓛᒣᒉ") + RemoveLineBreaks(this.senderField).Trim() + this.lineBreak);
			}
			else if (this.senderAddress != null && this.senderAddress.Length > 0)
			{
				string formattedSender = RemoveLineBreaks(this.senderAddress).Replace(StringDecoder.Decode("ᒉ"), string.Empty);

				if(!formattedSender.StartsWith(StringDecoder.Decode("ᒥ")))
				{
					formattedSender = StringDecoder.Decode("ᒥ") + formattedSender;
				}

				if(!formattedSender.EndsWith(StringDecoder.Decode("ᒧ")))
				{
					formattedSender += StringDecoder.Decode("ᒧ");
				}

				if(this.senderDisplayName != null && this.senderDisplayName.Trim().Length > 0)
				{
					formattedSender = StringDecoder.Decode("ᒋ") + EncodeHeader(this.senderDisplayName, 0, this.MaximumHeaderLength) + StringDecoder.Decode("ᒋᒉ") + formattedSender;
				}

				headerBuilder.Append(StringDecoder.Decode("ᒼᓎᓗᓍᓎᓛᒣᒉ") + formattedSender + this.lineBreak);
			}

			// Priority and sensitivity headers follow the address headers, and a null sensitivity
			// header writes nothing.
			this.WritePriorityHeaders(headerBuilder);
			string sensitivityHeader = this.GetSensitivityHeader();
			if (sensitivityHeader != null)
			{
				headerBuilder.Append(sensitivityHeader);
			}

			if (this.customHeader != null && this.customHeader.Length > 0)
			{
				headerBuilder.Append(StringDecoder.Decode("ᒭᓊᓝᓎᒣᒉ") + ByteFormatter.EncodeHeaderValue(this.customHeader) + ConfigStrings.LineBreak);
			}

			if (this.organizationValue != null && this.organizationValue.Length > 0)
			{
				headerBuilder.Append(StringDecoder.Decode("ᒸᓛᓐᓊᓗᓒᓣᓊᓝᓒᓘᓗᒣᒉ") + EncodeHeader(RemoveLineBreaks(this.organizationValue), 14, this.MaximumHeaderLength) + this.lineBreak);
			}

			if (this.requestReadReceipt == true)
			{
                // Without an explicit receipt address, both receipt headers go to defaultFrom.
                if(this.readReceiptAddress != null)
                {
                    headerBuilder.Append(string.Format(ConfigStrings.Text22, this.readReceiptAddress));
                    headerBuilder.Append(StringDecoder.Decode("ᒻᓎᓝᓞᓛᓗᒖᒻᓎᓌᓎᓒᓙᓝᒖᒽᓘᒣᒉᒥ") + this.readReceiptAddress + StringDecoder.Decode("ᒧ") + this.lineBreak);
                }
                else
                {
                    headerBuilder.Append(string.Format(ConfigStrings.Text22, this.defaultFrom));
                    headerBuilder.Append(StringDecoder.Decode("ᒻᓎᓝᓞᓛᓗᒖᒻᓎᓌᓎᓒᓙᓝᒖᒽᓘᒣᒉᒥ") + this.defaultFrom + StringDecoder.Decode("ᒧ") + this.lineBreak);
                }
			}

			if (this.confirmReadEnabled == true)
			{
				headerBuilder.Append(StringDecoder.Decode("ᓁᒖᒬᓘᓗᓏᓒᓛᓖᒖᒻᓎᓊᓍᓒᓗᓐᒖᒽᓘᒣᒉᒥ") + this.defaultFrom + StringDecoder.Decode("ᒧ") + this.lineBreak);
			}

			if(this.organization != null && this.organization.Length > 0)
			{
				headerBuilder.Append(StringDecoder.Decode("ᒼᓞᓋᓓᓎᓌᓝᒣᒉ") + EncodeHeader(RemoveLineBreaks(this.organization), 9, this.MaximumHeaderLength) + this.lineBreak);
			}

		}

		#endregion
	}
}

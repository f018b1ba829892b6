/*
 * Queues mail-merge messages as files for a spool or pickup directory, one message per row of
 * merge data. Every public overload normalises its input to a DataTable, or to an IDataReader
 * handled elsewhere, and ends in the DataTable queue method or in SendMailMergesUsingMSPickup. The
 * queue method treats the message's own fields as a template: it saves them before the loop, puts
 * them back before each row, substitutes that row's values, writes a data file and then a control
 * file, and restores the fields at the end. Per-row outcome flows through exceptionRaised into the
 * progress and row-sent events, and the row-sent handler can stop the run.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using aspNetEmail;
using aspNetEmailInternal;

namespace aspNetEmail
{
	public partial class EmailMessage : IDisposable
	{
		/// <summary>
		/// Returns false rather than passing on failures it catches: validation and per-run errors
		/// go to HandleError, and per-row errors only mark that row as failed while the loop moves
		/// on to the next row.
		/// </summary>
		public bool SendMailMergeToIMailQueue(DataTable dataTable, string spoolDirectoryPath) {
			bool success = true;

			InitializeEncodings();

			try {
				// A null or row-less table is rejected before any file work, so nothing is queued.
				if(dataTable == null || dataTable.Rows.Count == 0)	{
					success = false;
					throw new EmailException(StringDecoder.Decode("ᒽᓑᓎᒉᒭᓊᓝᓊᒽᓊᓋᓕᓎᒉᓌᓘᓗᓝᓊᓒᓗᓒᓗᓐᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓍᓊᓝᓊᒉᓖᓞᓜᓝᒉᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒕᒉᓊᓗᓍᒉᓖᓞᓜᓝᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᓝᒉᓕᓎᓊᓜᓝᒉᒚᒉᓛᓘᓠᒉᓘᓏᒉᓍᓊᓝᓊᒗ"));
				}
				// A sender is required, because the control file's domain and sender lines come
				// from it unless a file-name column value replaces them.
				if(defaultFrom == null || defaultFrom.Length < 1) {
					success = false;
					throw new EmailException(StringDecoder.Decode("ᒶᓊᓒᓕᒉᒶᓎᓜᓜᓊᓐᓎᒉᓖᓞᓜᓝᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᒉᒯᒻᒸᒶᒉᓎᓖᓊᓒᓕᒉᓊᓍᓍᓛᓎᓜᓜ"));
				}
			} catch (EmailException ex) {
				success = false;
				HandleError(String.Empty, ex);
			} catch (Exception ex) {
				success = false;
				HandleError(StringDecoder.Decode("ᓊᓗᒉᓞᓗᓑᓊᓗᓍᓕᓎᓍᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᓝᓑᓎᒉᒶᓊᓒᓕᒶᓎᓛᓐᓎᒼᓎᓗᓍᒑᒒᒉᓖᓎᓝᓑᓘᓍᒗ"), ex);
			}
			
			// The spool path is resolved even when validation failed, but it is only used inside
			// the success branch.
			string realSpoolDirectory = ResolveQueueFolder(spoolDirectoryPath);

			if (success) {
				try {
					
					// Filename setup
					string fileBase = CreateQueueFileBase();
					// The format is built once from the shared base name; each row later formats
					// its own index into it, so every row in the run gets a distinct name.
					string dataFileFormat = String.Format(ConfigStrings.DataFileFormat, fileBase);

					int columnCount	= dataTable.Columns.Count;					

					// Column names are registered once and the replacer is reused for every row,
					// so a column must exist in the table to be treated as a token.
					ColumnReplacer columnReplacer = new ColumnReplacer(OpenDelimiter, CloseDelimiter);
					for (int i=0; i < columnCount; i++) {
						columnReplacer.AddColumn(dataTable.Columns[i].ColumnName);					
					}						

					// MergeRow setup
					int rowCount = dataTable.Rows.Count;

					// Store all variables in locals, they are overwritten on each row
					string strOrganization = organization;
					// These locals hold the template values; the loop overwrites the fields with
					// per-row results, so without the snapshot row two would start from row one's
					// merged text.
					string strBodyText = bodyText;
					string strReplyTo = ReplyTo2;
					string strCcColumn = ccColumn;
					string strFrom = defaultFrom;
					string strFromDisplayName = fromDisplayName;
					string strFileNameColumn = fileNameColumn;
					string strMessageId = MessageId2;
					// Computed once from the template, so attachment loading is attempted on every
					// row or on none.
					bool hasAttachments = HasFileAttachments();

					NameValueCollection tempCarbonCopy = CarbonCopyAddresses;
					NameValueCollection tempBcc = BccAddresses;
					NameValueCollection tempCc = CcAddresses;
					NameValueCollection tempHeaders = additionalHeaders;

					// The parts list is snapshotted by cloning; each row then receives a fresh
					// clone of this snapshot, so whatever one row does to mimeParts is not carried
					// into the next.
					ArrayList tempMimeParts = MessageUtilities.CloneArrayList(mimeParts);
					
					// Loop on each MergeRow
					for (int i=0; i < rowCount; i++) {

						// Check for complete merge
						if (bCancelMailMerge) {
							// The cancel flag is checked before any work on a row, so the
							// interrupted row gets no progress or row-sent event; success stays
							// true.
							WriteLog(StringDecoder.Decode("ᒮᓡᓒᓝᓒᓗᓐᒉᒶᓊᓒᓕᒶᓎᓛᓐᓎᒉᓍᓞᓎᒉᓝᓘᒉᓞᓜᓎᓛᒉᓜᓎᓝᓝᓒᓗᓐᒉᒬᓊᓗᓌᓎᓕᒶᓊᓒᓕᒶᓎᓛᓐᓎ"));
							exceptionRaised = false;
							break;
						}

						// Inside the loop success is still true on every pass, since the only
						// place that clears it also breaks, so each row starts marked as
						// succeeding until a step below clears the flag.
						if (success) {
							exceptionRaised = true;
						} else {
							exceptionRaised = false;
						}

						try {
			
							// This "resets" these properties back to their original value template for each loop through...
							organization = strOrganization;
							bodyText = strBodyText;
							ReplyTo2 = strReplyTo;
							defaultFrom = strFrom;
							fromDisplayName = strFromDisplayName;
							ccColumn = strCcColumn;
							fileNameColumn = strFileNameColumn;
							MessageId2 = strMessageId;
							CarbonCopyAddresses = tempCarbonCopy;
							BccAddresses = tempBcc;
							CcAddresses = tempCc;
							additionalHeaders = tempHeaders;

							// refresh the mime parts
							try {
								// If cloning fails, the error is reported and the row goes on with
								// whatever mimeParts already held.
								mimeParts = MessageUtilities.CloneArrayList(tempMimeParts);
							} catch (Exception ex) {
								HandleError(StringDecoder.Decode("ᒪᓗᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓌᓘᓙᓢᓒᓗᓐᒉᓝᓑᓎᒉᒶᓒᓖᓎᒹᓊᓛᓝᓜᒉᓒᓗᒉᒶᓎᓖᓘᓛᓢᒗ"), ex);
							}

							// Event handlers to fire BEFORE current row is processed
							if (beforeRowMergeHandler != null) {
								// Raised after the template reset, so a handler sees the row
								// before any of its values are substituted.
								BeforeRowMergeEventArgs beforeRowMerge = new BeforeRowMergeEventArgs(dataTable.Rows[i]); // Build the event argument
								OnBeforeRowMerge(beforeRowMerge);
							}

							// Resolution starts from the template collections restored just above,
							// so addresses from one row never leak into the next.
							CcAddresses = MessageUtilities.ResolveFieldValues(CcAddresses, dataTable.Rows[i], this);
							CarbonCopyAddresses = MessageUtilities.ResolveFieldValues(CarbonCopyAddresses, dataTable.Rows[i], this);
							BccAddresses = MessageUtilities.ResolveFieldValues(BccAddresses, dataTable.Rows[i], this);
							// Headers are substituted only when the template has some; otherwise
							// additionalHeaders keeps the template reference assigned above.
							if (tempHeaders != null && tempHeaders.Count > 0) {
								additionalHeaders = MessageUtilities.SubstituteMergeFields(tempHeaders, dataTable.Rows[i], this);
							}

							// Evaluate column tokens for this message row
							columnReplacer.ReplaceTokens(dataTable.Rows[i], this);
							
							// A merge token in the sender is swapped for that row's column
							// value. If the named column is absent, the indexer throws, the row
							// catch reports the row as failed, and the loop carries on with the
							// next row.
							if (defaultFrom != null && defaultFrom.Length > 0 && MessageUtilities.IsMergeField(defaultFrom, this)) {								
								string fromColumn = ExtractBetweenDelimiters(defaultFrom);
								defaultFrom = dataTable.Rows[i][fromColumn].ToString();	
							}

							if (fromDisplayName != null && fromDisplayName.Length > 0 && MessageUtilities.IsMergeField(fromDisplayName, this)) {
								string fromDisplayColumn = ExtractBetweenDelimiters(fromDisplayName);
								fromDisplayName = dataTable.Rows[i][fromDisplayColumn].ToString();	
							}

							if (ccColumn != null && ccColumn.Length > 0 && MessageUtilities.IsMergeField(ccColumn, this)) {
								string ccColumnName = ExtractBetweenDelimiters(ccColumn);
								ccColumn = dataTable.Rows[i][ccColumnName].ToString();	
							}

							if (fileNameColumn != null && fileNameColumn.Length > 0 && MessageUtilities.IsMergeField(fileNameColumn, this)) {								
								string fileNameColumnName = ExtractBetweenDelimiters(fileNameColumn);
								fileNameColumn = dataTable.Rows[i][fileNameColumnName].ToString();	
							}

							// If a row's attachments cannot be loaded, the row is marked failed
							// and no files are written for it.
							bool attachmentsLoaded = true;
							if (hasAttachments) {
								attachmentsLoaded = LoadAttachmentData(dataTable.Rows[i]);
								if (!attachmentsLoaded) {
									exceptionRaised = false;
								}
							}

							if (attachmentsLoaded) {
								MessageBodyWriter bodyWriter = new MessageBodyWriter();
								WriteHeaders(bodyWriter);
								WriteMimeHeaders(bodyWriter);
								WriteBody(bodyWriter);

								// Filename generation
								string dataFileName = String.Format(dataFileFormat, i);
								string controlFileName = String.Format(ConfigStrings.ControlFileFormat, String.Format(fileBase, i));
							
								StringBuilder controlData = new StringBuilder();

								// When the file-name column resolved to a value, that value
								// supplies both the domain and the sender line in place of
								// defaultFrom.
								if (fileNameColumn != null && fileNameColumn.Length > 0) {
									controlData.AppendFormat(ConfigStrings.DomainLineFormat, ResolveDomain(fileNameColumn));
									controlData.AppendFormat(ConfigStrings.SenderLineFormat, fileNameColumn);
								} else {
									controlData.AppendFormat(ConfigStrings.DomainLineFormat, ResolveDomain(defaultFrom));
									controlData.AppendFormat(ConfigStrings.SenderLineFormat, defaultFrom);
								}

								// Recipients are emitted in a fixed order, Cc, CarbonCopy, then
								// Bcc, one line per entry; enumerating a NameValueCollection
								// yields its keys, so the keys are what appear in the control
								// file.
								if (CcAddresses != null && CcAddresses.Count > 0) {
									foreach(string ccAddr in CcAddresses)	{
										controlData.AppendFormat(ConfigStrings.RecipientLineFormat, ccAddr);
									}
								}
								if (CarbonCopyAddresses != null && CarbonCopyAddresses.Count > 0) {
									foreach(string carbonCopyAddr in CarbonCopyAddresses)	{
										controlData.AppendFormat(ConfigStrings.RecipientLineFormat, carbonCopyAddr);
									}
								}
								if (BccAddresses != null && BccAddresses.Count > 0) {
									foreach(string bccAddr in BccAddresses)	{
										controlData.AppendFormat(ConfigStrings.RecipientLineFormat, bccAddr);
									}
								}

								// Write out to IMAIL Spool Dir
								bool didWrite = false;
								bool doWrite = true;

								// Set up default,  call handlers,  then process again
								string queueDirectory =	realSpoolDirectory;
							
								// The handler receives the proposed control and data names, the
								// directory and the row, and may rename the files, redirect them
								// or veto the write through DoWrite.
								if (beforeQueueWriteHandler != null) {
									BeforeQueueWriteEventArgs beforeQueueWriteEventArgs = new BeforeQueueWriteEventArgs();
									beforeQueueWriteEventArgs.Filenames    = new string[2];
									beforeQueueWriteEventArgs.Filenames[0] = controlFileName;
									beforeQueueWriteEventArgs.Filenames[1] = dataFileName;
									beforeQueueWriteEventArgs.Directory = queueDirectory;
									beforeQueueWriteEventArgs.DoWrite = true;
									beforeQueueWriteEventArgs.Row = dataTable.Rows[i];

									OnBeforeQueueWrite(beforeQueueWriteEventArgs);
								
									// A blank or whitespace-only name from the handler throws; the
									// row catch below turns that into a failed row rather than
									// ending the run.
									if (beforeQueueWriteEventArgs.Filenames[0] == null || beforeQueueWriteEventArgs.Filenames[0].Trim().Length == 0){
										throw new ArgumentNullException(StringDecoder.Decode("ᒽᓑᓎᒉᒺᒉᓏᓒᓕᓎᓗᓊᓖᓎᒉᒑᒉᓎᒗᒯᓒᓕᓎᓗᓊᓖᓎᓜᓄᒙᓆᒉᒒᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));
									}
									if(beforeQueueWriteEventArgs.Filenames[1] == null || beforeQueueWriteEventArgs.Filenames[1].Trim().Length == 0){
										throw new ArgumentNullException(StringDecoder.Decode("ᒽᓑᓎᒉᒭᒉᓏᓒᓕᓎᓗᓊᓖᓎᒉᒑᒉᓎᒗᒯᓒᓕᓎᓗᓊᓖᓎᓜᓄᒚᓆᒉᒒᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));
									}

									// Pull back locals
									controlFileName = beforeQueueWriteEventArgs.Filenames[0];
									dataFileName = beforeQueueWriteEventArgs.Filenames[1];
									queueDirectory = beforeQueueWriteEventArgs.Directory;
									doWrite = beforeQueueWriteEventArgs.DoWrite;
								}

								// The data-file reference is inserted at the front only now, so it
								// reflects any directory or name the handler substituted.
								controlData.Insert(0, String.Format(ConfigStrings.DataFileLineFormat, (queueDirectory + dataFileName)));

								// With DoWrite cleared nothing is written, yet exceptionRaised
								// keeps the true set at the start of the row, so the row is
								// reported as successful.
								if (doWrite) {
									StreamWriter writeStreamReferences = null;
								
									try {
										// The data file is written first; the control file is
										// attempted only once the data file exists, so a control
										// file is never written for a data file that failed.
										writeStreamReferences = new StreamWriter(Path.Combine(queueDirectory, dataFileName));																
										writeStreamReferences.AutoFlush = true;

										// Write base message
										if (bodyWriter != null) {
											writeStreamReferences.Write(bodyWriter.ToString().Replace(StringDecoder.Decode("ᑶᑳᒗᒗ"), StringDecoder.Decode("ᑶᑳᒗ")));
											writeStreamReferences.Flush();
										}

										didWrite = true;
									} catch {
										HandleError(String.Empty, new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓌᓛᓎᓊᓝᓎᒉᓊᓗᓍᒉᓠᓛᓒᓝᓎᒉᓎᓖᓊᓒᓕᒉᒐᒭᒐᒉᓏᓒᓕᓎᒉᓝᓘᒉᓝᓑᓎᒉᒲᒶᓊᓒᓕᒉᒺᓞᓎᓞᓎᒉᒭᓒᓛᓎᓌᓝᓘᓛᓢᒉᒑᒉ") + queueDirectory + dataFileName + StringDecoder.Decode("ᒉᒒ")));
										// A failed data write marks the row failed, and because
										// didWrite stays false the control file is skipped.
										exceptionRaised = false;								
									} finally {
										try {
											if (writeStreamReferences != null) {
												// Errors on close are swallowed so they cannot
												// replace the outcome already recorded.
												writeStreamReferences.Close();
											}
										} catch {}
									}
								

									// "Headers" file
									if (didWrite) {
										try {
											writeStreamReferences = new StreamWriter(Path.Combine(queueDirectory, controlFileName));
											writeStreamReferences.AutoFlush = true;

											writeStreamReferences.Write(controlData.ToString());
											writeStreamReferences.Flush();
										
											// Only reaching this point, with both files written,
											// confirms the row as successful.
											exceptionRaised = true;
										} catch {
											HandleError(String.Empty, new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓌᓛᓎᓊᓝᓎᒉᓊᓗᓍᒉᓠᓛᓒᓝᓎᒉᓎᓖᓊᓒᓕᒉᒐᒺᒐᒉᓏᓒᓕᓎᒉᓝᓘᒉᓝᓑᓎᒉᒲᒶᓊᓒᓕᒉᒺᓞᓎᓞᓎᒉᒭᓒᓛᓎᓌᓝᓘᓛᓢᒉᒑᒉ") + queueDirectory + controlFileName + StringDecoder.Decode("ᒉᒒ")));
											exceptionRaised = false;
										} finally {
											try {
												if (writeStreamReferences != null) {
													writeStreamReferences.Close();
												}
											} catch {}
										}
									}

								}
							}

						} catch (Exception ex) {
							// Any other failure in the row is recorded against that row alone, and
							// the loop continues with the next row.
							exceptionRaised = false;
							HandleError(StringDecoder.Decode("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓎᓖᓊᓒᓕᓒᓗᓐᒉᓝᓑᓎᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᓜᒉᓘᓏᒉᓝᓑᓎᒉᒶᓊᓒᓕᒉᒶᓎᓛᓐᓎᒉᒭᓊᓝᓊᒽᓊᓋᓕᓎᒗᒉ"), ex);
						}

						// Merge statistics
						RaiseMailMergeRowProgress(dataTable.Rows[i], exceptionRaised);

						// Handler here so statistics have been composed
						if (mergedRowSentHandler != null) {
							MergedRowSentEventArgs mergedRowSent = new MergedRowSentEventArgs(dataTable.Rows[i], exceptionRaised); // Build the event argument
							OnMergedRowSent(mergedRowSent);
							// Cancelling stops further rows and makes the method return false,
							// even though earlier rows are already in the queue directory.
							if (mergedRowSent.Cancel) { 
								// User triggered break
								success = false;
								WriteLog(StringDecoder.Decode("ᒮᓡᓒᓝᓒᓗᓐᒉᒶᓊᓒᓕᒶᓎᓛᓐᓎᒉᓋᓎᓌᓊᓞᓜᓎᒉᓌᓊᓗᓌᓎᓕᒉᓠᓊᓜᒉᓌᓊᓕᓕᓎᓍᒗᑶᑳ"));
								break;
							}
						}
					}
				
					// Restores the template values so the message can be sent or merged again;
					// mimeParts is given the snapshot list itself rather than another clone.
					organization = strOrganization;
					bodyText = strBodyText;
					ReplyTo2 = strReplyTo;
					ccColumn = strCcColumn;
					defaultFrom = strFrom;
					fromDisplayName = strFromDisplayName;
					fileNameColumn = strFileNameColumn;
					MessageId2 = strMessageId;
					CarbonCopyAddresses = tempCarbonCopy;
					BccAddresses = tempBcc;
					CcAddresses = tempCc;
					additionalHeaders = tempHeaders;
					mimeParts = tempMimeParts;

				} catch (Exception ex) {			
					success = false;
					// Errors raised outside any row, such as naming or column registration, fail
					// the whole call.
					HandleError(StringDecoder.Decode("ᓊᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓌᓊᓕᓕᒗ"), ex);
				}
			}
			return success;
		}
		
		
		public bool SendMailMergeToIMailQueue(IEnumerable enumerableObject) {
			// Uses the configured queue folder as the spool path.
			return SendMailMergeToIMailQueue(enumerableObject, QueueFolder);
		}

		/// <summary>
		/// Readers are streamed by their own routine; any other enumerable is first converted into
		/// a table, and a failed conversion is logged and returns false instead of throwing.
		/// </summary>
		public bool SendMailMergeToIMailQueue(IEnumerable enumerableObject, string spoolDirectoryPath) {
			if (enumerableObject == null) {
				throw new ArgumentException(StringDecoder.Decode("ᓎᓗᓞᓖᓎᓛᓊᓋᓕᓎᒸᓋᓓᓎᓌᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"), StringDecoder.Decode("ᓎᓗᓞᓖᓎᓛᓊᓋᓕᓎᒸᓋᓓᓎᓌᓝ"));
			}
			if (enumerableObject is IDataReader) {
				return SendMailMergeReaderToIMailQueue((IDataReader) enumerableObject, spoolDirectoryPath);
			}
			DataTable dataTable = ByteFormatter.Convert(enumerableObject);
			if (dataTable == null) {
				WriteLog(StringDecoder.Decode("ᒷᓘᒉᓛᓘᓠᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᓝᓑᓎᒉᓎᓗᓞᓖᓎᓛᓊᓋᓕᓎᒸᓋᓓᓎᓌᓝᒗᒉᒮᓡᓒᓝᓒᓗᓐᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒗ"));
				return false;
			}
			return SendMailMergeToIMailQueue(dataTable, spoolDirectoryPath);
		}

		public bool SendMailMergeToIMailQueue(DataView dataView) {
			return SendMailMergeToIMailQueue(dataView, QueueFolder);
		}
		/// <summary>
		/// Both the view and its parent table must be non-null; the view is converted into a table
		/// with this message passed along before merging.
		/// </summary>
		public bool SendMailMergeToIMailQueue(DataView dataView, string spoolDirectoryPath) {
			if (dataView == null) {
				throw new ArgumentNullException(StringDecoder.Decode("ᓍᓊᓝᓊᒿᓒᓎᓠ"), StringDecoder.Decode("ᓍᓊᓝᓊᒿᓒᓎᓠᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
			}
			if (dataView.Table == null) {
				throw new ArgumentNullException(StringDecoder.Decode("ᓍᓊᓝᓊᒿᓒᓎᓠᒗᒽᓊᓋᓕᓎ"), StringDecoder.Decode("ᒽᓑᓎᒉᓙᓊᓛᓎᓗᓝᒉᒽᓊᓋᓕᓎᒉᓘᓏᒉᓝᓑᓎᒉᓍᓊᓝᓊᒿᓒᓎᓠᒉᓖᓞᓜᓝᒉᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
			}
			DataTable dataTable = ByteFormatter.Convert(dataView, this);
			return SendMailMergeToIMailQueue(dataTable, spoolDirectoryPath);
		}

		/// <summary>
		/// Each line of the file becomes one address after trimming; blank lines are kept as empty
		/// entries.
		/// </summary>
		public bool SendMailMergeListToIMailQueue(string emailFile, string spoolDirectoryPath) {
			if (!File.Exists(emailFile)) {
				throw new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓏᓒᓕᓎᒉ") + emailFile);
			}
			
			StreamReader reader = new StreamReader(emailFile);
			string text;
			ArrayList emailList = new ArrayList();
			while ((text = reader.ReadLine()) != null) {
				emailList.Add(text.Trim());
			}
			reader.Close();

			return SendMailMergeListToIMailQueue(emailList, spoolDirectoryPath);
		}

		/// <summary>
		/// An empty list is rejected with the same exception as a null one.
		/// </summary>
		public bool SendMailMergeListToIMailQueue(ArrayList emailList, string spoolDirectoryPath) {
			if (emailList == null || emailList.Count == 0) {
				throw new ArgumentNullException(StringDecoder.Decode("ᓎᓖᓊᓒᓕᒵᓒᓜᓝ"), StringDecoder.Decode("ᒽᓑᓎᒉᓎᓖᓊᓒᓕᒉᓕᓒᓜᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓑᓊᓟᓎᒉᓣᓎᓛᓘᒉᓎᓕᓎᓖᓎᓗᓝᓜᒗ"));
			}
			// ToArray with typeof(string) throws InvalidCastException if any element is not a
			// string.
			string[] emailArray = (string[]) emailList.ToArray(typeof(string));
			return SendMailMergeListToIMailQueue((System.Array) emailArray, spoolDirectoryPath);
		}

		public bool SendMailMergeListToIMailQueue(System.Array emailArray, string spoolDirectoryPath) {
			// Adds a To entry made of a column name wrapped in MMPrefix and MMSuffix; each row
			// built below fills that same column, so every row's address becomes that message's
			// recipient.
			AddTo(MMPrefix + StringDecoder.Decode("ᒮᓖᓊᓒᓕᓈᒪᓍᓍᓛᓎᓜᓜ") + MMSuffix);
			DataTable dataTable = ByteFormatter.CreateMergeTable();
			DataRow newRow;
			// Each address is trimmed into its own row; a null element throws when Trim is called.
			foreach (string email in emailArray) {
				newRow			= dataTable.NewRow();
				newRow[StringDecoder.Decode("ᒮᓖᓊᓒᓕᓈᒪᓍᓍᓛᓎᓜᓜ")] = email.Trim();
				dataTable.Rows.Add(newRow);
			}
			return SendMailMergeToIMailQueue(dataTable, spoolDirectoryPath);
		}

		public bool SendMailMergeListToIMailQueue(string emailList, string emailSeparator, string spoolDirectoryPath) {
			if (emailList == null || emailList.Trim().Length == 0) {
				throw new ArgumentNullException(StringDecoder.Decode("ᓎᓖᓊᓒᓕᒵᓒᓜᓝ"), StringDecoder.Decode("ᒽᓑᓎᒉᓎᓖᓊᓒᓕᒉᓕᓒᓜᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓑᓊᓟᓎᒉᓣᓎᓛᓘᒉᓎᓕᓎᓖᓎᓗᓝᓜᒗ"));
			}
			if (emailSeparator == null) {
				throw new ArgumentNullException(StringDecoder.Decode("ᓎᓖᓊᓒᓕᒼᓎᓙᓊᓛᓊᓝᓘᓛ"), StringDecoder.Decode("ᒽᓑᓎᒉᓎᓖᓊᓒᓕᒼᓎᓙᓊᓛᓊᓝᓘᓛᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
			}
			string regexScrubPattern = Regex.Escape(emailSeparator);
			
			// Adjacent separators yield empty strings, which become rows with empty addresses.
			string[] email = Regex.Split(emailList, regexScrubPattern, RegexOptions.None);
			return SendMailMergeListToIMailQueue((System.Array) email, spoolDirectoryPath);
		}


		/// <summary>
		/// Send the EmailMessage to the configured pickup directory.
		/// </summary>
		public bool SendToMSPickup() {
			return SendToMSPickup(PickupFolder);			
		}
				
		/// <summary>
		/// Send the EmailMessage to a specified pickup directory.
		/// </summary>
		/// <param name="MSPickupDirectoryPath">The account must have access to drop files into this directory</param>
		public bool SendToMSPickup(string MSPickupDirectoryPath) {
			// Writes the single current message through the shared file writer, with the pickup
			// resolver and format.
			return WriteMessageFile(MSPickupDirectoryPath, new PathResolver(ResolvePickupFolder), PickupFormat.MSPickup);
		}


		/// <summary>
		/// Merge the first table of the dataset into the configured pickup directory.
		/// </summary>
		public bool SendMailMergeToMSPickup(DataSet dataSet) {
			// Only the first table is merged; a null data set or one with no tables throws.
			return SendMailMergeToMSPickup(dataSet.Tables[0], PickupFolder);
		}

		/// <summary>
		/// Merge the first table of the dataset into the given pickup directory.
		/// </summary>
		public bool SendMailMergeToMSPickup(DataSet dataSet, string MSPickupDirectoryPath) {
			return SendMailMergeToMSPickup(dataSet.Tables[0], MSPickupDirectoryPath);
		}

		/// <summary>
		/// Send the passed DataTable with the tags merged in by rows to the configured pickup directory.
		/// </summary>
		/// <param name="dataTable">the dataTable as a DataTable to be merged and sent out</param>		
		public bool SendMailMergeToMSPickup(DataTable dataTable) {
			return SendMailMergeToMSPickup(dataTable, PickupFolder);
		}

		public bool SendMailMergeToMSPickup(DataTable dataTable, string MSPickupDirectoryPath) {
			// The merge itself runs in the shared pickup routine, which is given the resolver and
			// format to use.
			return SendMailMergesUsingMSPickup(dataTable, MSPickupDirectoryPath, new PathResolver(ResolvePickupFolder), PickupFormat.MSPickup);
		}


		// MSPickup DataView methods: enumerations on bound objects
		public bool SendMailMergeToMSPickup(DataView dataView) {
			return SendMailMergeToMSPickup(dataView, PickupFolder);
		}
		/// <summary>
		/// Same null checks and conversion as the queue variant, ending in the table-based pickup
		/// merge.
		/// </summary>
		public bool SendMailMergeToMSPickup(DataView dataView, string MSPickupDirectoryPath) {
			if (dataView == null) {
				throw new ArgumentNullException(StringDecoder.Decode("ᓍᓊᓝᓊᒿᓒᓎᓠ"), StringDecoder.Decode("ᓍᓊᓝᓊᒿᓒᓎᓠᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
			}
			if (dataView.Table == null) {
				throw new ArgumentNullException(StringDecoder.Decode("ᓍᓊᓝᓊᒿᓒᓎᓠᒗᒽᓊᓋᓕᓎ"), StringDecoder.Decode("ᒽᓑᓎᒉᓙᓊᓛᓎᓗᓝᒉᒽᓊᓋᓕᓎᒉᓘᓏᒉᓝᓑᓎᒉᓍᓊᓝᓊᒿᓒᓎᓠᒉᓖᓞᓜᓝᒉᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
			}
			DataTable dataTable = ByteFormatter.Convert(dataView, this);
			return SendMailMergeToMSPickup(dataTable, MSPickupDirectoryPath);
		}


		/// <summary>
		/// Unlike the overload that takes a directory, a null input here returns false instead of
		/// throwing.
		/// </summary>
		public bool SendMailMergeToMSPickup(IEnumerable enumerableObject) {
			if (enumerableObject == null) {
				return false;
			}
			if (enumerableObject is IDataReader) {
				return SendMailMergeReaderToDefaultMSPickup(enumerableObject as IDataReader);
			}
			return SendMailMergeToMSPickup(enumerableObject, PickupFolder);
		}

		/// <summary>
		/// Readers go to the streaming pickup routine; other enumerables are converted, and a null
		/// conversion is logged and returns false.
		/// </summary>
		public bool SendMailMergeToMSPickup(IEnumerable enumerableObject, string MSPickupDirectoryPath) {
			if (enumerableObject == null) {
				throw new ArgumentException(StringDecoder.Decode("ᓎᓗᓞᓖᓎᓛᓊᓋᓕᓎᒸᓋᓓᓎᓌᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"), StringDecoder.Decode("ᓎᓗᓞᓖᓎᓛᓊᓋᓕᓎᒸᓋᓓᓎᓌᓝ"));
			}
			if (enumerableObject is IDataReader) {
				return SendMailMergeReaderToMSPickup(enumerableObject as IDataReader, MSPickupDirectoryPath);
			}
			DataTable dataTable = ByteFormatter.Convert(enumerableObject);
			if (dataTable == null) {
				WriteLog(StringDecoder.Decode("ᒷᓘᒉᓛᓘᓠᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᓝᓑᓎᒉᓎᓗᓞᓖᓎᓛᓊᓋᓕᓎᒸᓋᓓᓎᓌᓝᒗᒉᒮᓡᓒᓝᓒᓗᓐᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒗ"));
				return false;
			}
			return SendMailMergeToMSPickup(dataTable, MSPickupDirectoryPath);
		}

		/// <summary>
		/// Mirrors the queue file reader: one trimmed address per line, blank lines included.
		/// </summary>
		public bool SendMailMergeListToMSPickup(string emailFile, string MSPickupDirectoryPath) {
			if (!File.Exists(emailFile)) {
				throw new EmailException(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓏᓒᓕᓎᒉ") + emailFile);
			}
			
			StreamReader reader = new StreamReader(emailFile);
			string text;
			ArrayList emailList = new ArrayList();
			while ((text = reader.ReadLine()) != null) {
				emailList.Add(text.Trim());
			}
			reader.Close();

			return SendMailMergeListToMSPickup(emailList, MSPickupDirectoryPath);
		}

		/// <summary>
		/// An empty list throws just like a null one before being handed on as an array.
		/// </summary>
		public bool SendMailMergeListToMSPickup(ArrayList emailList, string MSPickupDirectoryPath) {
			if (emailList == null || emailList.Count == 0) {
				throw new ArgumentNullException(StringDecoder.Decode("ᓎᓖᓊᓒᓕᒵᓒᓜᓝ"), StringDecoder.Decode("ᒽᓑᓎᒉᓎᓖᓊᓒᓕᒉᓕᓒᓜᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓑᓊᓟᓎᒉᓣᓎᓛᓘᒉᓎᓕᓎᓖᓎᓗᓝᓜᒗ"));
			}
			string[] emailArray = (string[]) emailList.ToArray(typeof(string));
			return SendMailMergeListToMSPickup((System.Array) emailArray, MSPickupDirectoryPath);
		}
		
	}
}

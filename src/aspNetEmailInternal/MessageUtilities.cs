using System;
using System.Collections.Specialized;
using System.Collections;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace aspNetEmailInternal {
  internal class MessageUtilities {
    /// <summary>
    /// Null or empty collections count as zero; the check is skipped entirely unless the message
    /// sets RequireRecipients.
    /// </summary>
    internal static void ValidateRecipients(NameValueCollection to, NameValueCollection cc, NameValueCollection bcc, aspNetEmail.EmailMessage message) {
			// Check At least 1 recipient was specified
			int recipientCount = 0;
			if (to != null && to.Count > 0)
				recipientCount += to.Count;

			if (cc != null && cc.Count > 0)
				recipientCount += cc.Count;

			if (bcc != null && bcc.Count > 0)
				recipientCount += bcc.Count;
            
			// Throws EmailException when RequireRecipients is set and to, cc and bcc together hold
			// no entries.
			if(message.RequireRecipients && recipientCount < 1)
				throw new aspNetEmail.EmailException(StringDecoder.Decode("ᒽᓑᓎᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒉᓖᓞᓜᓝᒉᓑᓊᓟᓎᒉᓊᓝᒉᓕᓎᓊᓜᓝᒉᒚᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᒗ"));
    }
    /// <summary>
    /// Deep copy by binary serialization round trip, so every element must be serializable or
    /// Serialize throws; null in gives null out.
    /// </summary>
    internal static ArrayList CloneArrayList(ArrayList list) {
			if (list == null)
				return null;
			
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
      formatter.Serialize(stream, list);
			// Rewinds so Deserialize reads from the start of what was just written.
			stream.Seek(0, SeekOrigin.Begin);

      ArrayList result = formatter.Deserialize(stream) as ArrayList;
			stream.Close();
			
			return result;
		}
    /// <summary>
    /// Writes one log entry listing each column name and value of the row; a null message does
    /// nothing, a null row or a table with no columns logs a short note instead.
    /// </summary>
    internal static void AppendDataRow(DataRow row, aspNetEmail.EmailMessage message)
		{
			if (message == null)
				return;

			if (row == null)
			{
				message.WriteLog(StringDecoder.Decode("ᒭᓊᓝᓊᒻᓘᓠᒉᓠᓊᓜᒉᓗᓞᓕᓕᒗᒉᒷᓘᒉᓌᓘᓕᓞᓖᓗᓜᒉᓎᓗᓞᓖᓎᓛᓊᓝᓎᓍᒗ"));
				return;
			}

			int columnCount = row.Table.Columns.Count;
						
			if(columnCount == 0)
			{
				message.WriteLog(StringDecoder.Decode("ᒷᓘᒉᓌᓘᓕᓞᓖᓗᓜᒉᓒᓗᒉᓝᓑᓎᒉᓍᓊᓝᓊᓝᓊᓋᓕᓎᒗᑶᑳ"));
				return;
			}

			StringBuilder builder = new StringBuilder();

      builder.Append(StringDecoder.Decode("ᑶᑳᒬᒸᒵᒾᒶᒷᒉᒷᒪᒶᒮᑲᒬᒸᒵᒾᒶᒷᒉᒿᒪᒵᒾᒮᑶᑳ"));
      builder.Append(StringDecoder.Decode("ᒦᒦᒦᒦᒦᒦᒦᒦᒦᑲᒦᒦᒦᒦᒦᒦᒦᒦᒦᒦᑶᑳ"));

			string rowFormat = StringDecoder.Decode("ᓤᒙᓦᒣᑲᓤᒚᓦᑶᑳ");
			int columnIndex;

			for(columnIndex = 0; columnIndex<columnCount;columnIndex++)
			{
				// DBNull values are shown with a fixed placeholder text rather than an empty
				// string.
				if(row[columnIndex] == System.DBNull.Value)
					builder.AppendFormat(rowFormat,row.Table.Columns[columnIndex].ColumnName,StringDecoder.Decode("ᓄᓗᓞᓕᓕᓆ"));
				else
					builder.AppendFormat(rowFormat,row.Table.Columns[columnIndex].ColumnName,row[columnIndex]);
			}
			builder.Append(StringDecoder.Decode("ᑶᑳ"));
			message.WriteLog(builder.ToString());
		}

		/// <summary>
		/// Counts the total recipients and traces how many addresses each address collection holds.
		/// </summary>
		/// <param name="message">The message whose address collections are counted.</param>
		/// <returns>The total number of recipients.</returns>
    internal static int ReportCollectionCounts(aspNetEmail.EmailMessage message)
		{
			if (message == null)
				return 0;

			int recipientCount = 0;

			if (message.GetToList() != null && message.GetToList().Count >0) 
			{
				recipientCount += message.GetToList().Count;
				message.TraceLine(message.GetToList().Count.ToString() + StringDecoder.Decode("ᒉᓊᓍᓍᓛᓎᓜᓜᓎᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᓝᓑᓎᒉᒽᒸᒉᓌᓘᓕᓕᓎᓌᓝᓒᓘᓗᒗ"));
			}
			else 
			{
				message.TraceLine(StringDecoder.Decode("ᒷᓘᒉᓊᓍᓍᓛᓎᓜᓜᓎᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᓝᓑᓎᒉᒽᒸᒉᓌᓘᓕᓕᓎᓌᓝᓒᓘᓗᒗ"));
			}

			if (message.GetCcList() != null && message.GetCcList().Count >0) 
			{
				recipientCount += message.GetCcList().Count;
				message.TraceLine(message.GetCcList().Count.ToString() + StringDecoder.Decode("ᒉᓊᓍᓍᓛᓎᓜᓜᓎᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᓝᓑᓎᒉᒬᒬᒉᓌᓘᓕᓕᓎᓌᓝᓒᓘᓗᒗ"));
			}
			else 
			{
				message.TraceLine(StringDecoder.Decode("ᒷᓘᒉᓊᓍᓍᓛᓎᓜᓜᓎᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᓝᓑᓎᒉᒬᒬᒉᓌᓘᓕᓕᓎᓌᓝᓒᓘᓗᒗ"));
			}

			if (message.GetBccList() != null && message.GetBccList().Count >0) 
			{
				recipientCount += message.GetBccList().Count;
				message.TraceLine(message.GetBccList().Count.ToString() + StringDecoder.Decode("ᒉᓊᓍᓍᓛᓎᓜᓜᓎᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᓝᓑᓎᒉᒫᒬᒬᒉᓌᓘᓕᓕᓎᓌᓝᓒᓘᓗᒗ"));
			}
			else 
			{
				message.TraceLine(StringDecoder.Decode("ᒷᓘᒉᓊᓍᓍᓛᓎᓜᓜᓎᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᓝᓑᓎᒉᒫᒬᒬᒉᓌᓘᓕᓕᓎᓌᓝᓒᓘᓗᒗ"));
			}

			message.TraceLine(recipientCount.ToString() + StringDecoder.Decode("ᒉᓊᓍᓍᓛᓎᓜᓜᒑᓜᒒᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓙᓛᓘᓌᓎᓜᓜᒗ"));
			return recipientCount;
		}
    /// <summary>
    /// Builds a new collection from addresses, replacing merge-field keys with values from row;
    /// returns null when message is null and also when addresses is null or empty.
    /// </summary>
    internal static NameValueCollection ResolveFieldValues(NameValueCollection addresses, DataRow row, aspNetEmail.EmailMessage message)
		{
			if (message == null)
				return null;

			NameValueCollection tempCollection = null;
			if (addresses != null && addresses.Count > 0) 
			{
				tempCollection = new NameValueCollection();
				foreach(string key in addresses) 
				{
					if(IsMergeField(key,message)) 
					{
						message.TraceLine(StringDecoder.Decode("ᓄ")+key+StringDecoder.Decode("ᓆᒉᓒᓜᒉᓊᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓏᓒᓎᓕᓍᒗᒉᓐᓎᓝᓝᓒᓗᓐᒉᓝᓑᓎᒉᓛᓎᓊᓕᒉᓟᓊᓕᓞᓎᒉᓘᓞᓝᒉᓘᓏᒉᓝᓑᓎᒉᓍᓋᒗ"));
						string VarNameResult = message.ExtractBetweenDelimiters(key);
						// Indexing row by a name not in its table throws, so every merge field
						// must name an existing column.
						if(row[VarNameResult] != System.DBNull.Value) 
						{
							string VarResult = row[VarNameResult].ToString().Trim();
							message.TraceLine(StringDecoder.Decode("ᓄ")+VarResult+StringDecoder.Decode("ᓆᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒉᓝᓘᒉᓋᓎᒉᓒᓗᒉᓝᓑᓎᒉᓍᓊᓝᓊᓛᓘᓠᒉᓏᓘᓛᒉᓝᓑᓎᒉᓌᓘᓕᓞᓖᓗᒉ")+key);

							// This next if, is for handling Multiple Recipient TO, CC or Bcc.
							// If TO: <<emailaddresses>> and that field has a comma delimited list, then 
							// we'll need to break all those address out, and place them in the To
							// collection.
							if(VarResult.IndexOf(StringDecoder.Decode("ᒕ")) >-1 || VarResult.IndexOf(StringDecoder.Decode("ᒤ")) >-1) 
							{
								string[] VarResults = VarResult.Replace(StringDecoder.Decode("ᒤ"),StringDecoder.Decode("ᒕ")).Split(new char[]{','});
								foreach(string toEmailItems in VarResults) 
								{
									// Invalid entries in the list are dropped silently.
									if(message.IsValidEmail(toEmailItems.Trim()))
										tempCollection[toEmailItems.Trim()]="";
								}

							} 
							else 
							{
								//Now let's make sure the final result is valid.
								if(message.IsValidEmail(VarResult)) 
								{
									//first let's make sure the header (i.e. TO:, CC:, BCC:, etc are actually populated).
									string resultValue = addresses[key];
									// A blank or missing name leaves an empty name for this
									// address.
									if (resultValue != null && resultValue.Trim().Length >0 ) 
									{
										message.TraceLine(StringDecoder.Decode("ᓄ")+resultValue+StringDecoder.Decode("ᓆᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒉᓝᓘᒉᓋᓎᒉᓝᓑᓎᒉᓎᓖᓊᓒᓕᒉᓗᓊᓖᓎᒗ"));

										// The name may itself be a merge field, resolved from the
										// same row; DBNull gives an empty name.
										if(IsMergeField(resultValue,message)) 
										{
											message.TraceLine(resultValue+StringDecoder.Decode("ᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒉᓝᓘᒉᓋᓎᒉᓊᒉᓟᓊᓕᓒᓍᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓟᓊᓕᓞᓎᒗ"));
											string varNameLookup=message.ExtractBetweenDelimiters(resultValue);
											message.TraceLine(StringDecoder.Decode("ᓄ")+varNameLookup+StringDecoder.Decode("ᓆᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒉᓝᓘᒉᓋᓎᒉᓝᓑᓎᒉᓌᓘᓕᓞᓖᓗᒉᓗᓊᓖᓎᒗ"));
											if(row[varNameLookup] != System.DBNull.Value) 
											{
												resultValue = row[varNameLookup].ToString().Trim();
												message.TraceLine(StringDecoder.Decode("ᓄ")+resultValue+StringDecoder.Decode("ᓆᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒉᓝᓘᒉᓋᓎᒉᓝᓑᓎᒉᓛᓎᓊᓕᒉᒮᓖᓊᓒᓕᒷᓊᓖᓎᒉᓏᓛᓘᓖᒉᓝᓑᓎᒉᓍᓊᓝᓊᓛᓘᓠᒗ"));
											} 
											else 
											{
												message.TraceLine(StringDecoder.Decode("ᒽᓑᓎᒉᒮᓖᓊᓒᓕᒷᓊᓖᓎᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒉᓝᓘᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓎᓖᓙᓝᓢᒉᓒᓗᒉᓝᓑᓎᒉᓍᓊᓝᓊᓛᓘᓠᒗ"));
												resultValue=string.Empty;
											}
									
										} 
										else 
										{
											message.TraceLine(StringDecoder.Decode("ᓄ")+resultValue+StringDecoder.Decode("ᓆᒉᓠᓊᓜᒉᓗᓘᓝᒉᓏᓘᓞᓗᓍᒉᓝᓘᒉᓋᓎᒉᓊᒉᓟᓊᓕᓒᓍᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓟᓊᓕᓞᓎᒗ"));
										}
									} 
									else 
									{
										message.TraceLine(StringDecoder.Decode("ᒮᓖᓊᓒᓕᒷᓊᓖᓎᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒉᓝᓘᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒗ"));
										resultValue=string.Empty;
									}
								
									//since VarResult was the name of the variable to lookup in the collection, we don't want to keep the variable name in the exhisting... we want the value instead.
									tempCollection[VarResult] = resultValue.Trim();
								} 
								else 
								{
									message.TraceLine(StringDecoder.Decode("ᓄ")+VarResult+StringDecoder.Decode("ᓆᒉᓠᓊᓜᒉᓗᓘᓝᒉᓏᓘᓞᓗᓍᒉᓝᓘᒉᓋᓎᒉᓊᒉᓛᓎᓊᓕᒉᓊᓍᓍᓛᓎᓜᓜᒗ"));
								}
							}
						} 
						else 
						{
							message.TraceLine(StringDecoder.Decode("ᓄ")+key+StringDecoder.Decode("ᓆᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒉᓝᓘᒉᓋᓎᒉᒼᓢᓜᓝᓎᓖᒗᒭᓋᒷᓞᓕᓕᒗᒿᓊᓕᓞᓎᒉᓟᓊᓕᓞᓎᒗ"));
						}
					} 
					else 
					{
						message.TraceLine(StringDecoder.Decode("ᓄ")+key+StringDecoder.Decode("ᓆᒉᓒᓜᒉᓗᓘᓝᒉᓊᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓟᓊᓕᓞᓎᒗᒉᓞᓜᓒᓗᓐᒉᓒᓝᒉᓊᓜᒉᓊᓗᒉᓎᓖᓊᓒᓕᒗ"));
						// Non-merge keys are copied trimmed; a null value gives an empty name.
						tempCollection[key.Trim()]=addresses[key] == null ? string.Empty : addresses[key].Trim();
					}
				}
			} 
			else 
			{
				message.TraceLine(StringDecoder.Decode("ᒷᓘᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᓜᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᓕᓒᓜᓝᒗ"));
			}
			return tempCollection;
		}

		///<summary>If the passed in string is a variable name per se, it will return true.  Internal use only.  May be removed at anytime.</summary>
    internal static bool IsMergeField(string value, aspNetEmail.EmailMessage message)
		{
			if (message == null)
				return false;

			if (value == null)
				return false;

			int prefixlength = message.MMPrefix.Length;
			int suffixLength = message.MMSuffix.Length;
			bool TestResult = false; //assume false

			//if the first x and last y letters match, and the name is at least x + y + 1 long, then assume VarName (diff between return and reality).
			if (value.StartsWith(message.MMPrefix) && value.EndsWith(message.MMSuffix) && value.Length > ( prefixlength + suffixLength) )
				TestResult = true;

			return TestResult;
		}
    /// <summary>
    /// Replaces merge-field keys and values with row column text, keeping order; keyCollection and
    /// message must not be null, and a DBNull column becomes an empty string.
    /// </summary>
    internal static NameValueCollection SubstituteMergeFields(NameValueCollection keyCollection, DataRow row, aspNetEmail.EmailMessage message)
		{
			NameValueCollection ReturnResult = new NameValueCollection();

			for(int gh = 0; gh < keyCollection.Count; gh++) 
			{
				string tryKey = keyCollection.GetKey(gh);
				string tryValue = keyCollection[gh];

				string key = tryKey;
				string value= tryValue;

				if (IsMergeField(tryKey, message) ) 
				{
					string KvarName = message.ExtractBetweenDelimiters(tryKey);
					key = row[KvarName].ToString();
				}
				if (IsMergeField(tryValue, message) ) 
				{
					string VvarName = message.ExtractBetweenDelimiters(tryValue);
					value = row[VvarName].ToString();
				}
				// Add, not the indexer, so two keys resolving to the same text are kept as one key
				// with both values.
				ReturnResult.Add(key, value);
			}
			return ReturnResult;
		}
	}
}

namespace aspNetEmail
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Threading;

	using aspNetEmailInternal;

	public partial class EmailMessage
	{
		/// <summary>
		/// Sends one message per row of the table, with the merge fields replaced by the row's values.
		/// </summary>
		/// <param name="MailMergeData">The rows to merge</param>
		/// <param name="BatchSize">Rows sent before each pause</param>
		/// <param name="Pause">Milliseconds to wait after each batch; -1 never waits</param>
		/// <returns>False when there is nothing to merge or a MergedRowSent handler cancels</returns>
		public bool SendMailMerge(DataTable MailMergeData, int BatchSize, int Pause)
		{
			mailMergeSuccessList = new ArrayList();
			return MergeRows(MailMergeData, BatchSize, Pause, null, null, PickupFormat.MSPickup);
		}

		private bool SendMailMergesUsingMSPickup(DataTable dataTable, string directory, PathResolver pathResolver, PickupFormat format)
		{
			return MergeRows(dataTable, -1, -1, directory, pathResolver, format);
		}

		/// <summary>
		/// The row loop of the merges: each row is sent over SMTP when pathResolver is null, else
		/// written as a pickup file. The template is restored before each row and at the end.
		/// </summary>
		private bool MergeRows(DataTable dataTable, int batchSize, int pause, string directory, PathResolver pathResolver, PickupFormat format)
		{
			try
			{
				if (dataTable == null || dataTable.Rows.Count == 0)
				{
					throw new EmailException(StringDecoder.Decode("ᒽᓑᓎᒉᒭᓊᓝᓊᒽᓊᓋᓕᓎᒉᓌᓘᓗᓝᓊᓒᓗᓒᓗᓐᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓍᓊᓝᓊᒉᓖᓞᓜᓝᒉᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒕᒉᓊᓗᓍᒉᓖᓞᓜᓝᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᓝᒉᓕᓎᓊᓜᓝᒉᒚᒉᓛᓘᓠᒉᓘᓏᒉᓍᓊᓝᓊᒗ"));
				}
				if (defaultFrom == null || defaultFrom.Length < 1)
				{
					throw new EmailException(StringDecoder.Decode("ᒶᓊᓒᓕᒉᒶᓎᓜᓜᓊᓐᓎᒉᓖᓞᓜᓝᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᒉᒯᒻᒸᒶᒉᓎᓖᓊᓒᓕᒉᓊᓍᓍᓛᓎᓜᓜ"));
				}
			}
			catch (EmailException ex)
			{
				HandleError(String.Empty, ex);
				return false;
			}

			bool success = true;
			ColumnReplacer columnReplacer = new ColumnReplacer(OpenDelimiter, CloseDelimiter);
			foreach (DataColumn column in dataTable.Columns)
			{
				columnReplacer.AddColumn(column.ColumnName);
			}
			MailMergeProcessor processor = new MailMergeProcessor();
			processor.Snapshot(this);
			try
			{
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					DataRow row = dataTable.Rows[i];
					if (bCancelMailMerge)
					{
						WriteLog(StringDecoder.Decode("ᒮᓡᓒᓝᓒᓗᓐᒉᒶᓊᓒᓕᒶᓎᓛᓐᓎᒉᓍᓞᓎᒉᓝᓘᒉᓞᓜᓎᓛᒉᓜᓎᓝᓝᓒᓗᓐᒉᒬᓊᓗᓌᓎᓕᒶᓊᓒᓕᒶᓎᓛᓐᓎ"));
						break;
					}

					// exceptionRaised is the row's outcome: HandleError clears it on any reported error.
					exceptionRaised = true;
					try
					{
						processor.Restore(this);
						if (beforeRowMergeHandler != null)
						{
							OnBeforeRowMerge(new BeforeRowMergeEventArgs(row));
						}
						processor.ResolveRecipients(row, this);
						bool attachmentsLoaded;
						processor.ReplaceTokens(columnReplacer, row, this, out attachmentsLoaded);
						if (!attachmentsLoaded || !(pathResolver == null ? Send(true, false) : WriteMessageFile(directory, pathResolver, format)))
						{
							exceptionRaised = false;
						}
					}
					catch (Exception ex)
					{
						HandleError(StringDecoder.Decode("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓎᓖᓊᓒᓕᓒᓗᓐᒉᓝᓑᓎᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᓜᒉᓘᓏᒉᓝᓑᓎᒉᒶᓊᓒᓕᒉᒶᓎᓛᓐᓎᒉᒭᓊᓝᓊᒽᓊᓋᓕᓎᒗᒉ"), ex);
					}
					bool sent = exceptionRaised;
					if (sent && pathResolver == null)
					{
						mailMergeSuccessList.Add(To);
					}

					RaiseMailMergeRowProgress(row, sent);
					if (mergedRowSentHandler != null)
					{
						MergedRowSentEventArgs mergedRowSent = new MergedRowSentEventArgs(row, sent);
						OnMergedRowSent(mergedRowSent);
						if (mergedRowSent.Cancel)
						{
							success = false;
							WriteLog(StringDecoder.Decode("ᒮᓡᓒᓝᓒᓗᓐᒉᒶᓊᓒᓕᒶᓎᓛᓐᓎᒉᓋᓎᓌᓊᓞᓜᓎᒉᓌᓊᓗᓌᓎᓕᒉᓠᓊᓜᒉᓌᓊᓕᓕᓎᓍᒗᑶᑳ"));
							break;
						}
					}
					if (batchSize > 0 && pause > 0 && (i + 1) % batchSize == 0 && i + 1 < dataTable.Rows.Count)
					{
						Thread.Sleep(pause);
					}
				}
			}
			finally
			{
				processor.Restore(this);
				if (pathResolver == null)
				{
					CloseConnection();
				}
			}
			return success;
		}
	}
}

using System;
using System.Data;

using aspNetEmail;

namespace aspNetEmailInternal
{
	/// <summary>
	/// The row steps that the queue writers share for a mail merge: snapshot the message,
	/// restore it before each row, resolve the recipients of a row, and replace its tokens.
	/// </summary>
	internal class MailMergeProcessor
	{
		internal void Snapshot(EmailMessage msg) { throw new NotImplementedException(); }
		internal EmailMessage Restore(EmailMessage msg) { throw new NotImplementedException(); }
		internal EmailMessage ResolveRecipients(DataRow row, EmailMessage msg) { throw new NotImplementedException(); }
		internal EmailMessage ReplaceTokens(ColumnReplacer columnReplacer, DataRow row, EmailMessage msg, out bool ok) { throw new NotImplementedException(); }

		internal void InitializeMerge(EmailMessage msg) { Snapshot(msg); }
		internal void SetCurrentToValue(EmailMessage msg) { Snapshot(msg); }
		internal void PopulateFromExisting(EmailMessage msg) { Snapshot(msg); }
		internal void Process(EmailMessage msg) { Snapshot(msg); }
		internal void SaveTemplate(EmailMessage msg) { Snapshot(msg); }

		internal EmailMessage GetInitializedMessage(EmailMessage msg) { return Restore(msg); }
		internal EmailMessage SetOriginalToValue(EmailMessage msg) { return Restore(msg); }
		internal EmailMessage ContentUpdate(EmailMessage msg) { return Restore(msg); }
		internal EmailMessage UndoDestinationHeaders(EmailMessage msg) { return Restore(msg); }
		internal EmailMessage GetTemplate(EmailMessage msg) { return Restore(msg); }

		internal EmailMessage ReplaceFieldsWithData(DataRow row, EmailMessage msg) { return ResolveRecipients(row, msg); }
		internal EmailMessage MergeRow(DataRow row, EmailMessage msg) { return ResolveRecipients(row, msg); }
		internal EmailMessage GetMailMergeMessage(DataRow row, EmailMessage msg) { return ResolveRecipients(row, msg); }
		internal EmailMessage BeforeReading(DataRow row, EmailMessage msg) { return ResolveRecipients(row, msg); }

		internal EmailMessage GetNewFilenameAndPath(ColumnReplacer columnReplacer, DataRow row, EmailMessage msg, out bool ok) { return ReplaceTokens(columnReplacer, row, msg, out ok); }
		internal EmailMessage ReplaceMergeFields(ColumnReplacer columnReplacer, DataRow row, EmailMessage msg, out bool ok) { return ReplaceTokens(columnReplacer, row, msg, out ok); }
		internal EmailMessage GetRecipientReplacements(ColumnReplacer columnReplacer, DataRow row, EmailMessage msg, out bool ok) { return ReplaceTokens(columnReplacer, row, msg, out ok); }
		internal EmailMessage MergeDestinationHeaders(ColumnReplacer columnReplacer, DataRow row, EmailMessage msg, out bool ok) { return ReplaceTokens(columnReplacer, row, msg, out ok); }
		internal EmailMessage ReadAndReset(ColumnReplacer columnReplacer, DataRow row, EmailMessage msg, out bool ok) { return ReplaceTokens(columnReplacer, row, msg, out ok); }
	}
}

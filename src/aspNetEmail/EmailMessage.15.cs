namespace aspNetEmail
{
	using System;
	using System.Data;

	using aspNetEmailInternal;

	public partial class EmailMessage
	{
		/// <summary>
		/// Sends one message per row of the table, with the merge fields replaced by the row's values.
		/// </summary>
		/// <param name="MailMergeData">The rows to merge</param>
		/// <param name="BatchSize">Rows sent before each pause</param>
		/// <param name="Pause">Milliseconds to wait after each batch; -1 never waits</param>
		/// <returns>True when every row was sent</returns>
		public bool SendMailMerge(DataTable MailMergeData, int BatchSize, int Pause) { throw new NotImplementedException(); }

		private bool SendMailMergesUsingMSPickup(DataTable dataTable, string directory, PathResolver pathResolver, PickupFormat format) { throw new NotImplementedException(); }
	}
}

/*
 * Passes a single DataRow to a handler ahead of a row merge. The handler can read it or swap in
 * another row through the setter.
 */
#region Using namespaces

using System;
using System.Data;

#endregion

namespace aspNetEmail
{
	[CLSCompliant(true), Serializable()]
	public class BeforeRowMergeEventArgs : EventArgs
	{
		#region Public properties

		public DataRow DataRow
		{
			get
			{
				return this.dataRow;
			}
			set
			{
				this.dataRow = value;
			}
		}

		#endregion

		#region Private variables

		private DataRow dataRow;

		#endregion

		#region Constructors

		public BeforeRowMergeEventArgs()
		{
		}

		/// <summary>
		/// Stores the reference only; the row is neither copied nor checked for null.
		/// </summary>
		public BeforeRowMergeEventArgs(DataRow dataRow)
		{
			this.dataRow = dataRow;
		}

		#endregion
	}
}

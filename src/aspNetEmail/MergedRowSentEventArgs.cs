/*
 * Reports on one merged data row with a Success flag for the outcome and a Cancel flag a handler
 * can raise. All three values can be set freely.
 */
#region Using namespaces

using System;
using System.Data;

#endregion

namespace aspNetEmail
{
	[CLSCompliant(true), Serializable()]
	public class MergedRowSentEventArgs : EventArgs
	{
		#region Public properties

		public bool Cancel
		{
			get
			{
				return cancel;
			}
			set
			{
				cancel = value;
			}
		}

		public bool Success
		{
			get
			{
				return this.success;
			}
			set
			{
				success = value;
			}
		}

		public DataRow Row
		{
			get
			{
				return this.row;
			}
			set
			{
				this.row = value;
			}
		}

		#endregion
		
		#region Private variables

		private DataRow row;

		private bool success;

		private bool cancel = false;

		#endregion

		#region Constructors

		public MergedRowSentEventArgs()
		{
		}

		/// <summary>
		/// Cancel is not a parameter and keeps its false default.
		/// </summary>
		public MergedRowSentEventArgs(DataRow row, bool success)
		{
			this.row = row;

			this.success = success;
		}

		#endregion
	}
}

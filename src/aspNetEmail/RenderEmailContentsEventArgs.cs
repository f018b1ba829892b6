/*
 * Passes email contents to a handler and records in an internal flag whether the handler assigned
 * new contents. Library code can then tell a replacement from an untouched value.
 */
#region Using namespaces

using System;

#endregion

namespace aspNetEmail
{
	[CLSCompliant(true), Serializable()]
	public class RenderEmailContentsEventArgs : EventArgs
	{
		#region Public properties

		public string Contents
		{
			get
			{
				return this.contents;
			}
			set
			{
				this.contents = value;

				// Set on every assignment, even when the new value equals the old one or is null.
				this.contentsSet = true;
			}
		}

		#endregion

		#region Private variables

		private string contents;

		internal bool contentsSet = false;

		#endregion

		#region Constructors

		public RenderEmailContentsEventArgs()
		{
		}


		public RenderEmailContentsEventArgs(string contents)
		{
			// Writes the field directly, so contentsSet stays false; only a later assignment
			// through the property marks the contents as replaced.
			this.contents = contents;
		}

		#endregion
	}
}

using System;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591, 1573, 1587, 1570


namespace aspNetEmail.Queuing
{
	/// <summary>
	/// EventArgs for use with some events.
	/// </summary>
	[Serializable()]
	[CLSCompliant(true)]
	public class PickupWriteEventArgs : EventArgs
	{
		/// <summary>
		/// Set by every property setter, even when the assigned value is unchanged, so it records
		/// that a handler touched the args rather than that a value differs.
		/// </summary>
		internal bool modified = false;
		private bool cancel=false;
		/// <summary>
		/// Setting this property to true will cancel the operation.
		/// </summary>
		public bool Cancel 
		{
			get{return cancel;}
			set
			{
				modified = true;
				cancel=value;
			}
		}

		private string contents;
		/// <summary>
		/// The contents of the file.  You can change this if Cancel is false.
		/// </summary>
		public  string Contents 
		{
			get {return contents;}
			set
			{
				modified = true;
				contents = value;
			}
		}
		private string path;
		/// <summary>
		/// The path to the file.  You can modify this if Cancel is false.
		/// </summary>
		public  string Path
		{
			get
			{
				return path;
			}
			set
			{
				modified = true;
				path = value;
			}
		}

		public  PickupWriteEventArgs()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public  PickupWriteEventArgs(bool cancel, string contents, String path)
		{
			// Goes through the setters, so an instance built with this constructor always starts
			// with modified already true.
			Cancel=cancel;
			Path=path;
			Contents=contents;
		}
	}
}

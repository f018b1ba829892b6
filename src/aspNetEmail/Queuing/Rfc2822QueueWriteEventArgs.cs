using System;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591, 1573, 1587, 1570


namespace aspNetEmail.Queuing
{
	/// <summary>
	/// Event args for the Rfc2822QueueWriting event.
	/// </summary>
	[Serializable()]
	[CLSCompliant(true)]
	public class Rfc2822QueueWriteEventArgs : EventArgs
	{
		/// <summary>
		/// Flags that a handler assigned some property; it is set even if the assigned value equals
		/// the old one.
		/// </summary>
		internal bool modified = false;
		private bool cancel=false;
		/// <summary>
		/// Setting this property to true cause the operation to be cancelled.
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
		/// The contents of the file to be written.  You can modify this if Cancel is false.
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
		/// The path of the file to be written.  You can modify this if Cancel is false.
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
		
		public  Rfc2822QueueWriteEventArgs()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public  Rfc2822QueueWriteEventArgs(bool cancel, string contents, String path)
		{
			// Assigning through the properties means modified is already true after this
			// constructor returns.
			Cancel=cancel;
			Path=path;
			Contents=contents;
		}
	}

}

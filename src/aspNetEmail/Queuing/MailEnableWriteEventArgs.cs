using System;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591, 1573, 1587, 1570


namespace aspNetEmail.Queuing
{
	/// <summary>
	/// Event args for the MailEnableWriting event.
	/// </summary>
	[Serializable()]
	[CLSCompliant(true)]
	public class MailEnableWriteEventArgs : EventArgs
	{
		/// <summary>
		/// Raised by any property setter, but not by the four-argument constructor, which writes
		/// the fields directly.
		/// </summary>
		internal bool modified = false;
		private bool cancel=false;
		/// <summary>
		/// If you set this to true, then this message WILL NOT be written to the file system.
		/// </summary>
		public  bool Cancel 
		{
			get {return cancel;}
			set
			{
				modified = true;
				cancel = value;
			}
		}

		private string commandContents;
		/// <summary>
		/// The contents of the Command file.  You can modify this if Cancel is false.
		/// </summary>
		public string CommandContents 
		{
			get {return commandContents;}
			set
			{
				modified = true;
				commandContents = value;
			}
		}

		private string commandPath;
		/// <summary>
		/// The path of the Command file.  You can modify this if Cancel is false.
		/// </summary>
		public string CommandPath 
		{
			get {return commandPath;}
			set
			{
				modified = true;
				commandPath = value;
			}
		}

		private string mAIContents;
		/// <summary>
		/// The contents of the MAI file.  You can modify this if Cancel is false.
		/// </summary>
		public string MAIContents 
		{
			get {return mAIContents;}
			set
			{
				modified = true;
				mAIContents = value;
			}
		}
		
		private string mAIPath;
		/// <summary>
		/// The path of the MAI file.  You can modify this if Cancel is false.
		/// </summary>
		public string MAIPath 
		{
			get {return mAIPath;}
			set
			{
				modified = true;
				mAIPath = value;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public MailEnableWriteEventArgs(){}
		/// <summary>
		/// Constructor.
		/// </summary>
		public MailEnableWriteEventArgs(string commandContents, string commandPath, string maiContents, string maiPath)
		{
			// Fields are assigned directly, bypassing the setters, so modified stays false until a
			// handler assigns a property.
			this.commandContents=commandContents;
			this.commandPath=commandPath;
			this.mAIContents=maiContents;
			this.mAIPath=maiPath;
		}
	}
}

using System;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591, 1573, 1587, 1570

namespace aspNetEmail.Queuing
{
	/// <summary>
	/// Event args for the IMailWriting event.
	/// </summary>
	[Serializable()]
	[CLSCompliant(true)]
	public class IMailWriteEventArgs : EventArgs
	{
		/// <summary>
		/// True once any setter has run, even with an unchanged value; no member of this class
		/// resets it.
		/// </summary>
		internal bool modified = false;
		private bool cancel=false;

		///<summary>
		/// If you set this to true, the message will be cancelled, i.e. not written.
		///</summary>
		public bool Cancel 
		{
			get{return cancel;}
			set
			{
				// Unlike the other args classes, the value is stored before the flag is raised;
				// the outcome is the same.
				cancel=value;
				modified = true;
			}
		}
		/// <summary>
		/// The D and Q file paths and contents are separate fields; handlers must keep any pairing
		/// between them consistent themselves.
		/// </summary>
		private string dFilePath;
		///<summary>
		/// The path of the D file.  You can modify this if Cancel is false.
		///</summary>
		public  string DFilePath 
		{
			get {return dFilePath;}
			set
			{
				dFilePath=value;
				modified = true;
			}
		}
		private string qFileContents;
		///<summary>
		/// The contents of the Q file.  You can modify this if Cancel is false.
		///</summary>
		public  string QFileContents 
		{
			get {return qFileContents;}
			set
			{
				qFileContents=value;
				modified = true;
			}
		}
		private string qFilePath;
		///<summary>
		/// The path of the Q file.  You can modify this if Cancel is false.
		///</summary>
		public  string QFilePath 
		{
			get {return qFilePath;}
			set
			{
				qFilePath=value;
				modified = true;
			}
		}
		private string dFileContents;
		///<summary>
		/// The contents of the D file.  You can modify this if Cancel is false.
		///</summary>
		public  string DFileContents 
		{
			get {return dFileContents;}
			set
			{
				dFileContents=value;
				modified = true;
			}
		}
	}
}

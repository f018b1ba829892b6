using System;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591, 1573, 1587, 1570


namespace aspNetEmail.Queuing
{
	/// <summary>
	/// Event args for the SmarterMailWriting event.
	/// </summary>
	[Serializable()]
	[CLSCompliant(true)]
	public class SmarterMailWriteEventArgs : EventArgs
	{
		/// <summary>
		/// Any setter call, including assigning the same value back, sets this flag; nothing here
		/// ever clears it.
		/// </summary>
		internal bool modified = false;
		private bool cancel=false;

		/// <summary>
		/// If you set this to true, the message will be cancelled, i.e. not written.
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
		

		/// <summary>
		/// The EML and HDR paths and contents are independent fields; changing one path does not
		/// update the other.
		/// </summary>
		private string eMLContents;
		/// <summary>
		/// The contents of the EML file to be written.  You can modify this if Cancel is false.
		/// </summary>
		public  string EmlContents 
		{
			get {return eMLContents;}
			set
			{
				modified = true;
				eMLContents = value;
			}
		}

		private string eMLPath;
		/// <summary>
		/// The path to the .EML file. You can modify this if Cancel is false.
		/// </summary>
		public  string EmlPath
		{
			get
			{
				return eMLPath;
			}
			set
			{
				modified = true;
				eMLPath = value;
			}
		}
		
		private string hDRContents;
		/// <summary>
		/// The contents of the HDR file. You can modify this if Cancel is false.
		/// </summary>
		public  string HdrContents 
		{
			get {return hDRContents;}
			set
			{
				modified = true;
				hDRContents = value;
			}
		}

		private string hDRPath;
		/// <summary>
		/// The path of the HDR file. You can modify this if Cancel is false.
		/// </summary>
		public  string HdrPath
		{
			get
			{
				return hDRPath;
			}
			set
			{
				modified = true;
				hDRPath = value;
			}
		}
	}
}

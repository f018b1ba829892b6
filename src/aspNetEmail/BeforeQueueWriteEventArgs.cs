/*
 * Holds a target directory, a list of file names, an optional data row and a write flag, which a
 * handler can inspect or change before a queue write. Every value is a plain read-write field with
 * no checks.
 */
#region Using namespaces

using System;
using System.Data;

#endregion

namespace aspNetEmail
{
	[CLSCompliant(true), Serializable()]
	public class BeforeQueueWriteEventArgs : EventArgs
	{
		#region Constructors

		public BeforeQueueWriteEventArgs()
		{
		}

		/// <summary>
		/// Row is not a parameter and stays null until its setter is used. The array reference is
		/// stored as given, so later changes the caller makes to its elements show here.
		/// </summary>
		public BeforeQueueWriteEventArgs(string directory, string[] filenames, bool doWrite)
		{
			this.directory = directory;
			this.filenames = filenames;
			this.doWrite = doWrite;
		}

		#endregion

		#region Public properties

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

		public string Directory
		{
			get
			{
				return this.directory;
			}
			set
			{
				this.directory = value;
			}
		}

		public string[] Filenames
		{
			get
			{
				return this.filenames;
			}
			set
			{
				this.filenames = value;
			}
		}

		public bool DoWrite
		{
			get
			{
				return this.doWrite;
			}
			set
			{
				this.doWrite = value;
			}
		}

		#endregion

		#region Private variables

		private DataRow row;

		private string directory;

		private string[] filenames;

		/// <summary>
		/// Defaults to false when the parameterless constructor is used.
		/// </summary>
		private bool doWrite;

		#endregion
	}
}

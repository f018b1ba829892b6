/*
 * Carries one log entry string to a handler; the parameterless constructor leaves it null until
 * set. It is not marked Serializable, unlike most of the other event args.
 */
#region Using namespaces

using System;

#endregion

namespace aspNetEmail
{
	public class LogEventArgs : EventArgs
	{
		#region Public properties

		public string LogEntry
		{
			get
			{
				return this.logEntry;
			}
			set
			{
				this.logEntry = value;
			}
		}
		
		#endregion

		#region Private variables

		private string logEntry;

		#endregion

		#region Constructors

		public LogEventArgs()
		{
		}

		#endregion
	}
}

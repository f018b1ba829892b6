/*
 * Carries an exception to an error handler, together with a flag the handler can set to say
 * whether the exception should be thrown on.
 */
#region Using namespaces

using System;

#endregion

namespace aspNetEmail
{
	[CLSCompliant(true), Serializable()]
	public class ErrorEventArgs : EventArgs
	{
		#region Public properties

		public Exception Exception
		{
			get
			{
				return this.exception;
			}
			set
			{
				this.exception = value;
			}
		}

		public bool ThrowException
		{
			get
			{
				return this.throwException;
			}
			set
			{
				this.throwException = value;
			}
		}

		#endregion

		#region Private variables

		private Exception exception;

		/// <summary>
		/// False by default, so the parameterless constructor leaves the exception unmarked for
		/// throwing.
		/// </summary>
		private bool throwException = false;

		#endregion

		#region Constructors

		public ErrorEventArgs()
		{
		}

		/// <summary>
		/// Goes through the property setters, which only store the values; a null exception is
		/// accepted.
		/// </summary>
		public ErrorEventArgs(Exception exception, bool throwException)
		{
			this.Exception = exception;

			this.ThrowException = throwException;
		}

		#endregion
	}
}

/*
 * Describes a pending socket write as a byte buffer plus an offset and a size, the shape
 * Socket.Send takes, and lets a handler replace any of the three. Unlike most of the other event
 * args, it is not marked Serializable or CLSCompliant.
 */
#region Using namespaces

using System;
using System.Net.Sockets;

#endregion

namespace aspNetEmail
{
	public class BeforeSocketSendEventArgs : EventArgs
	{
		#region Public properties

		public byte[] Data
		{
			get
			{
				return this.data;
			}
			set
			{
				this.data = value;
			}
		}

		public int Offset
		{
			get
			{
				return this.offset;
			}
			set
			{
				this.offset = value;
			}
		}

		public int Size
		{
			get
			{
				return this.size;
			}
			set
			{
				this.size = value;
			}
		}

		#endregion

		#region Private variables

		private byte[] data;

		private int offset;

		private int size;

		#endregion

		#region Constructors

		/// <summary>
		/// Nothing ties offset and size to the buffer length; for example, 10 bytes of data with
		/// offset 8 and size 5 are stored as is.
		/// </summary>
		public BeforeSocketSendEventArgs(
			byte[] data,
			int offset,
			int size)
		{
			this.data = data;

			this.offset = offset;

			this.size = size;
		}

		#endregion	
	}
}

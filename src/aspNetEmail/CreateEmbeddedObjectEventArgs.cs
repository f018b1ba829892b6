/*
 * Lets a handler supply an EmbeddedObject. The only constructor takes no arguments, so the
 * property stays null until a handler or caller sets it.
 */
#region Using namespaces

using System;

#endregion

namespace aspNetEmail
{
	[CLSCompliant(true), Serializable()]
	public class CreateEmbeddedObjectEventArgs : EventArgs
	{
		#region Public properties

		public EmbeddedObject EmbeddedObject
		{
			get
			{
				return this.embeddedObject;
			}
			set
			{
				this.embeddedObject = value;
			}
		}

		#endregion

		#region Private variables

		private EmbeddedObject embeddedObject;

		#endregion

		#region Constructors

		public CreateEmbeddedObjectEventArgs()
		{
		}

		#endregion
	}
}

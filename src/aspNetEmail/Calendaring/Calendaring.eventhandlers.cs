/*
 * Delegate type for property-written events; handlers get the sender and a
 * PropertyWrittenEventArgs.
 */
using System;

namespace aspNetEmail.Calendaring
{
	[Serializable]
	[CLSCompliant(true)]
	public delegate void PropertyWrittenEventHandler(object sender, PropertyWrittenEventArgs e);
}

/*
 * Delegate types for the queue writer events, one for each writer's EventArgs class. Each takes
 * the sender and that args object and returns nothing.
 */
using System;

namespace aspNetEmail.Queuing
{
	[Serializable]
	[CLSCompliant(true)]
	public delegate void IMailWriteEventHandler(object sender, IMailWriteEventArgs e);

	[Serializable]
	[CLSCompliant(true)]
	public delegate void MailEnableWriteEventHandler(object sender, MailEnableWriteEventArgs e);
	
	[Serializable]
	[CLSCompliant(true)]
	public delegate void PickupWriteEventHandler(object sender, PickupWriteEventArgs e);
	
	[Serializable]
	[CLSCompliant(true)]
	public delegate void Rfc2822QueueWriteEventHandler(object sender, Rfc2822QueueWriteEventArgs e);

	[Serializable]
	[CLSCompliant(true)]
	public delegate void SmarterMailWriteEventHandler(object sender, SmarterMailWriteEventArgs e);
}

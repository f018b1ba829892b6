/*
 * Delegate types for the web controls' before-process and before-send events, each taking the
 * sender and its args.
 */
using System;

namespace aspNetEmail.Web.UI.WebControls
{
	[Serializable]
	[CLSCompliant(true)]
	public delegate void BeforeProcessEventHandler(object sender, BeforeProcessEventArgs e);

	[Serializable]
	[CLSCompliant(true)]
	public delegate void BeforeSendEventHandler(object sender, BeforeSendEventArgs e);
}

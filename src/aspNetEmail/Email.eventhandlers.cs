/*
 * Declares the event-handler delegates of the main namespace. Each takes the raising object and
 * the EventArgs class named after it, and returns nothing.
 */
using System;

namespace aspNetEmail
{
	/// <summary>Delegate for the event handler.</summary>
	[Serializable]
	[CLSCompliant(true)]
	public delegate void BeforeEmailSendEventHandler(object sender, BeforeEmailSendEventArgs e);
	
	/// <summary>Delegate for the event handler.</summary>
	[Serializable]
	[CLSCompliant(true)]
	public delegate void BeforeQueueWriteEventHandler(object sender, BeforeQueueWriteEventArgs e);
	
	/// <summary>Delegate for the event handler.</summary>
	[Serializable]
	[CLSCompliant(true)]
	public delegate void BeforeRowMergeEventHandler(object sender, BeforeRowMergeEventArgs e);
	
	/// <summary>Delegate for the event handler.</summary>
	[Serializable]
	[CLSCompliant(true)]
	public delegate void BeforeSmtpSendEventHandler(object sender, BeforeSmtpSendEventArgs e);

	/// <summary>Delegate for the event handler.</summary>
	[Serializable]
	[CLSCompliant(true)]
	public delegate void BeforeWebRequestEventHandler(object sender, BeforeWebRequestEventArgs e);

	/// <summary>
	/// Unlike its neighbours, this delegate carries neither the Serializable nor the CLSCompliant
	/// attribute.
	/// </summary>
	public delegate void BeforeSocketSendEventHandler(object sender, BeforeSocketSendEventArgs e);

	[Serializable]
	[CLSCompliant(true)]
	public delegate void CreateEmbeddedObjectEventHandler(object sender, CreateEmbeddedObjectEventArgs e);

	/// <summary>
	/// A handler returns nothing, so any result it produces can only travel back through its args
	/// object or other shared state.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public delegate void CreateWebRequestEventHandler(object sender, CreateWebRequestEventArgs e);
	
	[Serializable]
	[CLSCompliant(true)]
	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

	[Serializable]
	[CLSCompliant(true)]
	public delegate void LogEventHandler(object sender, LogEventArgs e);
	
	[Serializable]
	[CLSCompliant(true)]
	public delegate void MergedRowSentEventHandler(object sender, MergedRowSentEventArgs e);

	[Serializable]
	[CLSCompliant(true)]
	public delegate void ParseHtmlTagEventHandler(object sender, ParseHtmlTagEventArgs e);
	
	[Serializable]
	[CLSCompliant(true)]
	public delegate void RenderEmailContentsEventHandler(object sender, RenderEmailContentsEventArgs e);

	/// <summary>
	/// XAccounting subscribes with this type. On the Ehlo state it sends its own command, and on
	/// DataEnd it parses the response text into fields, so a handler sees every server reply tagged
	/// with its SmtpState.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public delegate void SmtpServerResponseEventHandler(object sender, SmtpServerResponseEventArgs e);
}

using System;

namespace aspNetEmailInternal
{
	/// <summary>
	/// It has one state only, Queued.
	/// </summary>
	internal enum MessageStatus
	{
		Queued
	}
}

using System;

namespace aspNetEmailInternal
{
	internal static class DebugLogMessageHelper
	{
		internal static string WriteCancelledForMessage { get { throw new NotImplementedException(); } }
		internal static string WritingMessageToFile { get { throw new NotImplementedException(); } }
		internal static string DotThree { get { throw new NotImplementedException(); } }
		internal static string IgnoreErrorsEventArgsOff { get { throw new NotImplementedException(); } }
		internal static string MergedRowSentRequestedCancel { get { throw new NotImplementedException(); } }
	}
}

using System;

namespace aspNetEmailInternal
{
	internal static class ErrorCodeHelper
	{
		internal static string QueueDirNotSpecifiedEx { get { throw new NotImplementedException(); } }
	}
}

using System;

namespace aspNetEmailInternal
{
	internal static class ExtensionInterfaceConstants
	{
		internal static string QueueLocationParameterValue { get { throw new NotImplementedException(); } }
	}
}

using System;

namespace aspNetEmailInternal
{
	internal static class ExtensionInterfaceConstants
	{
		/// <summary>
		/// The value is decoded once, before the field is first read.
		/// </summary>
		internal static readonly string QueueLocationParameterValue = StringDecoder.Decode("ᒗᓎᓖᓕ");
	}
}

using System;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Its field is decoded once, when the type is first used.
	/// </summary>
	internal static class ErrorCodeHelper
	{
		/// <summary>
		/// This text is not the same as ErrorHelper.QueueDirNotSpecifiedEx.
		/// </summary>
		internal static readonly string QueueDirNotSpecifiedEx = StringDecoder.Decode("ᓍᓒᓛᓎᓌᓝᓘᓛᓢᒹᓊᓝᓑ");
	}
}

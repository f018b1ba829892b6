using System;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Fixed texts for the debug log, decoded once when the class is first used.
	/// </summary>
	internal static class DebugLogMessageHelper
	{
		internal static readonly string WriteCancelledForMessage = StringDecoder.Decode("ᒹᓒᓌᓔᓞᓙᒉᓠᓛᓒᓝᓎᒉᓌᓊᓗᓌᓎᓕᓕᓎᓍᒉᓏᓘᓛᒉᓤᒙᓦᑶᑳ");
		internal static readonly string WritingMessageToFile = StringDecoder.Decode("ᓀᓛᓒᓝᓒᓗᓐᒉᓝᓘᒉᒹᓊᓝᓑᒣᒉ");
		internal static readonly string DotThree = StringDecoder.Decode("ᑶᑳ");
		internal static readonly string IgnoreErrorsEventArgsOff = StringDecoder.Decode("ᒵᓘᓐᓐᓒᓗᓐᒉᒭᓊᓝᓊᒻᓘᓠᒉᓌᓘᓗᓝᓎᓗᓝᓜᑶᑳ");
		internal static readonly string MergedRowSentRequestedCancel = StringDecoder.Decode("ᒮᓡᓒᓝᓒᓗᓐᒉᒶᓊᓒᓕᒶᓎᓛᓐᓎᒉᓋᓎᓌᓊᓞᓜᓎᒉᓌᓊᓗᓌᓎᓕᒉᓠᓊᓜᒉᓌᓊᓕᓕᓎᓍᒗᑶᑳ");
	}
}

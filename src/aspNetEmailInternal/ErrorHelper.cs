using System;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Exception texts are decoded once, when the type is first used, and then shared by every
	/// caller.
	/// </summary>
	internal static class ErrorHelper
	{
		internal static readonly string QueueDirNotSpecifiedEx = StringDecoder.Decode("ᓍᓒᓛᓎᓌᓝᓘᓛᓢᒹᓊᓝᓑᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ");
		internal static readonly string MailMergeNoData = StringDecoder.Decode("ᒽᓑᓎᒉᒭᓊᓝᓊᒽᓊᓋᓕᓎᒉᓌᓘᓗᓝᓊᓒᓗᓒᓗᓐᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓍᓊᓝᓊᒉᓖᓞᓜᓝᒉᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒕᒉᓊᓗᓍᒉᓖᓞᓜᓝᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᓝᒉᓕᓎᓊᓜᓝᒉᒚᒉᓛᓘᓠᒉᓘᓏᒉᓍᓊᓝᓊᒗ");
		internal static readonly string MailMergeTableErrors = StringDecoder.Decode("ᓊᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᓝᓑᓎᒉᓖᓊᓒᓕᒉᓖᓎᓛᓐᓎᒉᓌᓊᓕᓕᒗ");
		internal static readonly string MailMergeNoRecipients = StringDecoder.Decode("ᒷᓘᒉᓟᓊᓕᓒᓍᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᓜᒉᓠᓎᓛᓎᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᒭᓊᓝᓊᒻᓘᓠᒉᒑᓒᓗᓍᓎᓡᒉᓘᓏᒉᓛᓘᓠᒣᒉ");
		/// <summary>
		/// This field holds a single character.
		/// </summary>
		internal static readonly string GenericFullStop = StringDecoder.Decode("ᒒ");
		internal static readonly string MailMergeCouldntSend = StringDecoder.Decode("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓎᓖᓊᓒᓕᓒᓗᓐᒉᓝᓑᓎᒉᓛᓎᓌᓒᓙᓒᓎᓗᓝᓜᒉᓘᓏᒉᓝᓑᓎᒉᒶᓊᓒᓕᒉᒶᓎᓛᓐᓎᒉᒭᓊᓝᓊᒽᓊᓋᓕᓎᒣᒉ");
	}
}

/*
 * Holds internal static strings, each produced by passing an encoded literal to
 * StringDecoder.Decode when the class is first initialized, so callers read a field instead of
 * decoding the literal themselves.
 */
namespace aspNetEmailInternal
{
	/// <summary>
	/// Defines some constants that are specific to the aspNetEmail solution, reducing the use of magic strings.
	/// </summary>
	internal class ResourceStrings
	{
        /// <summary>
        /// These fields are set during static initialization and are readonly afterward; an
        /// exception thrown by Decode here would surface as a type initialization failure on first
        /// use.
        /// </summary>
        internal static readonly string EncodedText01 = StringDecoder.Decode("ᓠᓠᓠᒗᓊᓜᓙᒷᓎᓝᒮᓖᓊᓒᓕᒗᓌᓘᓖ");
        internal static readonly string EncodedText02 = StringDecoder.Decode("ᓑᓝᓝᓙᒣᒘᒘᓠᓠᓠᒗᓊᓜᓙᒷᓎᓝᒮᓖᓊᓒᓕᒗᓌᓘᓖᒘᓕᓒᓌᓎᓗᒗᓊᓜᓙᓡ");
        internal static readonly string EncodedText03 = StringDecoder.Decode("ᓊᓜᓙᓗᓎᓝᓎᓖᓊᓒᓕ");
        internal static readonly string EncodedText04 = StringDecoder.Decode("ᓊᓜᓙᓗᓎᓝᓎᓖᓊᓒᓕᒗᓡᓖᓕᒗᓕᓒᓌ");
        internal static readonly string EncodedText05 = StringDecoder.Decode("ᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗ");
        internal static readonly string EncodedText06 = StringDecoder.Decode("ᓙᓛᓘᓍᓞᓌᓝ");
        internal static readonly string EncodedText07 = StringDecoder.Decode("ᓗᓊᓖᓎ");
        internal static readonly string EncodedText08 = StringDecoder.Decode("ᓟᓎᓛᓜᓒᓘᓗ");
        internal static readonly string EncodedText09 = StringDecoder.Decode("ᓕᓒᓌᓎᓗᓜᓎᓝᓢᓙᓎ");
        internal static readonly string EncodedText10 = StringDecoder.Decode("ᓎᓡᓙᓒᓛᓎᓜ");
        internal static readonly string EncodedText11 = StringDecoder.Decode("ᒽᓑᓎᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓒᓕᓎᒉᓌᓊᓗᒉᓕᓘᓊᓍᓎᓍᒉᓖᓊᓗᓞᓊᓕᓕᓢᒉᓋᓢᒉᓌᓊᓕᓕᓒᓗᓐᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒗᒵᓘᓊᓍᒵᓒᓌᓎᓗᓜᓎᒯᓒᓕᓎᒑᒗᒗᒒᒉᓘᓛᒉᒮᓖᓊᓒᓕᒶᓎᓜᓜᓊᓐᓎᒗᒵᓘᓊᓍᒵᓒᓌᓎᓗᓜᓎᒼᓝᓛᓒᓗᓐᒑᒗᒗᒗᒒᒗ");
        internal static readonly string EncodedText12 = StringDecoder.Decode("ᒪᓗᒉᓘᓗᓕᓒᓗᓎᒉᓟᓎᓛᓜᓒᓘᓗᒉᓘᓏᒉᓝᓑᓎᒉᓑᓎᓕᓙᒉᓏᓒᓕᓎᒉᓌᓊᓗᒉᓋᓎᒉᓏᓘᓞᓗᓍᒉᓊᓝᒉᓑᓝᓝᓙᒣᒘᒘᓠᓠᓠᒗᓊᓜᓙᒷᓎᓝᒮᓖᓊᓒᓕᒗᓌᓘᓖᒘᓑᓎᓕᓙᒘ");

        /// <summary>
        /// Every field is static, so an instance carries no state of its own.
        /// </summary>
        public ResourceStrings() {}
	}
}

/*
 * Holds a set of shared strings and two integers that other code reads by field name. Each string
 * is produced when the type initializes, by passing a literal to StringDecoder.Decode, so the
 * literals in source are not the values callers see. C# runs these static field initializers once,
 * in declaration order, before the first access to any member. If a Decode call fails there, it
 * turns into a TypeInitializationException on that access and every later one.
 */
namespace aspNetEmailInternal
{
    /// <summary>
    /// All members are static, so the class serves as a lookup table, and an instance made with its
    /// public constructor carries no state.
    /// </summary>
    internal class ConfigStrings
    {
        /// <summary>
        /// Fields are static readonly rather than const because a method call such as Decode cannot
        /// appear in a const initializer; each value is fixed once it is set.
        /// </summary>
        public static readonly string Text01 = StringDecoder.Decode("ᓎᓖᓊᓒᓕ");
        public static readonly string Text02 = StringDecoder.Decode("ᑲᑶᑳ");
        public static readonly string Text03 = StringDecoder.Decode("ᓥ");
        public static readonly string Text04 = StringDecoder.Decode("ᒪᓙᓙᓕᓒᓌᓊᓝᓒᓘᓗᒘᒸᓌᓝᓎᓝᒖᓜᓝᓛᓎᓊᓖ");
        /// <summary>
        /// BoundaryDelimiter and BoundaryCloser are built from the same encoded input: the first
        /// goes in front of a boundary, the second after the boundary of the closing delimiter.
        /// </summary>
        public static readonly string BoundaryDelimiter = StringDecoder.Decode("ᒖᒖ");
        public static readonly string BoundaryCloser = StringDecoder.Decode("ᒖᒖ");
        public static readonly string Text07 = StringDecoder.Decode("ᓌᓑᓊᓛᓜᓎᓝ");
        public static readonly string Text08 = StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒭᓒᓜᓙᓘᓜᓒᓝᓒᓘᓗᒣ");
        public static readonly string Text09 = StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒵᓘᓌᓊᓝᓒᓘᓗᒣ");
        public static readonly string Text10 = StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒽᓛᓊᓗᓜᓏᓎᓛᒖᒮᓗᓌᓘᓍᓒᓗᓐᒣ");
        public static readonly string Text11 = StringDecoder.Decode("ᒬᓘᓗᓝᓎᓗᓝᒖᒽᓢᓙᓎᒣ");
        public static readonly string LineBreak = StringDecoder.Decode("ᑶᑳ");
        /// <summary>
        /// Passes the same literal to Decode as Text31, so the two fields are filled from identical
        /// input.
        /// </summary>
        public static readonly string Text13 = StringDecoder.Decode("ᒼᒸᒯᒽᓀᒪᒻᒮᓅᓊᓍᓟᓊᓗᓌᓎᓍᒲᓗᓝᓎᓕᓕᓎᓌᓝᓅᒺᓞᓎᓞᓎᒼᓎᓛᓟᓒᓌᓎ");
        public static readonly string Text14 = StringDecoder.Decode("ᒭᓎᓕᓊᓢᒭᓒᓛᓎᓌᓝᓘᓛᓢ");
        public static readonly string Text15 = StringDecoder.Decode("ᒶᓎᓜᓜᓊᓐᓎᒖᒲᒭᒣᒉᓤᒙᓦᑶᑳ");
        /// <summary>
        /// NumberOne and NumberTwo are set directly rather than through Decode; as static readonly
        /// ints they are read at run time instead of being inlined into callers as const values
        /// would be.
        /// </summary>
        public static readonly int NumberOne = 73;
        public static readonly string Text16 = StringDecoder.Decode("ᒶᒲᒶᒮᒖᒿᓎᓛᓜᓒᓘᓗᒣ");
        public static readonly string Text17 = StringDecoder.Decode("ᓖᓞᓕᓝᓒᓙᓊᓛᓝᒘᓊᓕᓝᓎᓛᓗᓊᓝᓒᓟᓎ");
        public static readonly string Text18 = StringDecoder.Decode("ᓖᓞᓕᓝᓒᓙᓊᓛᓝᒘᓛᓎᓕᓊᓝᓎᓍ");
        public static readonly string Text19 = StringDecoder.Decode("ᑲ");
        public static readonly string Text20 = StringDecoder.Decode("ᓞᓜᒖᓊᓜᓌᓒᓒ");
        public static readonly string Text21 = StringDecoder.Decode("ᓞᓝᓏᒖᒡ");
        public static readonly int NumberTwo = 76;
        public static readonly string Text22 = StringDecoder.Decode("ᒭᓒᓜᓙᓘᓜᓒᓝᓒᓘᓗᒖᒷᓘᓝᓒᓏᓒᓌᓊᓝᓒᓘᓗᒖᒽᓘᒣᒉᒥᓤᒙᓦᒧᑶᑳ");
        public static readonly string Text23 = StringDecoder.Decode("ᒼᒸᒯᒽᓀᒪᒻᒮᓅᒶᓒᓌᓛᓘᓜᓘᓏᓝᓅᒲᓗᓎᓝᒼᓝᓙ");
        public static readonly string Text24 = StringDecoder.Decode("ᓊᓜᓙᒷᓎᓝᒮᓖᓊᓒᓕᒗᒶᒼᒹᓒᓌᓔᓞᓙᒭᓒᓛᓎᓌᓝᓘᓛᓢ");
        public static readonly string Text25 = StringDecoder.Decode("ᓅᓖᓊᓒᓕᓛᓘᓘᓝᓅᒹᓒᓌᓔᓞᓙ");
        public static readonly string Text26 = StringDecoder.Decode("ᒼᒸᒯᒽᓀᒪᒻᒮᓅᒲᓙᓜᓠᓒᓝᓌᓑᓅᒲᒶᒪᒲᒵᓅᒰᓕᓘᓋᓊᓕ");
        public static readonly string Text27 = StringDecoder.Decode("ᓊᓜᓙᒷᓎᓝᒮᓖᓊᓒᓕᒗᒲᒶᓊᓒᓕᒼᓙᓘᓘᓕᒭᓒᓛᓎᓌᓝᓘᓛᓢ");
        public static readonly string Text28 = StringDecoder.Decode("ᒼᓂᒼᒽᒮᒶᓅᒬᓘᓗᓝᓛᓘᓕᒼᓎᓝᒙᒙᒚᓅᒼᓎᓛᓟᓒᓌᓎᓜᓅᒶᓊᓒᓕᒼᓎᓛᓟᓒᓌᓎ");
        public static readonly string Text29 = StringDecoder.Decode("ᓊᓜᓙᒷᓎᓝᒮᓖᓊᓒᓕᒗᒼᓖᓊᓛᓝᓎᓛᒶᓊᓒᓕᒼᓙᓘᓘᓕᒭᓒᓛᓎᓌᓝᓘᓛᓢ");
        public static readonly string Text30 = StringDecoder.Decode("ᓊᓜᓙᒷᓎᓝᒮᓖᓊᓒᓕᒗᒹᓒᓌᓔᓞᓙᒭᓒᓛᓎᓌᓝᓘᓛᓢ");
        /// <summary>
        /// Filled from the same literal as Text13.
        /// </summary>
        public static readonly string Text31 = StringDecoder.Decode("ᒼᒸᒯᒽᓀᒪᒻᒮᓅᓊᓍᓟᓊᓗᓌᓎᓍᒲᓗᓝᓎᓕᓕᓎᓌᓝᓅᒺᓞᓎᓞᓎᒼᓎᓛᓟᓒᓌᓎ");
        public static readonly string Text32 = StringDecoder.Decode("ᒹᓒᓌᓔᓞᓙᒭᓒᓛᓎᓌᓝᓘᓛᓢ");
        public static readonly string DataFileFormat = StringDecoder.Decode("ᒭᓤᒙᓦᒗᒼᒶᒭ");
        public static readonly string ControlFileFormat = StringDecoder.Decode("ᒺᓤᒙᓦᒗᒼᒶᒭ");
        public static readonly string RecipientLineFormat = StringDecoder.Decode("ᒻᒥᓤᒙᓦᒧᑶᑳ");
        public static readonly string SenderLineFormat = StringDecoder.Decode("ᒼᒥᓤᒙᓦᒧᑶᑳ");
        public static readonly string DomainLineFormat = StringDecoder.Decode("ᒱᓤᒙᓦᑶᑳ");
        public static readonly string DataFileLineFormat = StringDecoder.Decode("ᒺᓤᒙᓦᑶᑳ");
        public static readonly string Text39 = StringDecoder.Decode("ᓊᓜᓙᒷᓎᓝᒮᓖᓊᓒᓕᒗᒵᓒᓌᓎᓗᓜᓎᒴᓎᓢ");

        /// <summary>
        /// The empty constructor sets nothing, since all data lives in static fields.
        /// </summary>
        public ConfigStrings()
        {
        }
    }
}

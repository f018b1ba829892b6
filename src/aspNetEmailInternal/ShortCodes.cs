/*
 * Holds twenty-five static strings, Code01 through Code25, each filled once when the type
 * initializes by passing a three-character literal to StringDecoder.Decode.
 */
namespace aspNetEmailInternal
{
    internal class ShortCodes
    {
        /// <summary>
        /// The private constructor stops code outside the class from creating instances, so the
        /// fields are reached only through the type name.
        /// </summary>
        private ShortCodes()
        {
        }

        /// <summary>
        /// Initializers run in declaration order, starting with Code01; if any Decode call throws,
        /// the class fails to initialize and each access raises TypeInitializationException.
        /// </summary>
        public static readonly string Code01 = StringDecoder.Decode("ᒛᒚᒚ");
        public static readonly string Code02 = StringDecoder.Decode("ᒛᒚᒝ");
        public static readonly string Code03 = StringDecoder.Decode("ᒛᒛᒙ");
        /// <summary>
        /// Uses the same literal as Code03, so both fields are filled from identical input.
        /// </summary>
        public static readonly string Code04 = StringDecoder.Decode("ᒛᒛᒙ");
        public static readonly string Code05 = StringDecoder.Decode("ᒛᒛᒚ");
        public static readonly string Code06 = StringDecoder.Decode("ᒛᒜᒞ");
        public static readonly string Code07 = StringDecoder.Decode("ᒛᒞᒙ");
        public static readonly string Code08 = StringDecoder.Decode("ᒛᒞᒚ");
        public static readonly string Code09 = StringDecoder.Decode("ᒜᒜᒝ");
        public static readonly string Code10 = StringDecoder.Decode("ᒜᒞᒝ");
        public static readonly string Code11 = StringDecoder.Decode("ᒝᒛᒚ");
        public static readonly string Code12 = StringDecoder.Decode("ᒝᒞᒙ");
        public static readonly string Code13 = StringDecoder.Decode("ᒝᒞᒚ");
        public static readonly string Code14 = StringDecoder.Decode("ᒝᒞᒛ");
        public static readonly string Code15 = StringDecoder.Decode("ᒞᒙᒙ");
        public static readonly string Code16 = StringDecoder.Decode("ᒞᒙᒚ");
        public static readonly string Code17 = StringDecoder.Decode("ᒞᒙᒛ");
        public static readonly string Code18 = StringDecoder.Decode("ᒞᒙᒜ");
        public static readonly string Code19 = StringDecoder.Decode("ᒞᒙᒝ");
        public static readonly string Code20 = StringDecoder.Decode("ᒞᒙᒞ");
        public static readonly string Code21 = StringDecoder.Decode("ᒞᒞᒙ");
        public static readonly string Code22 = StringDecoder.Decode("ᒞᒞᒚ");
        public static readonly string Code23 = StringDecoder.Decode("ᒞᒞᒛ");
        public static readonly string Code24 = StringDecoder.Decode("ᒞᒞᒜ");
        public static readonly string Code25 = StringDecoder.Decode("ᒞᒞᒝ");
    }
}

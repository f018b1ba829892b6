/*
 * Holds one static string, EncodedKey, produced once by StringDecoder.Decode when the type
 * initializes.
 */
namespace aspNetEmailInternal
{
    internal class ReservedStrings
    {
        private ReservedStrings()
        {
        }

        public static readonly string EncodedKey = StringDecoder.Decode("ᒪᒉᓖᓊᓒᓕᒉᓜᓎᓛᓟᓎᓛᒉᓒᓜᒉᓛᓎᓚᓞᓒᓛᓎᓍᒉᓝᓘᒉᓜᓎᓗᓍᒉᓎᓖᓊᓒᓕᓜᒗ");
    }
}

/*
 * Wraps one string in a reference type, so every holder of an instance sees changes to Text.
 */
namespace aspNetEmailInternal
{
	internal class TextHolder
	{
		internal string Text;
	}
}

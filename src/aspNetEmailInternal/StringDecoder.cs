using System;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Results are interned, so equal decoded strings share one instance.
	/// </summary>
	internal static class StringDecoder
	{
		internal static string Decode(string key)
		{
			char[] array = key.ToCharArray();
			// This is the same array, not a copy, so each character is replaced in place.
			char[] copy = array;
			
			// Loop backward through the array shifting each character.
			int i = array.Length;
			while(i > 0)
			{
				int j = --i;
				array[j] = (char)(copy[j] - 5225);
			}
			return String.Intern(new string(array));
		}
	} // End StringDecoder class
}

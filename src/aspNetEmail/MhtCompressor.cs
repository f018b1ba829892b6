using System;

namespace aspNetEmail
{
	internal static class MhtCompressor
	{
		internal static byte[] Compress(byte[] body, string compressedName) { throw new NotImplementedException(); }
	}
}

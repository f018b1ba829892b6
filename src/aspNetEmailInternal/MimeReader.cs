using System;
using System.IO;
using System.Text;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Reads a raw message line by line for the MIME parser.
	/// </summary>
	internal class MimeReader
	{
		internal MimeReader(string text, Encoding encoding) { throw new NotImplementedException(); }
		internal MimeReader(byte[] data, Encoding encoding) { throw new NotImplementedException(); }
		internal MimeReader(Stream stream, Encoding encoding) { throw new NotImplementedException(); }
	}
}

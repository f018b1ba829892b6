using System;
using System.IO;
using System.IO.Compression;

namespace aspNetEmail
{
	/// <summary>
	/// Zips an MHT archive.
	/// </summary>
	internal static class MhtCompressor
	{
		/// <summary>
		/// Returns a zip archive with one entry, named compressedName, that holds body.
		/// </summary>
		internal static byte[] Compress(byte[] body, string compressedName)
		{
			MemoryStream ms = new MemoryStream();
			using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
			{
				using (Stream entry = zip.CreateEntry(compressedName).Open())
				{
					entry.Write(body, 0, body.Length);
				}
			}
			return ms.ToArray();
		}
	}
}

#region Using namespaces

using System;
using System.Net.Sockets;
using System.Text;

#endregion

namespace aspNetEmailInternal
{
	internal class DnsWireFormat
	{
		#region ReadUInt16Text

		/// <summary>
		/// Reads a big-endian 16-bit value and advances the offset by two. C# evaluates operands
		/// left to right, so the first byte is the high one: 0x01 0xBB gives "443". Reading past
		/// the array throws.
		/// </summary>
		static internal string ReadUInt16Text(
			byte[] b,
			ref int arrayOffset)
		{
			// Return a 16-bit number in string form

			return Convert.ToString((b[arrayOffset++] * 256) + b[arrayOffset++]);
		}

		#endregion

		#region ReadIPv4Address

		/// <summary>
		/// Joins four decimal bytes from c with the decoded delimiter. c is passed by value, so the
		/// caller's offset does not move.
		/// </summary>
		static internal string ReadIPv4Address(
			byte[] b,
			int c)
		{
			// Extract four IP address octets and delimit them...

			string ip = b[c++] + StringDecoder.Decode("ᒗ");

			ip += b[c++] + StringDecoder.Decode("ᒗ");

			ip += b[c++] + StringDecoder.Decode("ᒗ");

			ip += b[c++];

			return ip;
		}

		#endregion

		#region ReadIPv6Address

		/// <summary>
		/// Reads 16 bytes as eight groups of four lowercase hex digits. PadLeft keeps leading
		/// zeros, so 0x0A becomes "0a", and zero groups are never shortened.
		/// </summary>
		static internal string ReadIPv6Address(
			byte[] b,
			int c)
		{
			// Extract IPv6 address hexes and delimit them...

			string eth = Convert.ToString(b[c++], 16).PadLeft(2, '0') + Convert.ToString(b[c++], 16).PadLeft(2, '0');

			eth += StringDecoder.Decode("ᒣ") + Convert.ToString(b[c++], 16).PadLeft(2, '0') + Convert.ToString(b[c++], 16).PadLeft(2, '0');

			eth += StringDecoder.Decode("ᒣ") + Convert.ToString(b[c++], 16).PadLeft(2, '0') + Convert.ToString(b[c++], 16).PadLeft(2, '0');

			eth += StringDecoder.Decode("ᒣ") + Convert.ToString(b[c++], 16).PadLeft(2, '0') + Convert.ToString(b[c++], 16).PadLeft(2, '0');

			eth += StringDecoder.Decode("ᒣ") + Convert.ToString(b[c++], 16).PadLeft(2, '0') + Convert.ToString(b[c++], 16).PadLeft(2, '0');

			eth += StringDecoder.Decode("ᒣ") + Convert.ToString(b[c++], 16).PadLeft(2, '0') + Convert.ToString(b[c++], 16).PadLeft(2, '0');

			eth += StringDecoder.Decode("ᒣ") + Convert.ToString(b[c++], 16).PadLeft(2, '0') + Convert.ToString(b[c++], 16).PadLeft(2, '0');

			eth += StringDecoder.Decode("ᒣ") + Convert.ToString(b[c++], 16).PadLeft(2, '0') + Convert.ToString(b[c++], 16).PadLeft(2, '0');

			return eth;
		}

		#endregion

		#region EncodeDomainName

		/// <summary>
		/// Builds length-prefixed labels ending in a zero byte. mail.example.com becomes 4 mail 7
		/// example 3 com 0 and returns 18. The buffer is 255 bytes, and Convert.ToByte throws on
		/// labels longer than 255.
		/// </summary>
		static internal int EncodeDomainName(
			string hostname,
			out byte[] b)
		{
			// Convert a hostname into a DNS question

			byte[] question = new byte[255];

			byte[] temp;

			int questionLen = 0;

			if (hostname.Length == 0)
			{
				question[questionLen++] = 0;
			}
			else
			{
				// Consecutive dots give a zero-length label, which writes a zero byte in the
				// middle of the name.
				string label = "";

				for (int i = 0; i < hostname.Length; i++)
				{
					if (hostname[i] == '.')
					{
						question[questionLen++] = Convert.ToByte(label.Length);

						temp = System.Text.Encoding.ASCII.GetBytes(label);

						for (int j = 0; j < temp.Length; j++)
						{
							question[questionLen++] = temp[j];
						}
						label = "";
					}
					else
					{
						// Add character onto the tail end of label

						label += hostname[i];
					}
				}
				// Flushes the last label when there is no trailing dot; after a trailing dot the
				// label is empty and nothing is written.
				if (label.Length > 0)
				{
					question[questionLen++] = Convert.ToByte(label.Length);

					temp = System.Text.Encoding.ASCII.GetBytes(label);

					for (int j = 0; j < temp.Length; j++)
					{
						question[questionLen++] = temp[j];
					}
				}
			}

			// Root terminator. An empty hostname also got a zero above, so it returns 2.
			question[questionLen++] = 0;

			b = question;

			return questionLen;
		}

		#endregion

		#region ToBigEndianBytes

		static internal byte[] ToBigEndianBytes(
			ushort dnsWord)
		{
			// Convert a 16-bit number into bytes then return them

			byte[] ret = new byte[2];

			// High byte first, as DNS requires: 443 gives 0x01 0xBB.
			ret[0] = (byte)(dnsWord / 256);
			ret[1] = (byte)(dnsWord % 256);

			return ret;
		}

		#endregion

		#region ReadUInt16Bounded

		/// <summary>
		/// Bytes past the end read as zero instead of throwing, and c only advances for bytes
		/// actually read. A lone remaining 0x05 gives 1280.
		/// </summary>
		static internal ushort ReadUInt16Bounded(
			byte[] b,
			ref int c)
		{
			// Return two bytes as an unsigned short...

			byte firstByte;

			byte secondByte;

			if (b.Length > c)
			{
				firstByte = b[c++];
			}
			else
			{
				firstByte = 0;
			}
			if (b.Length > c)
			{
				secondByte = b[c++];
			}
			else
			{
				secondByte = 0;
			}

			return (ushort)(firstByte * 256 + secondByte);
		}

		#endregion

		#region ReadUInt32Bounded

		/// <summary>
		/// Big-endian 32-bit read, padded with zeros past the end, that leaves c unchanged. 00 00
		/// 0E 10 gives 3600. A high first byte of 0x80 or more wraps negative, since the result is
		/// an int.
		/// </summary>
		static internal int ReadUInt32Bounded(
			byte[] b,
			int c)
		{
			// Return four bytes as an integer

			byte temp;

			int ret = 0;

			if (b.Length > c)
			{
				temp = b[c];
			}
			else
			{
				temp = 0;
			}
			ret = temp * 16777216;

			if (b.Length > c + 1)
			{
				temp = b[c + 1];
			}
			else
			{
				temp = 0;
			}
			ret += temp * 65536;

			if (b.Length > c + 2)
			{
				temp = b[c + 2];
			}
			else
			{
				temp = 0;
			}
			ret += temp * 256;

			if (b.Length > c + 3)
			{
				temp = b[c + 3];
			}
			else
			{
				temp = 0;
			}
			ret += temp;

			return ret;
		}

		#endregion

		#region ReadDomainName

		/// <summary>
		/// Follows labels and compression pointers, stopping at a zero length, the end of data or a
		/// pointer that does not go backwards. offset ends just past the name where it first
		/// appears, never where a pointer led.
		/// </summary>
		static internal string ReadDomainName(
			byte[] p,
			ref int offset,
			int dataLen)
		{
			// Return a domain name string from a DNS packet
			string s = "";
			int len;
			// Never reads beyond dataLen or the array, whichever is shorter.
			int end = Math.Min(dataLen, p.Length);
			int pos = offset;
			int earliest = offset;
			bool jumped = false;
			bool separated = false;
			while (pos < end)
			{
				len = p[pos++];
				if (!jumped) offset = pos;
				// A length byte in the final position is dropped, because no label text can follow
				// it.
				if (len == 0 || pos >= end)
				{
					break;
				}
				// The delimiter is skipped right after a jump, because one was already added
				// before the pointer was read.
				if (s != null && s.Length > 0 && !separated) s += StringDecoder.Decode("ᒗ");
				separated = false;
				// The top two bits mark a pointer, and the other 14 bits give the target: 0xC1
				// 0x02 points to 258. The earlier pos check guarantees the second byte exists.
				if ((len & 0xc0) == 0xc0)
				{
					// I've found a sub-string that points an offset
					// in the packet...
					if (len > 0xc0)
					{
						len = (len & 0x3f);
						len = len * 256;

						len += p[pos++];
					}
					else
					{
						len = p[pos++];
					}

					// Only the first pointer moves offset; later jumps leave it just past those
					// two pointer bytes.
					if (!jumped) offset = pos;

					// A pointer must refer to an earlier part of the packet
					// than the name it continues...

					if (len >= earliest)
					{
						// Every accepted jump lands lower than the last one, so pointer loops
						// cannot occur.
						break;
					}

					// Carry on reading the name where the pointer leads...

					earliest = len;
					pos = len;
					jumped = true;
					separated = true;
				}
				else
				{
					// A label that runs past the data ends the name, keeping what was read so far.
					if (pos + len > end)
					{
						break;
					}

					s += Encoding.ASCII.GetString(p, pos, len);

					// Point past the text we've just extracted from string...

					pos = pos + len;
					if (!jumped) offset = pos;
				}
			}
			return s;
		}

		#endregion

		#region ReadDomainNameAlt

		/// <summary>
		/// Reads labels inline and hands off to ReadDomainName at the first pointer. It expects c
		/// to be inside the array on entry, because b[c] is read before any check.
		/// </summary>
		static internal string ReadDomainNameAlt(
			byte[] b,
			ref int c,
			int dataLen)
		{
			// Extract a labeled question...

			string s = "";

			int w;

			while (true)
			{
				// Get string's length...

				w = b[c++];

				// Check for early 0 or overrun...

				if (w == 0 || c >= dataLen)
				{
					// Also stops when the length byte was the last one before dataLen.
					break;
				}
				if (s.Length > 0) s += StringDecoder.Decode("ᒗ");
				if ((w & 0xc0) == 0xc0)
				{
					// I've found a sub-string that points an offset
					// in the packet...
					if (w > 0xc0)
					{
						w = (w & 0x3f);
						w = w * 256;

						w += b[c++];
					}
					else
					{
						w = b[c++];
					}

					// w is passed by ref, so ReadDomainName moves w rather than c, leaving c just
					// past the pointer bytes.
					s += ReadDomainName(b, ref w, dataLen);

					// Don't add any more strings; the pointer ends the name...

					break;
				}

				// Extract the bytes and convert them into a string...

				if (c + w > Math.Min(dataLen, b.Length))
				{
					// A label overrunning the data ends the name with the labels read so far.
					break;
				}

				s += Encoding.ASCII.GetString(b, c, w);

				// Point beyond the last byte extracted...

				c = c + w;
			}

			return s;
		}

		#endregion
	}
}

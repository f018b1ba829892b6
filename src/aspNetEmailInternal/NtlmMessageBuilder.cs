using System;
using System.IO;
using System.Text;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Builds the NTLM Type-1 (negotiate) message.
	/// </summary>
	internal class NtlmMessageBuilder
	{
		private string domain;
		private string hostname;

		internal string Domain { set { domain = value; } }
		internal string Hostname { set { hostname = value; } }

		/// <summary>
		/// Flags Unicode, OEM, request target, NTLM, domain and workstation supplied, always sign;
		/// then the upper-case OEM domain and workstation names.
		/// </summary>
		internal byte[] GetBytes()
		{
			string oemDomain = domain != null ? domain.ToUpperInvariant() : string.Empty;
			string oemHostname = hostname != null ? hostname.ToUpperInvariant() : string.Empty;
			return Build(1, 0xb207, Encoding.ASCII.GetBytes(oemDomain), Encoding.ASCII.GetBytes(oemHostname));
		}

		/// <summary>
		/// An NTLMSSP message: the signature and the type, a security buffer (length, length,
		/// offset) for each field, the flags (before the buffers in type 1, after them otherwise),
		/// then the fields.
		/// </summary>
		internal static byte[] Build(int type, int flags, params byte[][] fields)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(Encoding.ASCII.GetBytes("NTLMSSP\0"));
			writer.Write(type);
			if (type == 1)
			{
				writer.Write(flags);
			}
			int offset = 16 + 8 * fields.Length;
			foreach (byte[] field in fields)
			{
				writer.Write((short)field.Length);
				writer.Write((short)field.Length);
				writer.Write(offset);
				offset += field.Length;
			}
			if (type != 1)
			{
				writer.Write(flags);
			}
			foreach (byte[] field in fields)
			{
				writer.Write(field);
			}
			return stream.ToArray();
		}
	}
}

using System;
using System.Security.Cryptography;
using System.Text;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Builds the NTLM Type-3 (authenticate) message from the server's challenge.
	/// </summary>
	internal class NtlmAuthenticateMessageBuilder
	{
		/// <summary>
		/// DES of the LM magic text under the key of an empty password half, which DES itself
		/// refuses as a weak key.
		/// </summary>
		private static readonly byte[] EmptyHalf = { 0xAA, 0xD3, 0xB4, 0x35, 0xB5, 0x14, 0x04, 0xEE };

		private string user;
		private string password;
		private string domain;
		private string host;
		private byte[] challenge;

		internal void SetUser(string user) { this.user = user; }
		internal void SetPassword(string password) { this.password = password; }
		internal void SetDomain(string domain) { this.domain = domain; }
		internal void SetHost(string host) { this.host = host; }
		internal void SetChallenge(byte[] challenge) { this.challenge = challenge; }

		/// <summary>
		/// The NTLMv1 LM and NT responses, then domain, user and workstation in Unicode and an
		/// empty session key; flags Unicode, NTLM and always sign.
		/// </summary>
		internal byte[] GetBytes()
		{
			byte[] oemPassword = new byte[14];
			Encoding.ASCII.GetBytes(password.ToUpperInvariant(), 0, Math.Min(password.Length, 14), oemPassword, 0);
			byte[] lmHash = new byte[16];
			for (int i = 0; i < 2; i++)
			{
				(password.Length > i * 7 ? Des(oemPassword, i * 7, Encoding.ASCII.GetBytes("KGS!@#$%")) : EmptyHalf).CopyTo(lmHash, i * 8);
			}
			byte[] ntHash = Md4HashBase.Create().ComputeHash(Encoding.Unicode.GetBytes(password));
			return NtlmMessageBuilder.Build(3, 0x8201, Response(lmHash), Response(ntHash), Encoding.Unicode.GetBytes(domain != null ? domain : string.Empty), Encoding.Unicode.GetBytes(user), Encoding.Unicode.GetBytes(host != null ? host : string.Empty), new byte[0]);
		}

		/// <summary>
		/// The challenge encrypted under each 7-byte third of the hash padded to 21 bytes.
		/// </summary>
		private byte[] Response(byte[] hash)
		{
			byte[] key = new byte[21];
			hash.CopyTo(key, 0);
			byte[] response = new byte[24];
			for (int i = 0; i < 3; i++)
			{
				Des(key, i * 7, challenge).CopyTo(response, i * 8);
			}
			return response;
		}

		/// <summary>
		/// DES-ECB of one block, the 56 key bits at offset spread over 8 bytes.
		/// </summary>
		private static byte[] Des(byte[] key7, int offset, byte[] data)
		{
			byte[] key = new byte[8];
			for (int i = 0; i < 8; i++)
			{
				key[i] = (byte)((i > 0 ? key7[offset + i - 1] << (8 - i) : 0) | (i < 7 ? key7[offset + i] >> i : 0));
			}
			DES des = DES.Create();
			des.Mode = CipherMode.ECB;
			des.Padding = PaddingMode.None;
			return des.CreateEncryptor(key, new byte[8]).TransformFinalBlock(data, 0, 8);
		}
	}
}

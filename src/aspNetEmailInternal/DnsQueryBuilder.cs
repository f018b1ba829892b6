using System;
using System.Security.Cryptography;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Builds DNS query messages
	/// </summary>
	class DnsQueryBuilder
	{
		// Creates request header for a standard, single QUESTION, query
		internal static byte[] BuildQueryHeader()
		{
			// Fixed 12-byte header: id, flags, then question, answer, authority and additional
			// counts, each two bytes big-endian.
			byte[] message = new byte[12];

			// create identifier
			byte[] id = new byte[2];
			// The two-byte id comes from a cryptographic random source, so each query carries an
			// id that is hard to predict.
			using( RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
			{
				rng.GetBytes( id);
			}

            ushort pos = 0;

            DnsWireFormat.ToBigEndianBytes((ushort)((id[0] << 8) | id[1])).CopyTo(message, 0);
            pos += 2;

            // 0x100 sets only the recursion-desired flag of a standard query.
            DnsWireFormat.ToBigEndianBytes((ushort)0x100).CopyTo(message, pos);
            pos += 2;

            // One question and no answer, authority or additional records.
            DnsWireFormat.ToBigEndianBytes((ushort)1).CopyTo(message, pos);
            pos += 2;

            DnsWireFormat.ToBigEndianBytes((ushort)0).CopyTo(message, pos);
            pos += 2;

            DnsWireFormat.ToBigEndianBytes((ushort)0).CopyTo(message, pos);
            pos += 2;

            DnsWireFormat.ToBigEndianBytes((ushort)0).CopyTo(message, pos);

			return message;
		}

		/// <summary>
		/// Returns the number of bytes actually used; the array is larger than that, so callers
		/// must only send the first len bytes.
		/// </summary>
		internal static int BuildQuestionSection( string domain, int qtype, out byte[] question)
		{
			// Allocate 255 for the maximum length of an RR name question
			byte[] temp = new byte[255];

			// Fill in the host name
			int len = DnsWireFormat.EncodeDomainName( domain, out temp);

			// class to the QuestionType
            DnsWireFormat.ToBigEndianBytes((ushort)qtype).CopyTo(temp, len);
            len += 2;

			// Now the  class
            DnsWireFormat.ToBigEndianBytes((ushort)1).CopyTo(temp, len);
            len += 2;

			question = temp;

			return len;
		}
	}
}

namespace aspNetEmailInternal
{
	class DnsRecordReader
	{
		/// <summary>
		/// The TTL is read starting four bytes past the given position, which points just after the
		/// record's name.
		/// </summary>
		internal static int ReadTtl( byte[] buffer, int following_name)
		{
			// Start four bytes after the specified position ~ skip name, type and class portions of record
			int pos = following_name + 4;

			int ttl = DnsWireFormat.ReadUInt16Bounded( buffer, ref pos);

			return ttl;
		}

		/// <summary>
		/// The data length is read six bytes past the end of the record's name.
		/// </summary>
		internal static int ReadDataLength( byte[] buffer, int following_name)
		{
			return DnsWireFormat.ReadUInt32Bounded( buffer, following_name + 6);
		}

		/// <summary>
		/// Returns the preference, the separator, then the exchange host name, e.g. "10" +
		/// separator + host; AnswerPriorityComparer parses this same format.
		/// </summary>
		internal static string ReadMxRecordData( byte[] buffer, int following_name, int datalen)
		{
			// first value is the preference ~ chew that up
			int pos = following_name;
			int preference = DnsWireFormat.ReadUInt16Bounded( buffer, ref pos);

			// extract actual string representation of rdata/answer
			return preference.ToString() + StringDecoder.Decode("ᒕ") + DnsWireFormat.ReadDomainName( buffer, ref pos, datalen);
		}
	}
}

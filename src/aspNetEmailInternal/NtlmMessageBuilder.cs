using System;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Builds the NTLM Type-1 (negotiate) message.
	/// </summary>
	internal class NtlmMessageBuilder
	{
		internal string Domain { set { throw new NotImplementedException(); } }
		internal string Hostname { set { throw new NotImplementedException(); } }
		internal byte[] GetBytes() { throw new NotImplementedException(); }
	}
}

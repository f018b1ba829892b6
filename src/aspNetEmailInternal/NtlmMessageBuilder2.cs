using System;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Builds the NTLM Type-3 (authenticate) message from the server's challenge.
	/// </summary>
	internal class NtlmMessageBuilder2
	{
		internal void ᐄ(string user) { throw new NotImplementedException(); }
		internal void ᐃ(string password) { throw new NotImplementedException(); }
		internal void ᐁ(string domain) { throw new NotImplementedException(); }
		internal void ᐂ(string host) { throw new NotImplementedException(); }
		internal void ᐁ(byte[] challenge) { throw new NotImplementedException(); }
		internal byte[] afi() { throw new NotImplementedException(); }
	}
}

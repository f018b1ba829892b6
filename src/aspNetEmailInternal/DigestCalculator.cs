using System;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Computes the CRAM-MD5 answer to a server challenge.
	/// </summary>
	internal class DigestCalculator
	{
		internal DigestCalculator(string userName, string challengeReply, string password) { throw new NotImplementedException(); }
		internal string Calculate() { throw new NotImplementedException(); }
	}
}

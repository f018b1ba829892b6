using System;
using System.Security.Cryptography;
using System.Text;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Computes the CRAM-MD5 answer to a server challenge.
	/// </summary>
	internal class DigestCalculator
	{
		private string userName;
		private string challengeReply;
		private string password;

		/// <summary>
		/// Takes the user name, the whole 334 reply that carries the challenge, and the password.
		/// </summary>
		internal DigestCalculator(string userName, string challengeReply, string password)
		{
			this.userName = userName;
			this.challengeReply = challengeReply;
			this.password = password;
		}

		/// <summary>
		/// Returns base64 of the user name, a space and the lower-case hex HMAC-MD5 of the
		/// challenge keyed with the password.
		/// </summary>
		internal string Calculate()
		{
			// The reply code is stripped as NtlmChallenge does; the rest is the base64 challenge.
			byte[] challenge = Convert.FromBase64String(challengeReply.Substring(ShortCodes.Code09.Length).Trim());
			byte[] hash = new HMACMD5(Encoding.UTF8.GetBytes(password)).ComputeHash(challenge);
			StringBuilder answer = new StringBuilder(userName).Append(' ');
			foreach (byte b in hash)
			{
				answer.Append(b.ToString("x2"));
			}
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(answer.ToString()));
		}
	}
}

using System.Net.Sockets;
using System.Security.Cryptography;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Class header.
	/// </summary>
	internal abstract class Md4HashBase : HashAlgorithm
	{
		/// <summary>
		/// Class constructor.
		/// </summary>
		protected Md4HashBase()
		{
			// The digest size is 128 bits, which matches the 16-byte digest produced by Md4Hash.
			this.HashSizeValue = 128;
		}

		/// <summary>
		/// Class overloaded method
		/// </summary>
		/// <returns></returns>
		internal static Md4HashBase Create()
		{
			// The name given is MD5, but the framework MD5 does not derive from Md4HashBase, so
			// the fallback Md4Hash is used.
			return CreateByName("System.Security.Cryptography.MD5");
		}

		/// <summary>
		/// Class overloaded method.
		/// </summary>
		/// <param name="algName"></param>
		/// <returns></returns>
		internal static Md4HashBase CreateByName(string algName)
		{
			object obj = CryptoConfig.CreateFromName(algName);
			if (!(obj is Md4HashBase))
			{
				obj = new Md4Hash();
			}
			return (Md4HashBase) obj;
		}
	} 
}

using System;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace aspNetEmailInternal
{
	/// <summary>
	/// Class header.
	/// </summary>
	internal class Md4Hash : Md4HashBase
	{
		private uint[] state;
		private byte[] buffer;
		private uint[] count;
		private uint[] x;
		private byte[] digestBits;
		/// <summary>
		/// Class constructor.
		/// </summary>
		public Md4Hash()
		{
			state = new uint[4];
			count = new uint[2];
			buffer = new byte[0x40];
			digestBits = new byte[0x10];
			x = new uint[0x10];
			this.Initialize();
		}
		/// <summary>
		/// Class overloaded method.
		/// </summary>
		public override void Initialize()
		{
			count[0] = 0;
			count[1] = 0;
			state[0] = 0x67452301;
			state[1] = 0xefcdab89;
			state[2] = 0x98badcfe;
			state[3] = 0x10325476;
			Array.Clear(buffer, 0, 0x40);
			Array.Clear(x, 0, 0x10);
		}

		/// <summary>
		/// Class override method.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="ibStart"></param>
		/// <param name="cbSize"></param>
		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			// num is the number of bytes already buffered, taken as the bit count divided by 8,
			// modulo 64.
			uint num = (count[0] >> 3) & 0x3f;
			count[0] += (uint) (cbSize << 3);
			// If the low word is smaller than the bits just added, it wrapped around, so one is
			// carried into the high word.
			if (count[0] < (cbSize << 3))
			{
				count[1]++;
			}
			count[1] += (uint) (cbSize >> 0x1d);
			uint num2 = 0x40 - num;
			int sourceIndex = 0;
			// Once the buffer can be filled, the first block is processed from the buffer and the
			// remaining whole 64-byte blocks straight from the input. Any leftover bytes are
			// buffered.
			if (cbSize >= num2)
			{
				Buffer.BlockCopy(array, ibStart, buffer, (int) num, (int) num2);
				this.Transform(state, buffer, 0);
				sourceIndex = (int) num2;
				while ((sourceIndex + 0x3f) < cbSize)
				{
					this.Transform(state, array, ibStart + sourceIndex);
					sourceIndex += 0x40;
				}
				num = 0;
			}
			Buffer.BlockCopy(array, ibStart + sourceIndex, buffer, (int) num, cbSize - sourceIndex);
		}

		/// <summary>
		/// Class override method.
		/// </summary>
		/// <returns></returns>
		protected override byte[] HashFinal()
		{
			// The bit length is captured before padding, because padding would change count.
			byte[] destinationArray = new byte[8];
			Md4Hash.Encode(destinationArray, count);
			uint num = (count[0] >> 3) & 0x3f;
			// The padding brings the length to 56 modulo 64, so the 8-byte length ends a block.
			// For example, 10 buffered bytes give 46 padding bytes, and 60 give 60.
			uint cbSize = (num < 0x38L) ? (((uint) 0x38) - num) : (((uint) 120) - num);
			this.HashCore(this.Padding((int) cbSize), 0, (int) cbSize);
			this.HashCore(destinationArray, 0, 8);
			Md4Hash.Encode(digestBits, state);
			// The state is reset after finishing, so the instance can hash again. The returned
			// digest array is shared between calls.
			this.Initialize();
			return digestBits;
		}

		private byte[] Padding(int nLength)
		{
			if (nLength > 0)
			{
				byte[] buffer = new byte[nLength];
				buffer[0] = 0x80;
				return buffer;
			}
			return null;
		}

		/// <summary>
		/// F picks z or y depending on the bits of x. G is the majority function. H is parity.
		/// </summary>
		private uint F(uint x, uint y, uint z)
		{
			return ((x & y) | (~x & z));
		}

		private uint G(uint x, uint y, uint z)
		{
			return (((x & y) | (x & z)) | (y & z));
		}

		private uint H(uint x, uint y, uint z)
		{
			return ((x ^ y) ^ z);
		}

		private uint ROTATE_LEFT(uint x, byte n)
		{
			return ((x << (int) n) | (x >> (int) (0x20 - n)));
		}

		private void FF(ref uint a, uint b, uint c, uint d, uint x, byte s)
		{
			a += this.F(b, c, d) + x;
			a = this.ROTATE_LEFT(a, s);
		}

		private void GG(ref uint a, uint b, uint c, uint d, uint x, byte s)
		{
			// 0x5a827999 and 0x6ed9eba1 are the MD4 round-2 and round-3 constants. Round 1 adds no
			// constant.
			a += (this.G(b, c, d) + x) + 0x5a827999U;
			a = this.ROTATE_LEFT(a, s);
		}

		private void HH(ref uint a, uint b, uint c, uint d, uint x, byte s)
		{
			a += (this.H(b, c, d) + x) + 0x6ed9eba1U;
			a = this.ROTATE_LEFT(a, s);
		}

		/// <summary>
		/// Encoding is little-endian, 4 bytes per word. output.Length must be a multiple of 4.
		/// </summary>
		private static void Encode(byte[] output, uint[] input)
		{
			int num = 0;
			int index = 0;
			while (index < output.Length)
			{
				output[index] = (byte) input[num];
				output[index + 1] = (byte) (input[num] >> 8);
				output[index + 2] = (byte) (input[num] >> 0x10);
				output[index + 3] = (byte) (input[num] >> 0x18);
				num++;
				index += 4;
			}
		}

		private static void Decode(uint[] output, byte[] input, int i)
		{
			int index = 0;
			int sourceIndex = i;
			while (index < output.Length)
			{
				output[index] = (uint) ((input[sourceIndex] | (input[sourceIndex + 1] << 8)) | (input[sourceIndex + 2] << 0x10)) | (uint) (input[sourceIndex + 3] << 0x18);
				index++;
				sourceIndex += 4;
			}
		}

		/// <summary>
		/// These are three rounds of 16 steps each, using MD4 word order and shift amounts. Despite
		/// the method name, this is MD4, not MD5.
		/// </summary>
		private void Transform(uint[] state, byte[] block, int i)
		{
			uint num = state[0];
			uint num2 = state[1];
			uint num3 = state[2];
			uint num4 = state[3];
			Md4Hash.Decode(x, block, i);
			this.FF(ref num, num2, num3, num4, x[0], 3);
			this.FF(ref num4, num, num2, num3, x[1], 7);
			this.FF(ref num3, num4, num, num2, x[2], 11);
			this.FF(ref num2, num3, num4, num, x[3], 0x13);
			this.FF(ref num, num2, num3, num4, x[4], 3);
			this.FF(ref num4, num, num2, num3, x[5], 7);
			this.FF(ref num3, num4, num, num2, x[6], 11);
			this.FF(ref num2, num3, num4, num, x[7], 0x13);
			this.FF(ref num, num2, num3, num4, x[8], 3);
			this.FF(ref num4, num, num2, num3, x[9], 7);
			this.FF(ref num3, num4, num, num2, x[10], 11);
			this.FF(ref num2, num3, num4, num, x[11], 0x13);
			this.FF(ref num, num2, num3, num4, x[12], 3);
			this.FF(ref num4, num, num2, num3, x[13], 7);
			this.FF(ref num3, num4, num, num2, x[14], 11);
			this.FF(ref num2, num3, num4, num, x[15], 0x13);
			this.GG(ref num, num2, num3, num4, x[0], 3);
			this.GG(ref num4, num, num2, num3, x[4], 5);
			this.GG(ref num3, num4, num, num2, x[8], 9);
			this.GG(ref num2, num3, num4, num, x[12], 13);
			this.GG(ref num, num2, num3, num4, x[1], 3);
			this.GG(ref num4, num, num2, num3, x[5], 5);
			this.GG(ref num3, num4, num, num2, x[9], 9);
			this.GG(ref num2, num3, num4, num, x[13], 13);
			this.GG(ref num, num2, num3, num4, x[2], 3);
			this.GG(ref num4, num, num2, num3, x[6], 5);
			this.GG(ref num3, num4, num, num2, x[10], 9);
			this.GG(ref num2, num3, num4, num, x[14], 13);
			this.GG(ref num, num2, num3, num4, x[3], 3);
			this.GG(ref num4, num, num2, num3, x[7], 5);
			this.GG(ref num3, num4, num, num2, x[11], 9);
			this.GG(ref num2, num3, num4, num, x[15], 13);
			this.HH(ref num, num2, num3, num4, x[0], 3);
			this.HH(ref num4, num, num2, num3, x[8], 9);
			this.HH(ref num3, num4, num, num2, x[4], 11);
			this.HH(ref num2, num3, num4, num, x[12], 15);
			this.HH(ref num, num2, num3, num4, x[2], 3);
			this.HH(ref num4, num, num2, num3, x[10], 9);
			this.HH(ref num3, num4, num, num2, x[6], 11);
			this.HH(ref num2, num3, num4, num, x[14], 15);
			this.HH(ref num, num2, num3, num4, x[1], 3);
			this.HH(ref num4, num, num2, num3, x[9], 9);
			this.HH(ref num3, num4, num, num2, x[5], 11);
			this.HH(ref num2, num3, num4, num, x[13], 15);
			this.HH(ref num, num2, num3, num4, x[3], 3);
			this.HH(ref num4, num, num2, num3, x[11], 9);
			this.HH(ref num3, num4, num, num2, x[7], 11);
			this.HH(ref num2, num3, num4, num, x[15], 15);
			// The block result is added word by word to the running state, wrapping modulo 2^32.
			state[0] += num;
			state[1] += num2;
			state[2] += num3;
			state[3] += num4;
		}
	} 
}

/*
 * Turns input bytes into a key of chosen length. InitLMD starts a fresh LMDContext, and UpdateLMD
 * folds input bytes into its 256-byte digest and its 16-byte key state. FinaleLMD pads the key
 * state, builds subkeys from the key words with InitEncodeLBC, and passes every 16-byte digest
 * chunk through EncodeLBC before returning the first KeyLength bytes. Calls must run in this
 * order: InitLMD, any number of UpdateLMD calls, then FinaleLMD.
 */
using System;

namespace CYBERO.Utils.Crypt
{
    internal class HashLMD
    {
        /// <summary>
        /// Running state between UpdateLMD calls; it stays null until InitLMD runs, so UpdateLMD
        /// and FinaleLMD need InitLMD first.
        /// </summary>
        public LMDContext Context;
        /// <summary>
        /// Round count and subkeys set by InitEncodeLBC and read by EncodeLBC, so InitEncodeLBC
        /// must run before EncodeLBC.
        /// </summary>
        private LBCContext LBC;

        /// <summary>
        /// 256-byte table, 16 rows of 16, that seeds each new digest; LMDContext clones it, so
        /// updates never change this shared array.
        /// </summary>
        public static byte[] Pi2048 = new byte[]
		{
			0x24, 0x3F, 0x6A, 0x88, 0x85, 0xA3, 0x08, 0xD3,	0x13, 0x19, 0x8A, 0x2E, 0x03, 0x70, 0x73, 0x44,
			0xA4, 0x09, 0x38, 0x22, 0x29, 0x9F, 0x31, 0xD0, 0x08, 0x2E, 0xFA, 0x98, 0xEC, 0x4E, 0x6C, 0x89,
			0x45, 0x28, 0x21, 0xE6, 0x38, 0xD0, 0x13, 0x77, 0xBE, 0x54, 0x66, 0xCF,	0x34, 0xE9, 0x0C, 0x6C,
			0xC0, 0xAC, 0x29, 0xB7, 0xC9, 0x7C, 0x50, 0xDD, 0x3F, 0x84, 0xD5, 0xB5, 0xB5, 0x47, 0x09, 0x17,
			0x92, 0x16, 0xD5, 0xD9, 0x89, 0x79, 0xFB, 0x1B, 0xD1, 0x31, 0x0B, 0xA6, 0x98, 0xDF, 0xB5, 0xAC,
			0x2F, 0xFD, 0x72, 0xDB, 0xD0, 0x1A, 0xDF, 0xB7, 0xB8, 0xE1, 0xAF, 0xED, 0x6A, 0x26, 0x7E, 0x96,
			0xBA, 0x7C, 0x90, 0x45, 0xF1, 0x2C, 0x7F, 0x99, 0x24, 0xA1, 0x99, 0x47, 0xB3, 0x91, 0x6C, 0xF7,
			0x08, 0x01, 0xF2, 0xE2, 0x85, 0x8E, 0xFC, 0x16, 0x63, 0x69, 0x20, 0xD8, 0x71, 0x57, 0x4E, 0x69,
			0xA4, 0x58, 0xFE, 0xA3, 0xF4, 0x93, 0x3D, 0x7E, 0x0D, 0x95, 0x74, 0x8F, 0x72, 0x8E, 0xB6, 0x58,
			0x71, 0x8B, 0xCD, 0x58, 0x82, 0x15, 0x4A, 0xEE, 0x7B, 0x54, 0xA4, 0x1D, 0xC2, 0x5A, 0x59, 0xB5,
			0x9C, 0x30, 0xD5, 0x39, 0x2A, 0xF2, 0x60, 0x13, 0xC5, 0xD1, 0xB0, 0x23, 0x28, 0x60, 0x85, 0xF0,
			0xCA, 0x41, 0x79, 0x18, 0xB8, 0xDB, 0x38, 0xEF, 0x8E, 0x79, 0xDC, 0xB0, 0x60, 0x3A, 0x18, 0x0E,
			0x6C, 0x9E, 0x0E, 0x8B, 0xB0, 0x1E, 0x8A, 0x3E, 0xD7, 0x15, 0x77, 0xC1, 0xBD, 0x31, 0x4B, 0x27,
			0x78, 0xAF, 0x2F, 0xDA, 0x55, 0x60, 0x5C, 0x60,	0xE6, 0x55, 0x25, 0xF3, 0xAA, 0x55, 0xAB, 0x94,
			0x57, 0x48, 0x98, 0x62, 0x63, 0xE8, 0x14, 0x40, 0x55, 0xCA, 0x39, 0x6A, 0x2A, 0xAB, 0x10, 0xB6,
			0xB4, 0xCC, 0x5C, 0x34, 0x11, 0x41, 0xE8, 0xCE, 0xA1, 0x54, 0x86, 0xAF, 0x7C, 0x72, 0xE9, 0x93
        };

		/// <summary>
		/// Entry 0 seeds all four key words in a new LMDContext, and InitEncodeLBC uses entry u to
		/// build subkey row u.
		/// </summary>
		public static uint[] BCSalts = new uint[] { 0x55555555U, 0xAAAAAAAAU, 0x33333333U, 0xCCCCCCCCU };

        public void InitLMD()
		{
			Context = new LMDContext();
		}

		public void UpdateLMD(byte[] KeyBuffer, int BufferSize)
		{
			uint x1, x2, x3, x4;
			LMDContext Context = this.Context;
			// Each byte is XORed into the digest at a position that wraps at 256 and into the key
			// at KeyIndex; only the first BufferSize bytes of KeyBuffer are read.
			for (int index = 0; index < BufferSize; index++)
			{
				byte num = (byte)((int)Context.Digest[Context.DigestIndex] ^ (int)KeyBuffer[index]);
				Context.Digest[Context.DigestIndex] = num;
				Context.DigestIndex++;
				if (Context.DigestIndex == Context.Digest.Length)
					Context.DigestIndex = 0;
				Context.Key[Context.KeyIndex] = (byte)((int)Context.Key[Context.KeyIndex] ^ (int)KeyBuffer[index]);
				Context.WriteKey();
				Context.KeyIndex++;
				// After eight key bytes the key words are remixed: loaded in reverse order,
				// stirred by four passes of add and xor-shift steps, then stored back into KeyInts
				// and the Key bytes so both views agree.
				if (Context.KeyIndex == Context.Key.Length / 2)
				{
					x1 = Context.KeyInts[3];
					x2 = Context.KeyInts[2];
					x3 = Context.KeyInts[1];
					x4 = Context.KeyInts[0];
					for(int i=0; i<=3;i++)
					{
						x1 += x4; x4 += x1; x1 ^= (x1 >> 7);
						x2 += x1; x1 += x2; x2 ^= (x2 << 13);
						x3 += x2; x2 += x3; x3 ^= (x3 >> 17);
						x4 += x3; x3 += x4; x4 ^= (x4 << 9);
						x1 += x4; x4 += x1; x1 ^= (x1 >> 3);
						x2 += x1; x1 += x2; x2 ^= (x2 << 7);
						x3 += x2; x2 += x3; x3 ^= (x4 >> 15);
						x4 += x3; x3 += x4; x4 ^= (x4 << 11);
					}
					Context.KeyInts[0] = x1;
					Context.WriteKeyBack(0);
					Context.KeyInts[1] = x2;
					Context.WriteKeyBack(1);
					Context.KeyInts[2] = x3;
					Context.WriteKeyBack(2);
					Context.KeyInts[3] = x4;
					Context.WriteKeyBack(3);
					Context.KeyIndex = 0;
				}
			}
			// LMDContext is a class, so this stores the same object that was already changed in
			// place.
			this.Context = Context;
		}

		public byte[] FinaleLMD(int KeyLength)
		{
			byte[] Buffer = new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 };
			// KeyIndex is 0 to 7 here, so 1 to 8 padding bytes go in and the last one fills the
			// eight-byte group and triggers the remix; with KeyIndex 3, the bytes 1,0,0,0,0 are
			// absorbed.
			UpdateLMD(Buffer, Buffer.Length - Context.KeyIndex);
			InitEncodeLBC(Context.KeyInts, 8, true);
			// The digest is 256 bytes, so sixteen 16-byte chunks are each encoded and written back
			// in place as four words in BitConverter byte order.
			for (int i = 0; i < Context.Digest.Length / 16; i++)
			{
				byte[] temp = new byte[16];
				Array.Copy(Context.Digest, i * 16, temp, 0, 16);
				uint[] t = EncodeLBC(temp);
				byte[] t2 = new byte[t.Length * 4];
				for (int j = 0; j < 4; j++)
					Array.Copy(System.BitConverter.GetBytes(t[j]), 0, t2, j * t.Length, t.Length);
				Array.Copy(t2, 0, Context.Digest, i * t2.Length, t2.Length);
			}
			byte[] ret = new byte[KeyLength];
			// KeyLength must not exceed the 256-byte digest, or the copy throws.
			Array.Copy(Context.Digest, 0, ret, 0, KeyLength);
			return ret;
		}

		/// <summary>
		/// Builds one row of eight subkey words per salt: each row starts from the four key words
		/// interleaved with that salt, and eight passes of add, shift and XOR steps spread them.
		/// aKey needs at least four words.
		/// </summary>
		public void InitEncodeLBC(uint[] aKey, int aRounds, bool aEncrypt)
		{
			LBC = new LBCContext(aRounds, aEncrypt);
			uint x1, x2, x3, x4, x5, x6, x7, x8;
			int u=0;
			while (u < 4)
			{
				x1 = aKey[0];
				x2 = BCSalts[u];
				x3 = aKey[1];
				x4 = BCSalts[u];
				x5 = aKey[2];
				x6 = BCSalts[u];
				x7 = aKey[3];
				x8 = BCSalts[u];
				for (int i = 0; i < 8; i++)
				{
					x1 ^= x2 << 11; x4 += x1; x2 += x3; x2 ^= x3 >> 2;
					x5 += x2; x3 += x4; x3 ^= x4 << 8; x6 += x3; x4 += x5;
					x4 ^= x5 >> 16; x7 += x4; x5 += x6; x5 ^= x6 << 10; x8 += x5;
					x6 += x7; x6 ^= x7 >>  4; x1 += x6; x7 += x8; x7 ^= x8 << 8;
					x2 += x7; x8 += x1; x8 ^= x1 >> 9; x3 += x8; x1 += x2;
				}
				LBC.SubKeysInts[u, 0] = x1;
				LBC.SubKeysInts[u, 1] = x2;
				LBC.SubKeysInts[u, 2] = x3;
				LBC.SubKeysInts[u, 3] = x4;
				LBC.SubKeysInts[u, 4] = x5;
				LBC.SubKeysInts[u, 5] = x6;
				LBC.SubKeysInts[u, 6] = x7;
				LBC.SubKeysInts[u, 7] = x8;
				u++;
			}
		}

		private uint[] EncodeLBC(byte[] Block)
		{
			uint[] Text = {
					BitConverter.ToUInt32(Block, 0),
					BitConverter.ToUInt32(Block, 4),
					BitConverter.ToUInt32(Block, 8),
					BitConverter.ToUInt32(Block, 12)
				};

			uint[] B2 = new uint[2];
			uint[] I = new uint[2];
			uint[] J = new uint[2];
			J[0] = Text[0];
			J[1] = Text[1];
			uint l, m, n, o, p;
			I[0] = Text[2];
			I[1] = Text[3];
			for (int r = 0, q = 0, u = 0; u < LBC.Rounds; u++)
			{
				l = J[0];
				m = LBC.SubKeysInts[r, q++];
				n = J[1];
				o = LBC.SubKeysInts[r, q++];
				if (q == 8)
				{
					r = 1;
					q = 0;
				}
				l += o; o += l; l ^= (l >> 7);
				m += l; l += m; m ^= (m << 13);
				n += m; m += n; n ^= (n >> 17);
				o += n; n += o; o ^= (o << 9);
				l += o; o += l; l ^= (l >> 3);
				m += l; l += m; m ^= (m << 7);
				n += m; m += n; n ^= (o >> 15);
				o += n; n += o; o ^= (o << 11);
				p = l; l = n; n = p;
				p = m; m = o; o = p;
				l += o; o += l; l ^= (l >> 7);
				m += l; l += m; m ^= (m << 13);
				n += m; m += n; n ^= (n >> 17);
				o += n; n += o; o ^= (o << 9);
				l += o; o += l; l ^= (l >> 3);
				m += l; l += m; m ^= (m << 7);
				n += m; m += n; n ^= (o >> 15);
				o += n; n += o; o ^= (o << 11);

				B2 = new uint[] { I[0] ^ l ^ m, I[1] ^ n ^ o };
				I = new uint[] { J[0], J[1] };
				J = new uint[] { B2[0], B2[1] };
			}

			Text[0] = I[0];
			Text[1] = I[1];
			Text[2] = J[0];
			Text[3] = J[1];

			return Text;

		}
	}
}

/*
 * Holds the round count and subkey words for HashLMD's block encoding; Rounds is clamped to 4..16,
 * so 2 becomes 4 and 20 becomes 16.
 */
using System;

namespace CYBERO.Utils.Crypt
{
    public class LBCContext
    {
        public bool Encrypt;
        public byte[] Dummy;
        public int Rounds;
        public byte[,] SubKeys64;
        public uint[,] SubKeysInts;

        public LBCContext(int aRounds, bool aEncrypt)
        {
            Dummy = new byte[3];
            Rounds = Math.Max(4, Math.Min(16, aRounds));
            Encrypt = aEncrypt;
            SubKeys64 = new byte[16, 8];
            SubKeysInts = new uint[4, 8];
        }
    }
}

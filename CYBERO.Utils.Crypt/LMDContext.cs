/*
 * Holds the running state for HashLMD: a 256-byte digest cloned from HashLMD.Pi2048, a 16-byte key
 * with a four-word view in KeyInts, and a write position for each. WriteKey and WriteKeyBack keep
 * the key bytes and words in step after either one changes.
 */
using System;
using System.Text;

namespace CYBERO.Utils.Crypt
{
    public class LMDContext
    {
        public int DigestIndex = 0;
        public byte[] Digest;
        public int KeyIndex = 0;
        public uint[] KeyInts;
        public byte[] Key;

        public LMDContext()
        {
            DigestIndex = 0;
            Digest = (byte[])HashLMD.Pi2048.Clone();
            KeyIndex = 0;
            KeyInts = new uint[4];
            Key = new byte[16];
            KeyInts[0] = HashLMD.BCSalts[0];
            WriteKeyBack(0);
            KeyInts[1] = HashLMD.BCSalts[0];
            WriteKeyBack(1);
            KeyInts[2] = HashLMD.BCSalts[0];
            WriteKeyBack(2);
            KeyInts[3] = HashLMD.BCSalts[0];
            WriteKeyBack(3);
        }

        /// <summary>
        /// Rebuilds a word only once its last byte has been written; for example, KeyIndex 7
        /// reloads KeyInts[1] from Key bytes 4 to 7.
        /// </summary>
        public void WriteKey()
        {
            if (KeyIndex == 3)
                KeyInts[0] = BitConverter.ToUInt32(Key, 0);
            else if (KeyIndex == 7)
                KeyInts[1] = BitConverter.ToUInt32(Key, 4);
            else if (KeyIndex == 11)
                KeyInts[2] = BitConverter.ToUInt32(Key, 8);
            else if (KeyIndex == 15)
                KeyInts[3] = BitConverter.ToUInt32(Key, 12);
        }

        /// <summary>
        /// Copies one word into Key at index*4 in BitConverter byte order.
        /// </summary>
        public void WriteKeyBack(int index)
        {
            byte[] temp = BitConverter.GetBytes(KeyInts[index]);
            Array.Copy(temp, 0, Key, index * 4, 4);
        }
    }
}

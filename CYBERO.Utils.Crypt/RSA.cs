using System;
using System.Text;

using System.Numerics;
using System.Linq;


namespace CYBERO.Utils.Crypt
{
    /// <summary>
    /// class to do RSA encryption
    /// </summary>
    public class RSA
    {
        #region init vars
        /// <summary>
        /// key for the RSA
        /// </summary>
        private RsaKey fkey=null;
        /// <summary>
        /// Modulus in BigInteger
        /// </summary>
        private BigInteger modulus = 0;
        /// <summary>
        /// Exponent in BigInteger
        /// </summary>
        private BigInteger exponent = 0;
        /// <summary>
        /// True if the old version should be used (problem with EXE)
        /// </summary>
        public bool UseCryptBugfix = false;
        #endregion

        /// <summary>
        /// gets the key
        /// </summary>
        public RsaKey Key
        {
            get
            {
                return fkey;
            }
        }

        /// <summary>
        /// sets the key
        /// </summary>
        /// <param name="aKey">the rsa key</param>
        public void SetKey(RsaKey aKey)
        {
            fkey = aKey;
            // Both values go through PrepareForBigInteger, so key bytes are read most significant
            // first and always as non-negative.
            modulus = new BigInteger(PrepareForBigInteger(aKey.Modulus));
            exponent = new BigInteger(PrepareForBigInteger(aKey.Exponent));
        }

        /// <summary>
        /// encrypts data
        /// </summary>
        /// <param name="aData">data to encrypt</param>
        /// <returns>encrypted data</returns>
        public string EnCrypt(string aData)
        {
            string s = "";
            if (fkey != null)
            {
                byte[] lTemp = System.Text.Encoding.UTF8.GetBytes(aData);
                byte[] rsadata = this.Crypt(lTemp);
                // The output is the RSA blocks followed by the plain byte length as 4 bytes in
                // BitConverter order, so DeCrypt can cut off padding. 10 bytes with a 128-byte
                // modulus give 128 + 4 = 132 bytes before base64.
                byte[] lCombined = new byte[rsadata.Length + 4];
                Array.Copy(rsadata, 0, lCombined, 0, rsadata.Length);
                Array.Copy(System.BitConverter.GetBytes(lTemp.Length), 0, lCombined, rsadata.Length, 4);
                s = Convert.ToBase64String(lCombined);
            }
            return s;
        }

        /// <summary>
        /// decrypts rsa data
        /// </summary>
        /// <param name="aData">data to decrypt</param>
        /// <returns>decrypted data</returns>
        public string DeCrypt(string aData)
        {
            string s = "";
            if (fkey != null)
            {
                byte[] data = Convert.FromBase64String(aData);
                // The input must hold at least the 4 length bytes.
                byte[] temp = new byte[data.Length - 4];
                Array.Copy(data, 0, temp, 0, temp.Length);
                // This is the same routine as encryption; the direction depends on the exponent in
                // the key.
                byte[] lDecrypted = this.Crypt(temp);
                int lLength = BitConverter.ToInt32(data, data.Length - 4);
                s = System.Text.Encoding.UTF8.GetString(lDecrypted, 0, lLength);
            }
            return s;
        }

        /// <summary>
        /// encrypts or decrypts a block
        /// </summary>
        /// <param name="aData">data</param>
        /// <returns>encrypted/decrypted data</returns>
        private byte[] Crypt(byte[] aData)
        {
            // The block size is the modulus length in bytes. When the data length divides evenly,
            // a full extra block is still added: 256 bytes with a 128-byte modulus give 384.
            int mod = fkey.Modulus.Length;
            byte[] blockdata = new byte[mod];
            int diff = aData.Length % mod;
            byte[] ret = new byte[aData.Length + (mod - diff)];
            for (int i = 0; i < aData.Length; i += mod)
            {
                if (aData.Length > i + mod)
                {
                    // UseCryptBugfix changes both block contents and result placement, so both
                    // sides must use the same setting. Without it, one buffer is reused and a
                    // shorter last chunk keeps the previous chunk's bytes behind it.
                    if (UseCryptBugfix)
                        blockdata = new byte[mod];
                    Array.Copy(aData, i, blockdata, 0, mod);
                }
                else
                {
                    if (UseCryptBugfix)
                        blockdata = new byte[aData.Length - i];
                    Array.Copy(aData, i, blockdata, 0, aData.Length - i);
                }
                BigInteger bi_1 = new BigInteger(PrepareForBigInteger(blockdata));
                byte[] tempdata = BigInteger.ModPow(bi_1, exponent, modulus).ToByteArray();
                // ToByteArray adds a zero sign byte when the top bit is set, giving 129 bytes for
                // a 128-byte modulus. That byte is dropped so the result fits the block.
                if (tempdata[tempdata.Length - 1] == 0 && tempdata.Length > mod)
                    Array.Resize<byte>(ref tempdata, tempdata.Length - 1);
                Array.Reverse(tempdata);
                // ein kürzeres Ergebnis (führende Nullbytes) rechtsbündig in den Block
                Array.Copy(tempdata, 0, ret, UseCryptBugfix ? i : i + mod - tempdata.Length, tempdata.Length);
            }
            return ret;
        }

        /// <summary>
        ///  because RSA is little endian, biginteger is big endian
        /// add extra byte in front of the String
        /// </summary>
        /// <param name="aInput"></param>
        /// <returns></returns>
        public byte[] PrepareForBigInteger(byte[] aInput)
        {
            // Appends 0x00 as a sign byte so the value is never negative, and reverses the input
            // bytes, so {0x01, 0x80} becomes {0x80, 0x01, 0x00}, which BigInteger reads as 384.
            byte[] ret = new byte[aInput.Length + 1];
            Array.Copy(aInput, ret, aInput.Length);
            ret[ret.Length - 1] = 0x00;
            Array.Reverse(ret, 0, aInput.Length);
            return ret;
        }
    }
}

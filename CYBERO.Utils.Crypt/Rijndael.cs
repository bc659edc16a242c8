/*
 * Wraps RijndaelManaged in CBC mode with library padding turned off and supplies its own padding.
 * Encrypt grows the data to whole blocks, always adding at least one byte, and stores in the last
 * byte how many bytes the final partial block holds. It then puts the IV in front of the
 * ciphertext. Decrypt reads that IV back from the front, decrypts the rest and uses the last byte
 * to cut off the padding. Data must therefore be decrypted with the same key and block size it was
 * encrypted with.
 */
using System;
using System.Text;

using System.IO;
using System.Security.Cryptography;

namespace CYBERO.Utils.Crypt
{
    public class Rijndael
    {
        /// <summary>
        /// encryptes the data with the built-in key
        /// blocksize 128 default
        /// </summary>
        /// <param name="aData">data to encrypt</param>
        /// <returns>string with data</returns>
        public string Encrypt(string aData)
        {
            // The UTF-8 bytes go through the fixed-key overload; the decoded Base64 starts with
            // the 16-byte IV.
            Byte[] lData = System.Text.Encoding.UTF8.GetBytes(aData);
            byte[] lResultData = Encrypt(lData);
            return Convert.ToBase64String(lResultData);
        }

        /// <summary>
        /// encrypt data with fix stream
        /// blocksize 128
        /// </summary>
        /// <param name="aData">data to encrypt</param>
        /// <returns>encrypted data</returns>
        public byte[] Encrypt(byte[] aData)
        {
            // placeholder key
            byte[] MyKey = new byte[16];
            MyKey[0] = 0x00;
            MyKey[1] = 0x00;
            MyKey[2] = 0x00;
            MyKey[3] = 0x00;
            MyKey[4] = 0x00;
            MyKey[5] = 0x00;
            MyKey[6] = 0x00;
            MyKey[7] = 0x00;
            MyKey[8] = 0x00;
            MyKey[9] = 0x00;
            MyKey[10] = 0x00;
            MyKey[11] = 0x00;
            MyKey[12] = 0x00;
            MyKey[13] = 0x00;
            MyKey[14] = 0x00;
            MyKey[15] = 0x00;
            // Output of this method can be read back only by Decrypt with these same key bytes at
            // block size 128.
            return Encrypt(aData, MyKey);
        }

        /// <summary>
        /// encrypts data
        /// blocksize 128
        /// </summary>
        /// <param name="aData">data</param>
        /// <param name="aKey">key stream</param>
        /// <returns>encrypted data</returns>
        public byte[] Encrypt(byte[] aData, byte[] aKey)
        {
            RijndaelManaged lRijndaelCipher = new RijndaelManaged();
            // The key must be 16, 24 or 32 bytes, or setting it throws. The IV is never set, so
            // reading it below makes RijndaelManaged generate a random one; that is why it is
            // copied into Result.
            lRijndaelCipher.Key = aKey;
            lRijndaelCipher.Mode = CipherMode.CBC;
            lRijndaelCipher.BlockSize = 128;
            // With no library padding, the code below must hand over whole blocks; a partial block
            // would make FlushFinalBlock throw.
            lRijndaelCipher.Padding = PaddingMode.None;
            ICryptoTransform lEncryptor = lRijndaelCipher.CreateEncryptor(lRijndaelCipher.Key, lRijndaelCipher.IV);

            // There is always one block more than the whole blocks in the data: 20 bytes give
            // 20/16+1 = 2 blocks, or 32 bytes, with the last byte set to 20 % 16 = 4.
            int lSize = aData.Length / (128 / 8);
            ++lSize;
            byte[] lNewdata = new byte[lSize * (128 / 8)];
            Array.Copy(aData, lNewdata, aData.Length);
            // For an exact multiple, such as 32 bytes, a whole zero block is added and the marker
            // stays 0.
            if (aData.Length % (128 / 8) != 0)
                lNewdata[lSize * (128 / 8) - 1] = (byte)(aData.Length % (128 / 8));

            // This is only a starting capacity; the stream grows as needed.
            MemoryStream msEncrypt = new MemoryStream(aData.Length * 2);
            CryptoStream csEncrypt = new CryptoStream(msEncrypt, lEncryptor, CryptoStreamMode.Write);
            csEncrypt.Write(lNewdata, 0, lNewdata.Length);
            csEncrypt.FlushFinalBlock();

            // The result is the IV followed by the ciphertext, which is as long as lNewdata
            // because no padding is added.
            byte[] Result = new byte[msEncrypt.Length + (128 / 8)];
            for (int i = 0; i < (128 / 8); ++i)
                Result[i] = lRijndaelCipher.IV[i];
            msEncrypt.Position = 0;
            // The ciphertext is read before the streams close, because closing the CryptoStream
            // also closes msEncrypt.
            msEncrypt.Read(Result, (128 / 8), (int)msEncrypt.Length);

            csEncrypt.Close();
            msEncrypt.Close();
            return Result;
        }

        /// <summary>
        /// encrypts the data
        /// </summary>
        /// <param name="aData">data to encrypt</param>
        /// <param name="aKey">key stream</param>
        /// <param name="aBlocksize">blocksize</param>
        /// <returns>encrypted data</returns>
        public byte[] Encrypt(byte[] aData, byte[] aKey, int aBlocksize)
        {
            // aBlocksize is in bits and must be a size RijndaelManaged accepts (128, 192 or 256);
            // for example, 192 gives 24 bytes.
            int BlockByte = aBlocksize / 8;
            RijndaelManaged lRijndaelCipher = new RijndaelManaged();
            lRijndaelCipher.Key = aKey;
            lRijndaelCipher.Mode = CipherMode.CBC;
            lRijndaelCipher.BlockSize = aBlocksize;
            lRijndaelCipher.Padding = PaddingMode.None;
            ICryptoTransform lEncryptor = lRijndaelCipher.CreateEncryptor(lRijndaelCipher.Key, lRijndaelCipher.IV);

            int lSize = aData.Length / (BlockByte);
            ++lSize;
            byte[] lNewdata = new byte[lSize * (BlockByte)];
            Array.Copy(aData, lNewdata, aData.Length);
            // The marker is length % BlockByte, at most 31 with 256-bit blocks, so it fits in one
            // byte.
            if (aData.Length % (BlockByte) != 0)
                lNewdata[lSize * (BlockByte) - 1] = (byte)(aData.Length % (BlockByte));

            MemoryStream msEncrypt = new MemoryStream(aData.Length * 2);
            CryptoStream csEncrypt = new CryptoStream(msEncrypt, lEncryptor, CryptoStreamMode.Write);
            csEncrypt.Write(lNewdata, 0, lNewdata.Length);
            csEncrypt.FlushFinalBlock();

            byte[] Result = new byte[msEncrypt.Length + BlockByte];
            for (int i = 0; i < BlockByte; ++i)
                Result[i] = lRijndaelCipher.IV[i];
            msEncrypt.Position = 0;
            msEncrypt.Read(Result, BlockByte, (int)msEncrypt.Length);

            csEncrypt.Close();
            msEncrypt.Close();
            return Result;
        }

        /// <summary>
        /// decrypts the data
        /// blocksize 128
        /// </summary>
        /// <param name="aData">data to decrypt</param>
        /// <param name="aKey">key stream</param>
        /// <returns>decrypted data</returns>
        public byte[] Decrypt(byte[] aData, byte[] aKey)
        {
            RijndaelManaged lRijndaelCipher = new RijndaelManaged();
            lRijndaelCipher.Key = aKey;
            lRijndaelCipher.Mode = CipherMode.CBC;
            lRijndaelCipher.BlockSize = 128;
            lRijndaelCipher.Padding = PaddingMode.None;

            // The first 16 bytes are the IV written by Encrypt, so aData must hold it plus at
            // least one whole block.
            byte[] myIV = new byte[16];
            for (int i = 0; i < 16; ++i)
                myIV[i] = aData[i];
            lRijndaelCipher.IV = myIV;
            ICryptoTransform lEncryptor = lRijndaelCipher.CreateDecryptor(lRijndaelCipher.Key, lRijndaelCipher.IV);

            MemoryStream msEncrypt = new MemoryStream(aData.Length * 2);
            CryptoStream csEncrypt = new CryptoStream(msEncrypt, lEncryptor, CryptoStreamMode.Write);
            // Only the bytes after the IV are decrypted; with PaddingMode.None their count must be
            // a multiple of 16.
            csEncrypt.Write(aData, 16, aData.Length - 16);
            csEncrypt.FlushFinalBlock();

            byte[] DecryptedData = new byte[msEncrypt.Length];
            msEncrypt.Position = 0;
            msEncrypt.Read(DecryptedData, 0, (int)msEncrypt.Length);

            csEncrypt.Close();
            msEncrypt.Close();

            // The last byte is Encrypt's marker: one block is dropped and the marker's count of
            // real bytes is added back. For example, 20 plain bytes gave 32 ciphertext bytes, and
            // 32 - 16 + 4 = 20; a marker of 0 drops the whole added block.
            int lLength = DecryptedData[DecryptedData.Length - 1];
            int lRealData = DecryptedData.Length - 16 + lLength;
            byte[] Result = new byte[lRealData];
            Array.Copy(DecryptedData, Result, lRealData);
            return Result;
        }

        /// <summary>
        /// decrypts the data
        /// </summary>
        /// <param name="aData">data to decrypt</param>
        /// <param name="aKey">keystream</param>
        /// <param name="aBlocksize">blocksize</param>
        /// <returns>decrypted data</returns>
        public byte[] Decrypt(byte[] aData, byte[] aKey, int aBlocksize)
        {
            int BlockByte = aBlocksize / 8;
            RijndaelManaged lRijndaelCipher = new RijndaelManaged();
            lRijndaelCipher.Key = aKey;
            lRijndaelCipher.Mode = CipherMode.CBC;
            lRijndaelCipher.BlockSize = aBlocksize;
            lRijndaelCipher.Padding = PaddingMode.None;

            // The IV is one block long, so aBlocksize must match the value used in Encrypt.
            byte[] myIV = new byte[BlockByte];
            for (int i = 0; i < BlockByte; ++i)
                myIV[i] = aData[i];
            lRijndaelCipher.IV = myIV;
            ICryptoTransform lEncryptor = lRijndaelCipher.CreateDecryptor(lRijndaelCipher.Key, lRijndaelCipher.IV);

            MemoryStream msEncrypt = new MemoryStream(aData.Length * 2);
            CryptoStream csEncrypt = new CryptoStream(msEncrypt, lEncryptor, CryptoStreamMode.Write);
            csEncrypt.Write(aData, BlockByte, aData.Length - BlockByte);
            csEncrypt.FlushFinalBlock();

            byte[] DecryptedData = new byte[msEncrypt.Length];
            msEncrypt.Position = 0;
            msEncrypt.Read(DecryptedData, 0, (int)msEncrypt.Length);

            csEncrypt.Close();
            msEncrypt.Close();

            int lLength = DecryptedData[DecryptedData.Length - 1];
            // This follows the same length rule as the 128-bit Decrypt, with BlockByte in place of
            // 16.
            int lRealData = DecryptedData.Length - BlockByte + lLength;
            byte[] Result = new byte[lRealData];
            Array.Copy(DecryptedData, Result, lRealData);
            return Result;
        }
    }
}

using System;
using System.Text;

namespace CYBERO.Utils.Crypt
{
    /// <summary>
    /// Blowfish-Verschlüsselung von Texten (über CryptStream) und Schlüsselerzeugung (über HashLMD)
    /// </summary>
    public class Blowfish
    {
        /// <summary>
        /// entschlüsselt einen base64-Text mit dem eingebauten Schlüssel; dieser steht nicht in den Quellen,
        /// daher wird nichts entschlüsselt
        /// </summary>
        public string DecodeBL(string aData)
        {
            return "";
        }

        /// <summary>
        /// entschlüsselt einen base64-Text mit dem übergebenen Schlüssel
        /// </summary>
        public string DecodeBL(string aData, byte[] aKey)
        {
            CryptStream lStream = new CryptStream();
            // The zero IV is only a placeholder: DeCrypt takes its chain value from the first
            // block of the data.
            lStream.InitCryptStream(new byte[Global.BlockLen], aData, false, false);
            return lStream.DeCrypt(aKey);
        }

        /// <summary>
        /// erzeugt aus dem Text einen Schlüssel der Länge aLength (LMD-Hash)
        /// </summary>
        public byte[] CreateLMD(string aData, int aLength)
        {
            // The text is hashed as UTF-8 bytes; aLength sets the size of the returned key.
            HashLMD lHash = new HashLMD();
            lHash.InitLMD();
            byte[] lData = Encoding.UTF8.GetBytes(aData);
            lHash.UpdateLMD(lData, lData.Length);
            return lHash.FinaleLMD(aLength);
        }
    }
}

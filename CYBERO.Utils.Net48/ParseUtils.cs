using System;
using System.Collections.Generic;

namespace CYBERO.Utils
{
    /// <summary>
    /// This class offers utility functions for converting data used in parsing by the communication services
    /// </summary>
    public class ParseUtils
    {
        
        /// <summary>
        /// Converty Hex Content, where each char represents a byte. The len of the buffer must be around 2 * the needed converted buffer
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        public static byte[] ConvertHexStrBufferToByteBuffer(byte[] aData )
        {
            List<byte> result = new List<byte>(10);
            try
            {
                // Each input byte is read as one ASCII hex digit, so bytes 0x34 0x31 ("41") become
                // 0x41. An odd trailing byte is ignored, so the result has Length / 2 bytes.
                for (int cnt = 0; cnt < aData.Length - 1; cnt = cnt + 2)
                {
                    char c1 = (char) aData[cnt];
                    char c2 = (char) aData[cnt+1];
                    string s = c1.ToString() + c2.ToString();
                    result.Add(byte.Parse(s, System.Globalization.NumberStyles.HexNumber));
                }
                return result.ToArray();
            }
            catch (Exception )
            {
                // A null buffer or any pair that is not hex gives null rather than an exception.
                // An empty buffer gives an empty array.
                return null;
            }
        }
        /// <summary>
        /// Converts a Char Array to a byte array
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        public static byte[] ConvertHexStrToByteBuffer(string aData)
        {
            List<byte> result = new List<byte>();
            try
            {
                // Works like the byte version: "ABC" gives { 0xAB }, the odd last char is dropped,
                // and null or non-hex input returns null.
                for (int cnt = 0; cnt < aData.Length - 1; cnt = cnt + 2)
                {
                    char c1 = aData[cnt];
                    char c2 = aData[cnt + 1];
                    string s = c1.ToString() + c2.ToString();
                    result.Add(byte.Parse(s, System.Globalization.NumberStyles.HexNumber));
                }
                return result.ToArray();
            }
            catch (Exception )
            {
                return null;
            }
        }
        
    }
}

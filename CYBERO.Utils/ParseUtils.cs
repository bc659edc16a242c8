using System;
using System.Collections.Generic;
using System.Globalization;

namespace CYBERO.Utils
{
    /// <summary>
    ///  parse various objects (in to hex and so on)
    /// </summary>
    public class ParseUtils
    {
        /// <summary>
        /// Converts a Hex-String in a Buffer to real buffer with hex values
        /// e.g. 0xB2, 0xC0 to 0xB2, 0xC0
        /// </summary>
        /// <param name="aData">Input hex buffer</param>
        /// <returns>Output buffer with data</returns>
        public static byte[] ConvertHexStrBufferToByteBuffer(byte[] aData)
        {
            List<byte> localOutBuffer = new List<byte>(10);

            try
            {
                // Steps two characters at a time; an odd last byte is dropped, and an empty buffer
                // gives an empty array.
                for (int i = 0; i < aData.Length - 1; i += 2)
                {
                    byte firstdigit = aData[i];
                    // Each byte is read as one character code, so bytes 0x42, 0x32 form "B2" and
                    // give 0xB2.
                    char seconddigit = (char)aData[i + 1];
                    string tmp = ((char)firstdigit) + seconddigit.ToString();
                    localOutBuffer.Add(byte.Parse(tmp, NumberStyles.HexNumber));
                }

                return localOutBuffer.ToArray();
            }
            catch (Exception)
            {
                // A null buffer or any non-hex character yields null, never a partial result.
                return null;
            }
        }

        /// <summary>
        /// Converts a Hex-String in a Buffer to real buffer with hex values
        /// e.g. "B2C0" to 0xB2, 0xC0
        /// </summary>
        /// <param name="aData">Input hex buffer</param>
        /// <returns>Output buffer with data</returns>
        public static byte[] ConvertHexStrToByteBuffer(string aData)
        {
            List<byte> localOutBuffer = new List<byte>();

            try
            {
                // With an odd length the last character is ignored; "B2C" gives only 0xB2.
                for (int i = 0; i < aData.Length - 1; i += 2)
                {
                    char firstdigit = aData[i];
                    char seconddigit = aData[i + 1];
                    string tmp = firstdigit + seconddigit.ToString();
                    localOutBuffer.Add(byte.Parse(tmp, NumberStyles.HexNumber));
                }

                return localOutBuffer.ToArray();
            }
            catch (Exception)
            {
                // A null string or a non-hex pair such as "G1" makes the whole result null.
                return null;
            }
        }

    }

}

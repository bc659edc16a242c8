using System;
using System.Collections.Generic;
using System.Text;

using CYBERO.Utils.Crypt.Blocks;

namespace CYBERO.Utils.Crypt
{
    /// <summary>
    /// Blowfish in CBC mode over text. Encoded output is the enciphered IV as the first block, then
    /// one block per input block. The last byte of the final plain block holds how many data bytes
    /// that block carries, so the length survives padding. An instance serves one InitCryptStream
    /// plus one EnCrypt or DeCrypt, since the block lists only grow.
    /// </summary>
    public class CryptStream
    {
        /// <summary>
        /// if true, it encodes, it false it is going to decode
        /// </summary>
        private bool Encode;

        /// <summary>
        /// inital vector. For the first it is the IV specified
        /// </summary>
        private byteBlock IV;

        /// <summary>
        /// count of all blocks in the input stream
        /// </summary>
        private int count = 0;

        /// <summary>
        /// stream of the input data
        /// </summary>
        private List<byteBlock> streaminput = new List<byteBlock>();
        private List<byteBlock> StreamInput
        {
            get
            {
                return streaminput;
            }
        }

        /// <summary>
        /// stream of the output data
        /// </summary>
        private List<byteBlock> streamoutput = new List<byteBlock>();
        private List<byteBlock> StreamOutput
        {
            get
            {
                return streamoutput;
            }
        }

        /// <summary>
        /// eventhandler if debug should written
        /// </summary>
        public event Global.ShowArrayEventHandler ShowArray = null;

        /// <summary>
        /// should we only debug
        /// </summary>
        private bool DebugON = false;

        /// <summary>
        /// length of one block
        /// </summary>
        private static int BlockLen = Global.BlockLen;

        /// <summary>
        /// inits the cryptstream
        /// </summary>
        /// <param name="aVI">IV used to crypt first block</param>
        /// <param name="aSource">input stream</param>
        /// <param name="aEncode">true if it should encode</param>
        /// <param name="aDebugON">true if debug should written</param>
        public void InitCryptStream(byte[] aVI, string aSource, bool aEncode, bool aDebugON)
        {
            bool lNoError = true;
            DebugON = aDebugON;
            Encode = aEncode;
            IV = new byteBlock(aVI, aVI.Length);

            byte[] lData = null;
            if (Encode)
            {
                // Empty text still yields one block (all zero, length 0), so the output is never
                // just the IV.
                if (aSource != "")
                    lData = System.Text.Encoding.UTF8.GetBytes(aSource);
                else
                {
                    // leerer Text: nur der Längenblock (Länge 0)
                    lData = new byte[0];
                    InsertEmptyBlock();
                }
            }
            else
            {
                try
                {
                    lData = System.Convert.FromBase64String(aSource);
                }
                catch (Exception ex)
                {
                    lNoError = false;
                    throw new Exception(ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }

            if (lNoError)
            {
                RaiseEvent("aData", lData);
                // With 8-byte blocks, 13 bytes give one full block plus a block with 5 data bytes
                // and last byte 5. 16 bytes give two full blocks plus an appended zero block.
                for (int i = 0; i < lData.Length; i += BlockLen)
                {
                    byte[] lTemp = new byte[BlockLen];
                    if (i + BlockLen <= lData.Length)
                    {
                        Array.Copy(lData, i, lTemp, 0, BlockLen);
                        InsertBlockIN(lTemp);
                        // A full last block leaves no room for the length byte, hence the extra
                        // zero block, which means 0 bytes.
                        if (Encode)
                            //if next is not full then insert empty so we know the length of the data
                            if (i + BlockLen == lData.Length)
                                InsertEmptyBlock();
                    }
                    else if (i + BlockLen > lData.Length)
                    {
                        int lLength = lData.Length - i;
                        lTemp = GenerateEmptyBlock();
                        Array.Copy(lData, i, lTemp, 0, lLength);
                        // A partial block always has at least one free byte, so its last byte can
                        // hold the length. This fits in a byte only while BlockLen is at most 256.
                        lTemp[lTemp.Length - 1] = (byte)lLength;
                        InsertBlockIN(lTemp);
                    }
                }
            }
        }

        /// <summary>
        /// makes the crypting
        /// </summary>
        /// <param name="aKey">the keystream</param>
        /// <returns>string with data</returns>
        public string EnCrypt(byte[] aKey)
        {
            Simias.Encryption.Blowfish lBF= new Simias.Encryption.Blowfish(aKey, Global.TachoCryptFunc);
            byte[] lIVcrypted = new byte[BlockLen];
            // The IV is enciphered and written out first. The cipher block, not the plain IV,
            // becomes the chain value, and DeCrypt reads it back from block 0.
            IV.Reverse();
            Array.Copy(IV.Context, lIVcrypted, BlockLen);

            RaiseEvent("ivcrypt", lIVcrypted);
            lBF.Encipher(lIVcrypted, BlockLen);

            InsertBlockOUT(lIVcrypted);
            RaiseEvent("ivcrypt", lIVcrypted);
            IV = new byteBlock(lIVcrypted, BlockLen);

            for (int i = 0; i < count; i++)
            {
                RaiseEvent("temp", StreamInput[i].Context);
                // Each plain block is XORed with the previous cipher block before enciphering.
                byte[] lCrBlock = XOR(IV.Context, StreamInput[i].Context);
                RaiseEvent("xor", lCrBlock);
                lBF.Encipher(lCrBlock, BlockLen);
                RaiseEvent("en", lCrBlock);
                InsertBlockOUT(lCrBlock);

                IV = new byteBlock(lCrBlock, BlockLen);
            }

            return toString();
        }

        /// <summary>
        /// decrypts the stream
        /// </summary>
        /// <param name="aKey">key array</param>
        /// <returns>decrypted string</returns>
        public string DeCrypt(byte[] aKey)
        {
            Simias.Encryption.Blowfish lBF = new Simias.Encryption.Blowfish(aKey, Global.TachoCryptFunc);
            byte[] lIVcrypted = new byte[BlockLen];
            // Block 0 is used as the chain value without deciphering. Decoding needs at least two
            // blocks, otherwise reading the last output block in toString fails.
            Array.Copy(StreamInput[0].Context, lIVcrypted, BlockLen);
            IV = new byteBlock(StreamInput[0].Context, BlockLen);
            RaiseEvent("IV", IV.Context);
            
            for (int i = 1; i < count; i++)
            {
                byte[] lNext = new byte[BlockLen];
                Array.Copy(StreamInput[i].Context, lNext, BlockLen);
                lBF.Decipher(lNext, BlockLen);

                byteBlock lBlock = new byteBlock(XOR(IV.Context, lNext), BlockLen);
                RaiseEvent("tempxor", lBlock.Context);
                InsertBlockOUT(lBlock.Context);
                // The chain value is the cipher block taken from the input, not the deciphered
                // one.
                IV = new byteBlock(StreamInput[i].Context, BlockLen);
            }

            return toString();
        }

        /// <summary>
        /// xors to blocks
        /// </summary>
        /// <param name="aArray1">first block</param>
        /// <param name="aArray2">second block</param>
        /// <returns>xord block</returns>
        private byte[] XOR(byte[] aArray1, byte[] aArray2)
        {
            byte[] lReturn = null;
            // Blocks of unequal length give null.
            if (aArray1.Length == aArray2.Length)
            {
                lReturn = new byte[aArray1.Length];
                for (int i = 0; i < aArray1.Length; i++)
                {
                    byte t = (byte)(aArray1[i] ^ aArray2[i]);
                    lReturn[i] = t;
                }
            }
            return lReturn;
        }

        /// <summary>
        /// converts the output stream into a string
        /// </summary>
        /// <returns>base64 string when encoding, decrypted string when decoding</returns>
        private string toString()
        {
            byte[] ret = null;
            int lEmpty = 0;
            foreach (byteBlock x in StreamOutput)
            {
                x.Reverse();
            }
            // When decoding, the last byte of the final block says how many of its bytes are data.
            // With 8-byte blocks, two full blocks followed by a block ending in 5 give 2*8+5 = 21
            // bytes.
            if (!Encode)
            {
                //calculate the lenght of empty values       
                byte t = StreamOutput[StreamOutput.Count - 1].Context[BlockLen - 1];
                lEmpty = t;
                ret = new byte[((StreamOutput.Count - 1) * BlockLen) + lEmpty];
            }
            else
                ret = new byte[StreamOutput.Count * BlockLen];

            for (int i = 0; i < StreamOutput.Count; i++)
            {
                if (i == StreamOutput.Count - 1 && !Encode)
                {
                    // A length of 0 (the appended zero block) copies nothing from the last block.
                    if (lEmpty > 0 && lEmpty < 8)
                        Array.Copy(StreamOutput[i].Context, 0, ret, (i * BlockLen), lEmpty);
                }
                else
                    Array.Copy(StreamOutput[i].Context, 0, ret, i * BlockLen, BlockLen);
            }

            if (Encode)
                return System.Convert.ToBase64String(ret);
            else
            {
                return System.Text.Encoding.UTF8.GetString(ret, 0, ret.Length);
            }
        }

        /// <summary>
        /// raises an event to write a debug log
        /// </summary>
        /// <param name="aMsg">Message</param>
        /// <param name="aData">data of the input</param>
        private void RaiseEvent(string aMsg, byte[] aData)
        {
            // Debug output is only produced when enabled and a handler is attached.
            if (DebugON)
                if(ShowArray != null)
                    ShowArray(this, aMsg + ": " + BitConverter.ToString(aData, 0, aData.Length));
        }

        /// <summary>
        /// insert in the input stream
        /// </summary>
        /// <param name="aData">data to crypt</param>
        private void InsertBlockIN(byte[] aData)
        {
            byteBlock lBlock = new byteBlock(aData, aData.Length);
            lBlock.Reverse();
            streaminput.Add(lBlock);
            RaiseEvent("IN", lBlock.Context);
            count++;
        }

        /// <summary>
        /// insert in the output stream
        /// </summary>
        /// <param name="aData">crypted data</param>
        private void InsertBlockOUT(byte[] aData)
        {
            streamoutput.Add(new byteBlock(aData, aData.Length));
            RaiseEvent("OUT", aData);
        }

        /// <summary>
        /// to insert an empty block since the data is decrypted after that the CryptStreams knows the lenght of the original data
        /// </summary>
        private void InsertEmptyBlock()
        {
            streaminput.Add(new byteBlock(GenerateEmptyBlock(), BlockLen));
            count++;
        }

        /// <summary>
        /// generates an empty block
        /// </summary>
        /// <returns>byte[] that is an empty block</returns>
        private byte[] GenerateEmptyBlock()
        {
            byte[] lReturn = new byte[BlockLen];
            for (int i = 0; i < lReturn.Length; i++) lReturn[i] = 0;
            return lReturn;
        }
    }
}

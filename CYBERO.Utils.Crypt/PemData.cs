using System;

using System.IO;

namespace CYBERO.Utils.Crypt
{
    public class PemData
    {
        public byte[] Modulus;
        public byte[] PublicExponent;
        public byte[] PrivateExponent;
        public byte[] Prime1;
        public byte[] Prime2;
        public byte[] Exponent1;
        public byte[] Exponent2;
        public byte[] Coefficient;

        /// <summary>
        /// if true, all data are loaded
        /// </summary>
        private bool Inited = false;

        /// <summary>
        /// loads the base64 encoded pem data from rsa server
        /// </summary>
        /// <param name="aPemData">base64 encoding string</param>
        /// <returns>true if everything was okay</returns>
        public bool LoadPemData(string aPemData)
        {
            bool TR=true;
            // Invalid base64 throws here and is not reported through the return value.
            byte[] PrivKey = Convert.FromBase64String(aPemData);
            BinaryReader binr = new BinaryReader(new MemoryStream(PrivKey));
            try
            {
                byte bt = 0;
                ushort twobytes = 0;
                twobytes = binr.ReadUInt16();
                // A DER SEQUENCE with a long-form length. ReadUInt16 is little endian, so the
                // bytes 30 81 read as 0x8130. One or two length bytes are skipped without being
                // checked.
                if (twobytes == 0x8130)		//data read as little endian order (actual data order for Sequence is 30 81)
                    binr.ReadByte();	//advance 1 byte
                else if (twobytes == 0x8230)
                    binr.ReadInt16();	//advance 2 bytes
                else
                {
                    TR=false;
                }
                if (TR)
                {
                    twobytes = binr.ReadUInt16();
                    // The bytes 02 01 are an INTEGER of length 1, the version, which must be 00.
                    if (!(twobytes == 0x0102))
                    {
                        TR = false;
                    }
                }
                if (TR)
                {
                    bt = binr.ReadByte();
                    if (bt != 0x00)
                    {
                        TR = false;
                    }
                }
                if (TR)
                {
                    // The eight integers follow the fixed RSA private key order. A wrong tag gives
                    // size 0 and an empty array.
                    this.Modulus = binr.ReadBytes(this.GetIntegerSize(binr));
                    this.PublicExponent = binr.ReadBytes(this.GetIntegerSize(binr));
                    this.PrivateExponent = binr.ReadBytes(this.GetIntegerSize(binr));
                    this.Prime1 = binr.ReadBytes(this.GetIntegerSize(binr));
                    this.Prime2 = binr.ReadBytes(this.GetIntegerSize(binr));
                    this.Exponent1 = binr.ReadBytes(this.GetIntegerSize(binr));
                    this.Exponent2 = binr.ReadBytes(this.GetIntegerSize(binr));
                    this.Coefficient = binr.ReadBytes(this.GetIntegerSize(binr));
                    // A read past the end throws from ReadByte, leaving earlier fields set and
                    // Inited false.
                    Inited = true;
                }

            }
            finally
            { 
                // Closing the reader also closes the MemoryStream.
                binr.Close();
            }
            return TR;
        }

        /// <summary>
        /// Returns the INTEGER content length without its leading zero bytes. The reader is left on
        /// the first nonzero content byte.
        /// </summary>
        private int GetIntegerSize(BinaryReader binr)
        {
            byte bt = 0;
            int count = 0;
            bt = binr.ReadByte();
            if (bt != 0x02)		//expect integer
                return 0;
            bt = binr.ReadByte();

            // 0x81 means one length byte follows, 0x82 means two big-endian bytes. These are
            // reversed for BitConverter, so on little-endian machines 01 01 gives 257.
            if (bt == 0x81)
                count = binr.ReadByte();// data size in next byte
            else
                if (bt == 0x82)
                {
                    byte[] temp = binr.ReadBytes(2);
                    Array.Reverse(temp);
                    count = BitConverter.ToInt16(temp, 0);//data size in next 2 bytes
                }
                else
                    count = bt;		// we already have the data size
            // Each leading 00 shortens count by one.
            while (binr.ReadByte() == 0x00)
            {	//remove high order zeros in data
                count -= 1;
            }
            // Steps back over the first nonzero byte so that ReadBytes includes it.
            binr.BaseStream.Seek(-1, SeekOrigin.Current);		//last ReadByte wasn't a removed zero, so back up a byte
            return count;
        }

        /// <summary>
        /// gets the public key data
        /// </summary>
        /// <returns>RsaKey with public key</returns>
        public RsaKey GetPublicKey()
        {
            // Stays null until LoadPemData succeeds. The arrays are shared with this object, not
            // copied.
            RsaKey r = null;
            if (Inited)
            {
                r = new RsaKey();
                r.Exponent = this.PublicExponent;
                r.Modulus = this.Modulus;
            }
            return r;
        }

        /// <summary>
        /// gets the private key data
        /// </summary>
        /// <returns>RsaKey with private key</returns>
        public RsaKey GetPrivateKey()
        {
            RsaKey r = null;
            if (Inited)
            {
                r = new RsaKey();
                r.Exponent = this.PrivateExponent;
                r.Modulus = this.Modulus;
            }
            return r;
        }
    }
}

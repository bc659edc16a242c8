/*
 * Base for wire packets. A subclass parses its fields from the front of a receive buffer and
 * exposes its encoded bytes through Buffer, whose length BasePacketConnection uses as the number
 * of bytes the packet consumed.
 */
using System;

namespace CYBERO.Utils.Networking
{
    #region base packet

    public abstract class BasePacket
    {
        #region abstract methods

        public abstract PacketParseResult Parse(byte[] aBuffer, int aLength);

        #endregion


        #region properties

        public byte[] Buffer
        {
            get { return GetBuffer(); }
        }

        #endregion


        #region fields

        protected byte[] buffer = new byte[8];

        #endregion


        #region ctor

        public BasePacket()
        {
        }

        /// <summary>
        /// Copies the given bytes into an array of exactly their length, so the packet does not
        /// share the caller's array.
        /// </summary>
        public BasePacket(byte[] aBuffer)
        {
            Array.Resize<byte>(ref buffer, aBuffer.Length);
            Array.Copy(aBuffer, 0, buffer, 0, buffer.Length);
        }
        #endregion


        #region virtual methods

        public virtual byte[] GetBuffer()
        {
            return buffer;
        }

        #endregion
    }
#endregion
}

/*
 * Base for one packet type: the packet's bytes live in buffer, which starts as 8 bytes or as a
 * copy of a given array. Parse, left to subclasses, reads a packet from received input, and
 * GetBuffer supplies the bytes that are sent and the length consumed when parsing.
 */
using System;

namespace CYBERO.Utils.Networking
{
    public abstract class BasePacket
    {
        protected byte[] buffer = new byte[8];

        public byte[] Buffer
        {
            get
            {
                return GetBuffer();
            }
        }

        public BasePacket()
        {
        }

        public BasePacket(byte[] aBuffer)
        {
            Array.Resize(ref this.buffer, aBuffer.Length);
            Array.Copy(aBuffer, 0, this.buffer, 0, this.buffer.Length);
        }
        public abstract PacketParseResult Parse(byte[] aBuffer, int aLength);

        public virtual byte[] GetBuffer()
        {
            return buffer;
        }
    }
}

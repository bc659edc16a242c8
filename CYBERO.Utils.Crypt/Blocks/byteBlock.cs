using System;
using System.Text;

namespace CYBERO.Utils.Crypt.Blocks
{
    /// <summary>
    /// contains one block with bytes
    /// </summary>
    public class byteBlock
    {
        /// <summary>
        /// Copied from Global.BlockLen once, when this type is first used; later changes to
        /// Global.BlockLen do not reach it.
        /// </summary>
        public static int BlockLen = Global.BlockLen;

        /// <summary>
        /// left side of the block
        /// </summary>
        private byte[] Xl;
        public byte[] XL
        {
            get
            {
                return Xl;
            }
            set
            {
                Xl = value;
            }
        }

        /// <summary>
        /// right side of the block
        /// </summary>
        private byte[] Xr;
        public byte[] XR
        {
            get
            {
                return Xr;
            }
            set
            {
                Xr = value;
            }
        }

        /// <summary>
        /// returns a block with Xl and Xr
        /// </summary>
        public byte[] Context
        {
            get
            {
                return GetBlock();
            }
        }

        /// <summary>
        /// Constructor: inits a Block with the uints
        /// </summary>
        /// <param name="aXl">left part</param>
        /// <param name="aXr">right part</param>
        public byteBlock(uint aXl, uint aXr)
        {
            // BitConverter uses the machine's byte order, so each half is 4 bytes, which matches
            // BlockLen / 2 only while BlockLen is 8.
            Xl = BitConverter.GetBytes(aXl);
            Xr = BitConverter.GetBytes(aXr);
        }

        /// <summary>
        /// constructor: inits a Block with a byte array
        /// </summary>
        /// <param name="aData">byte array</param>
        /// <param name="aLength">length of the data</param>
        public byteBlock(byte[] aData, int aLength)
        {
            // For any other length both halves stay null, and GetBlock, Context and Reverse then
            // throw.
            if (aLength == BlockLen)
            {
                int lPos = BlockLen / 2;
                Xl = new byte[lPos];
                // The halves are copies, so later changes to aData do not affect the block.
                Array.Copy(aData, 0, Xl, 0, lPos);
                Xr = new byte[lPos];
                Array.Copy(aData, lPos, Xr, 0, lPos);
            }
        }

        /// <summary>
        /// combines Xl and Xr
        /// </summary>
        /// <returns>combines two halfs to one block</returns>
        public byte[] GetBlock()
        {
            int lPos = BlockLen / 2;
            byte[] lBlock = new byte[BlockLen];
            // Each half must hold at least BlockLen / 2 bytes. With BlockLen 8, XL fills bytes
            // 0..3 and XR fills bytes 4..7.
            Array.Copy(XL, lBlock, lPos);
            Array.Copy(XR, 0, lBlock, lPos, lPos);
            return lBlock;
        }

        /// <summary>
        /// reverses the array
        /// </summary>
        public void Reverse()
        {
            // Each half is reversed in place and keeps its side, e.g. bytes 0..7 become
            // 3,2,1,0,7,6,5,4.
            Array.Reverse(XL);
            Array.Reverse(XR);
        }
    }
}

/*
 * Holds one block as two 32-bit halves, left and right, each readable and writable through its
 * property; byteBlock keeps the same halves as byte arrays instead.
 */
namespace CYBERO.Utils.Crypt.Blocks
{
    /// <summary>
    /// contains one block with uints
    /// </summary>
    public class uintBlock
    {
        /// <summary>
        /// Copied from Global.BlockLen once, when the type is initialized, so later changes to
        /// Global.BlockLen do not reach it.
        /// </summary>
        public static int BlockLen = Global.BlockLen;

        private uint Xl = 0;
        public uint XL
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
        private uint Xr = 0;
        public uint XR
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
        /// Constructor
        /// </summary>
        /// <param name="aXl">left part</param>
        /// <param name="aXr">right part</param>
        public uintBlock(uint aXl, uint aXr)
        {
            Xl = aXl;
            Xr = aXr;
        }
    }
}

namespace CYBERO.Utils.Crypt
{
    /// <summary>
    /// These are mutable statics. byteBlock and uintBlock copy BlockLen when first used, so later
    /// changes don't reach them.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// the delegate is used to raise an event to show the blocks for the crypting
        /// </summary>
        /// <param name="sender">eventhandler</param>
        /// <param name="data">information what happens</param>
        public delegate void ShowArrayEventHandler(object sender, string data);

        public static int TachoCryptFunc = 100;
        /// <summary>
        /// lenght of on block
        /// </summary>
        public static int BlockLen = 8;
        public static int KeyLen = 16;
    }
}

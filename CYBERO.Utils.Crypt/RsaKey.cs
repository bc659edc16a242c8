namespace CYBERO.Utils.Crypt
{
    /// <summary>
    /// class to hold RSA key data
    /// </summary>
    public class RsaKey
    {
        /// <summary>
        /// the exponent
        /// </summary>
        public byte[] Exponent;

        /// <summary>
        /// the modulus
        /// </summary>
        public byte[] Modulus;
    }
}

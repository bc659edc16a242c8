// Stand-in for Simias.Encryption.Blowfish (the Blowfish cipher of the Simias project), which is not served
// here: it hands on to the Blowfish engine of BouncyCastle. Encipher and Decipher work in place on the whole
// 8-byte blocks of the buffer. The second constructor argument (the caller's cipher function number) selects
// nothing here.
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace Simias.Encryption
{
    public class Blowfish
    {
        private readonly BlowfishEngine encryptor = new BlowfishEngine();
        private readonly BlowfishEngine decryptor = new BlowfishEngine();

        public Blowfish(byte[] aKey, int aFunction)
        {
            encryptor.Init(true, new KeyParameter(aKey));
            decryptor.Init(false, new KeyParameter(aKey));
        }

        public void Encipher(byte[] aData, int aLength)
        {
            for (int i = 0; i + 8 <= aLength; i += 8)
            {
                encryptor.ProcessBlock(aData, i, aData, i);
            }
        }

        public void Decipher(byte[] aData, int aLength)
        {
            for (int i = 0; i + 8 <= aLength; i += 8)
            {
                decryptor.ProcessBlock(aData, i, aData, i);
            }
        }
    }
}

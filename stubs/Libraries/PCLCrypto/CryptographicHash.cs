// Stands in for PCLCrypto's CryptographicHash (the PCLCrypto package), over System.Security.Cryptography's IncrementalHash.
using System.Security.Cryptography;

namespace PCLCrypto
{
    public class CryptographicHash
    {
        private readonly IncrementalHash hash;

        internal CryptographicHash(IncrementalHash hash)
        {
            this.hash = hash;
        }

        public void Append(byte[] data)
        {
            hash.AppendData(data);
        }

        public byte[] GetValueAndReset()
        {
            return hash.GetHashAndReset();
        }
    }
}

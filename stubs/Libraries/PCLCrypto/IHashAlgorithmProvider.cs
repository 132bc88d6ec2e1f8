// Stands in for PCLCrypto's IHashAlgorithmProvider (the PCLCrypto package): SHA-256 from System.Security.Cryptography.
using System.Security.Cryptography;

namespace PCLCrypto
{
    public interface IHashAlgorithmProvider
    {
        byte[] HashData(byte[] data);
    }

    internal class Sha256Provider : IHashAlgorithmProvider
    {
        public byte[] HashData(byte[] data)
        {
            return SHA256.HashData(data);
        }
    }
}

// Stands in for PCLCrypto's IMacAlgorithmProvider (the PCLCrypto package): HMAC-SHA1 from System.Security.Cryptography.
using System.Security.Cryptography;

namespace PCLCrypto
{
    public interface IMacAlgorithmProvider
    {
        CryptographicHash CreateHash(byte[] keyMaterial);
    }

    internal class HmacSha1Provider : IMacAlgorithmProvider
    {
        public CryptographicHash CreateHash(byte[] keyMaterial)
        {
            return new CryptographicHash(IncrementalHash.CreateHMAC(HashAlgorithmName.SHA1, keyMaterial));
        }
    }
}

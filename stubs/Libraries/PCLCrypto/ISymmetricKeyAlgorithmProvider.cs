// Stands in for PCLCrypto's ISymmetricKeyAlgorithmProvider (the PCLCrypto package): AES-CBC-PKCS7 keys from
// System.Security.Cryptography, with PCLCrypto's zero IV (Backup.cs gives none).
using System.Security.Cryptography;

namespace PCLCrypto
{
    public interface ISymmetricKeyAlgorithmProvider
    {
        ICryptographicKey CreateSymmetricKey(byte[] keyMaterial);
    }

    internal class AesCbcPkcs7Provider : ISymmetricKeyAlgorithmProvider
    {
        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial)
        {
            var aes = Aes.Create();
            aes.Key = keyMaterial;
            aes.IV = new byte[16];
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return new AesKey { Aes = aes };
        }
    }

    internal class AesKey : ICryptographicKey
    {
        public Aes Aes;
    }
}

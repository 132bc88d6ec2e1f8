// Stands in for PCLCrypto's WinRTCrypto (the PCLCrypto package): the algorithm providers Backup.cs opens,
// handing on to System.Security.Cryptography.
using System;

namespace PCLCrypto
{
    public static class WinRTCrypto
    {
        public static class SymmetricKeyAlgorithmProvider
        {
            // Only AES-CBC with PKCS7 padding is used.
            public static ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithmName name, SymmetricAlgorithmMode mode, SymmetricAlgorithmPadding padding)
            {
                // Name, mode and padding are ignored, so any request gets AES-CBC with PKCS7.
                // PCLCrypto instead opens the algorithm asked for. The hash and MAC providers
                // below likewise ignore their argument and always return SHA-256 and HMAC-SHA1.
                return new AesCbcPkcs7Provider();
            }
        }

        public static class HashAlgorithmProvider
        {
            // Only SHA-256 is used.
            public static IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm)
            {
                return new Sha256Provider();
            }
        }

        public static class MacAlgorithmProvider
        {
            // Only HMAC-SHA1 is used.
            public static IMacAlgorithmProvider OpenAlgorithm(MacAlgorithm algorithm)
            {
                return new HmacSha1Provider();
            }
        }

        public static class CryptographicEngine
        {
            public static ICryptoTransform CreateEncryptor(ICryptographicKey key)
            {
                return new CryptoTransform(((AesKey)key).Aes.CreateEncryptor());
            }

            public static ICryptoTransform CreateDecryptor(ICryptographicKey key)
            {
                return new CryptoTransform(((AesKey)key).Aes.CreateDecryptor());
            }
        }

        public static class CryptographicBuffer
        {
            public static string EncodeToBase64String(byte[] buffer)
            {
                return Convert.ToBase64String(buffer);
            }
        }
    }
}

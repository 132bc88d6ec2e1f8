// Stands in for CryptSharp's Crypter (the CryptSharp package); bcrypt itself is done by BCrypt.Net-Next.
namespace CryptSharp
{
    public static class Crypter
    {
        public static BlowfishCrypter Blowfish { get; } = new BlowfishCrypter();
    }
}

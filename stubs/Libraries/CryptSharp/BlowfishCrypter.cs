// Stands in for CryptSharp's BlowfishCrypter (the CryptSharp package): bcrypt with a fresh salt of the given
// number of rounds, in CryptSharp's "$2a$" form, computed by BCrypt.Net-Next.
namespace CryptSharp
{
    public class BlowfishCrypter
    {
        public string Crypt(string password, CrypterOptions options)
        {
            // A missing Rounds option throws here, unlike CryptSharp, which falls back to a
            // default.
            var salt = BCrypt.Net.BCrypt.GenerateSalt((int)options[CrypterOption.Rounds], 'a');
            return BCrypt.Net.BCrypt.HashPassword(password, salt);
        }
    }
}

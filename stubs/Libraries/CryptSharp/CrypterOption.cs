// Stands in for CryptSharp's CrypterOption keys (the CryptSharp package).
namespace CryptSharp
{
    public enum CrypterOption
    {
        /// <summary>
        /// Only Rounds is defined here; CryptSharp offers more option keys.
        /// </summary>
        Rounds
    }
}

// Stands in for PCLCrypto's CryptoStreamMode (the PCLCrypto package); only the values Backup.cs uses.
namespace PCLCrypto
{
    public enum CryptoStreamMode
    {
        Read,
        Write
    }
}

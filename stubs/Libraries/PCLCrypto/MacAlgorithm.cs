// Stands in for PCLCrypto's MacAlgorithm (the PCLCrypto package); only the values Backup.cs uses.
namespace PCLCrypto
{
    public enum MacAlgorithm
    {
        HmacSha1
    }
}

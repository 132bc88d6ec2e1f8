// Stands in for PCLCrypto's HashAlgorithm (the PCLCrypto package); only the values Backup.cs uses.
namespace PCLCrypto
{
    public enum HashAlgorithm
    {
        Sha256
    }
}

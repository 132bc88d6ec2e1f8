// Stands in for PCLCrypto's SymmetricAlgorithmName (the PCLCrypto package); only the values Backup.cs uses.
namespace PCLCrypto
{
    public enum SymmetricAlgorithmName
    {
        Aes
    }
}

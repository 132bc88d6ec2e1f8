// Stands in for PCLCrypto's SymmetricAlgorithmMode (the PCLCrypto package); only the values Backup.cs uses.
namespace PCLCrypto
{
    public enum SymmetricAlgorithmMode
    {
        Cbc
    }
}

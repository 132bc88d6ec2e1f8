// Stands in for PCLCrypto's SymmetricAlgorithmPadding (the PCLCrypto package); only the values Backup.cs uses.
namespace PCLCrypto
{
    public enum SymmetricAlgorithmPadding
    {
        PKCS7
    }
}

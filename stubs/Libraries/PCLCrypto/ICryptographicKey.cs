// Stands in for PCLCrypto's ICryptographicKey (the PCLCrypto package).
namespace PCLCrypto
{
    public interface ICryptographicKey
    {
    }
}

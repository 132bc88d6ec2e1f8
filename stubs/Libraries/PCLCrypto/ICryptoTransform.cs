// Stands in for PCLCrypto's ICryptoTransform (the PCLCrypto package): wraps System.Security.Cryptography's transform.
namespace PCLCrypto
{
    public interface ICryptoTransform
    {
    }

    internal class CryptoTransform : ICryptoTransform
    {
        internal readonly System.Security.Cryptography.ICryptoTransform Transform;

        internal CryptoTransform(System.Security.Cryptography.ICryptoTransform transform)
        {
            Transform = transform;
        }
    }
}

// Stands in for PCLCrypto's CryptoStream (the PCLCrypto package): System.Security.Cryptography's CryptoStream
// over the transform CryptographicEngine made.
namespace PCLCrypto
{
    public class CryptoStream : System.Security.Cryptography.CryptoStream
    {
        public CryptoStream(System.IO.Stream stream, ICryptoTransform transform, CryptoStreamMode mode)
            : base(stream, ((CryptoTransform)transform).Transform, (System.Security.Cryptography.CryptoStreamMode)mode)
        {
        }
    }
}

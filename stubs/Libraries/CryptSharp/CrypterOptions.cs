// Stands in for CryptSharp's CrypterOptions (the CryptSharp package).
using System.Collections.Generic;

namespace CryptSharp
{
    public class CrypterOptions : Dictionary<CrypterOption, object>
    {
    }
}

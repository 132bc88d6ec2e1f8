// Stands in for ModernHttpClient's NativeMessageHandler (the ModernHttpClient package), which hands requests to
// the platform's native HTTP stack; here .NET's own handler does that work.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}

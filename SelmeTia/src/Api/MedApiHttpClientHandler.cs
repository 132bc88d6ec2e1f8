/*
 * Concrete handler with no behavior of its own: it passes the three token callbacks straight to
 * the authenticating base class.
 */
using System;
using System.Threading.Tasks;

namespace SelmeTia.Api
{
    public class MedApiHttpClientHandler : AuthenticatingHttpClientHandler
    {
        public MedApiHttpClientHandler(Func<Task<string>> accessTokenGetter,
                                       Func<Task<string>> clientTokenGetter,
                                       Func<Task> accessTokenExpired)
            : base(accessTokenGetter, clientTokenGetter, accessTokenExpired)
        { }
    }
}

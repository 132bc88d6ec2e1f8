/*
 * Sends HTTP requests with token handling: any request that has an Authorization header gets it
 * replaced by a Bearer token from one of two getters, chosen by whether the header reads "Client".
 * If the server answers 401 to such a request, the response is disposed, the expiry callback runs,
 * and the request is sent once more through the same token lookup. Subclasses add only
 * construction.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace SelmeTia.Api
{
    public abstract class AuthenticatingHttpClientHandler : GeneralManagedHttpClientHandler
    {
        private readonly Func<Task<string>> accessTokenGetter;
        private readonly Func<Task<string>> clientTokenGetter;
        private readonly Func<Task> accessTokenExpired;

        private const Boolean logApiCalls = false;

        public AuthenticatingHttpClientHandler(Func<Task<string>> accessTokenGetter, Func<Task<string>> clientTokenGetter, Func<Task> accessTokenExpired)
        {
            // Only accessTokenGetter is checked here; the other two callbacks are stored as given.
            if (accessTokenGetter == null)
                throw new ArgumentNullException(nameof(accessTokenGetter));
            this.accessTokenGetter = accessTokenGetter;
            this.clientTokenGetter = clientTokenGetter;
            this.accessTokenExpired = accessTokenExpired;
        }

        #region Request and response logging

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {

            var response = await PerformRequest(request, cancellationToken).ConfigureAwait(false);

            var authHeader = request.Headers.Authorization;

            // Requests without an Authorization header get a 401 back unchanged, and the retry
            // below happens at most once because its response is returned as is.
            if (response.StatusCode == HttpStatusCode.Unauthorized && authHeader != null)
            {
                response.Dispose();
                // The expiry callback runs before the retry, which fetches a token from a getter
                // again.
                await accessTokenExpired.Invoke(); 
                return await PerformRequest(request, cancellationToken).ConfigureAwait(false);
            }

            return response;
        }

        private async Task<HttpResponseMessage> PerformRequest(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Prepare request to remote API:
            // Add authorization header to the request
            var authHeader = request.Headers.Authorization;

            if (authHeader != null)
            {
                // Get actual token
                string token;
                // A header built from the bare scheme "Client" prints exactly "Client"; any other
                // value, for example "User" or "Bearer abc", takes the access token getter
                // instead.
                if (authHeader.ToString().Equals("Client"))
                {
                    token = await clientTokenGetter.Invoke().ConfigureAwait(false);
                }
                else
                {
                    token = await accessTokenGetter.Invoke().ConfigureAwait(false);
                }

                Logger.Log("Using token for: " + request.RequestUri);
                // The scheme is overwritten with "Bearer" and the fetched token becomes its
                // parameter.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            // Send request to proper API using Handler

            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            // Return
            return response;
        }

        /// <summary>
        /// Hands this handler instance to the caller's callback so it can apply settings such as a
        /// proxy.
        /// </summary>
        public void SetProxy(System.Action<AuthenticatingHttpClientHandler> proxySettingMethod)
        {
            proxySettingMethod(this);
        }

        #endregion
    }
}

// Stands in for Microsoft.WindowsAzure.MobileServices.MobileServiceInvalidOperationException (the
// Microsoft.Azure.Mobile.Client package): a request the server did not answer with success.
using System;
using System.Net.Http;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        internal MobileServiceInvalidOperationException(string message, HttpResponseMessage response)
            : base(message)
        {
            Response = response;
        }

        public HttpResponseMessage Response { get; }
    }
}

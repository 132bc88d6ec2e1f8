// Stands in for Microsoft.WindowsAzure.MobileServices.Sync.MobileServicePushFailedException (the
// Microsoft.Azure.Mobile.Client package): a push that was cancelled or had operations refused.
using System;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public class MobileServicePushFailedException : Exception
    {
        internal MobileServicePushFailedException(PushCompletionResult pushResult)
            : base("Push operation has failed. See the PushResult for details.")
        {
            PushResult = pushResult;
        }

        public PushCompletionResult PushResult { get; }
    }
}

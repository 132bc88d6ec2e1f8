// Stands in for Microsoft.WindowsAzure.MobileServices.Sync.PushCompletionResult (the
// Microsoft.Azure.Mobile.Client package): how a push ended and the operations the server refused.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public class PushCompletionResult
    {
        internal PushCompletionResult(IList<MobileServiceTableOperationError> errors, MobileServicePushStatus status)
        {
            Errors = new ReadOnlyCollection<MobileServiceTableOperationError>(errors);
            Status = status;
        }

        public MobileServicePushStatus Status { get; }

        public ReadOnlyCollection<MobileServiceTableOperationError> Errors { get; }
    }
}

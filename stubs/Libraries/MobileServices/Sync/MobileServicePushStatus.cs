// Stands in for Microsoft.WindowsAzure.MobileServices.Sync.MobileServicePushStatus (the
// Microsoft.Azure.Mobile.Client package): how a push ended.
namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public enum MobileServicePushStatus
    {
        Complete = 0,
        CancelledByNetworkError = 3,
        CancelledByAuthenticationError = 4
    }
}

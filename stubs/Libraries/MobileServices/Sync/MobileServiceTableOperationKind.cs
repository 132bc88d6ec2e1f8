// Stands in for Microsoft.WindowsAzure.MobileServices.Sync.MobileServiceTableOperationKind (the
// Microsoft.Azure.Mobile.Client package); the values are the "kind" column of __operations.
namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public enum MobileServiceTableOperationKind
    {
        Insert = 0,
        Update = 1,
        Delete = 2
    }
}

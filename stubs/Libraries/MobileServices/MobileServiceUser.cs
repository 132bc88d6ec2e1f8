// Stands in for Microsoft.WindowsAzure.MobileServices.MobileServiceUser (the Microsoft.Azure.Mobile.Client
// package): the user whose token goes with every request as X-ZUMO-AUTH.
namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceUser
    {
        public MobileServiceUser(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; }

        public string MobileServiceAuthenticationToken { get; set; }
    }
}

// Stands in for Xamarin.Essentials' BrowserLaunchMode (the Xamarin.Essentials package).
namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred
    }
}

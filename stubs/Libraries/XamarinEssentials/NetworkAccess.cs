// Stands in for Xamarin.Essentials' NetworkAccess (the Xamarin.Essentials package).
namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Internet
    }
}

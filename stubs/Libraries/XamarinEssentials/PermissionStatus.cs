// Stands in for Xamarin.Essentials' PermissionStatus (the Xamarin.Essentials package).
namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Granted
    }
}

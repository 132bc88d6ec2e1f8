// Stands in for Xamarin.Essentials' Connectivity (the Xamarin.Essentials package): asks this machine's
// network interfaces instead of the phone's.
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None;
    }
}

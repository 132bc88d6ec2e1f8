// Stands in for Xamarin.Essentials' Browser (the Xamarin.Essentials package). There is no browser here: it
// prints the address the app asks to open.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("Browser: open " + uri + " (" + launchMode + ")");
            return Task.CompletedTask;
        }
    }
}

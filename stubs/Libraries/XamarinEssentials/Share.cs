// Stands in for Xamarin.Essentials' Share (the Xamarin.Essentials package). There is no share sheet here: it
// prints the title and the file the app hands over.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine("Share: " + request.Title + ": " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }
}

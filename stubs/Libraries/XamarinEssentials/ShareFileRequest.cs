// Stands in for Xamarin.Essentials' ShareFileRequest (the Xamarin.Essentials package).
namespace Xamarin.Essentials
{
    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }
}

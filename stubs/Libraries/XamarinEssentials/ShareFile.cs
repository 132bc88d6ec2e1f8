// Stands in for Xamarin.Essentials' ShareFile (the Xamarin.Essentials package).
namespace Xamarin.Essentials
{
    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            // Any path is kept here, even null or blank; Xamarin.Essentials' ShareFile rejects a
            // null or blank path.
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}

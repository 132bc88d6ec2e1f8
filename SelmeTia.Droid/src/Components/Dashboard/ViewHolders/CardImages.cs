/*
 * Picks the image source from the content string itself. An empty value, or a drawable name that
 * cannot be found, hides the view.
 */
using Android.Widget;
using Com.Nostra13.Universalimageloader.Core;

namespace SelmeTia.Droid.Components.Dashboard.ViewHolders
{
    /// <summary>
    /// Shows the image of a card's content: an address is loaded, any other value names a drawable of the app.
    /// </summary>
    static class CardImages
    {
        public static void Show(ImageView imageView, string image)
        {
            if (imageView == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(image))
            {
                imageView.Visibility = Android.Views.ViewStates.Gone;
                return;
            }

            imageView.Visibility = Android.Views.ViewStates.Visible;
            // Web and file addresses go to Universal Image Loader, which loads the image into the
            // view.
            if (image.StartsWith("http://") || image.StartsWith("https://") || image.StartsWith("file://"))
            {
                ImageLoader.Instance.DisplayImage(image, imageView);
                return;
            }

            var context = imageView.Context;
            // The name is lower-cased because drawable names are lower case, so "Icon_Info" looks
            // up "icon_info". GetIdentifier returns 0 when no drawable has that name.
            var resourceId = context.Resources.GetIdentifier(image.ToLower(), "drawable", context.PackageName);
            if (resourceId != 0)
            {
                imageView.SetImageResource(resourceId);
            }
            else
            {
                imageView.Visibility = Android.Views.ViewStates.Gone;
            }
        }
    }
}

using Android.Widget;

namespace SelmeTia.Droid.Helpers
{
    public static class ImageViewExtensions
    {
        /// <summary>
        /// Shows the drawable a view model names (by its resource name, or a web address or a file), tinted with a
        /// colour resource; no name clears the image.
        /// </summary>
        public static void SetResourceDrawable(this ImageView imageView, string resource, int colorResource)
        {
            // Null or empty clears the image, so a reused view never keeps the previous one.
            if (string.IsNullOrEmpty(resource))
            {
                imageView.SetImageDrawable(null);
                return;
            }

            ImageHelper.LoadOrShowLocal(resource, imageView, true, colorResource);
        }
    }
}

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using SelmeTia.Models.Intakes;

namespace SelmeTia.Droid.Helpers
{
    public static class BitmapHelpers
    {
        /// <summary>
        /// Tints the image of an ImageView with a colour resource.
        /// </summary>
        public static void FilterColorImageView(this Context context, ImageView imageView, int colorResource)
        {
            if (imageView == null)
            {
                return;
            }
            // Without a context the view's own context is used. SrcAtop tints only the drawn
            // pixels, so the image keeps its shape.
            imageView.SetColorFilter(ResourceHelper.GetInstance.GetColor(context ?? imageView.Context, colorResource), PorterDuff.Mode.SrcAtop);
        }

        public static void FilterColorImageView(this ImageView imageView, int colorResource)
        {
            if (imageView == null)
            {
                return;
            }
            FilterColorImageView(imageView.Context, imageView, colorResource);
        }

        /// <summary>
        /// Tints a drawable with a colour resource.
        /// </summary>
        public static void FilterColorDrawables(Context context, Drawable drawable, int colorResource)
        {
            drawable?.SetColorFilter(ResourceHelper.GetInstance.GetColor(context, colorResource), PorterDuff.Mode.SrcAtop);
        }

        /// <summary>
        /// Tints the drawables left, above, right and below the text of a button.
        /// </summary>
        public static void ColorButtonDrawables(Context context, Button button, int colorResource)
        {
            if (button == null)
            {
                return;
            }
            // GetCompoundDrawables always gives four entries, null where a side has no drawable.
            // FilterColorDrawables skips those.
            foreach (var drawable in button.GetCompoundDrawables())
            {
                FilterColorDrawables(context ?? button.Context, drawable, colorResource);
            }
        }

        public static int dpToPx(this Context context, int dp)
        {
            return ResourceHelper.DpToPixels(context, dp);
        }

        /// <summary>
        /// The drawable of a moment icon (named after the icon type in lower case).
        /// </summary>
        public static int GetResourceDrawable(Context context, IconType icon)
        {
            // The enum name is lower-cased, so each IconType value needs a drawable of that name;
            // otherwise 0 comes back.
            return GetResourceDrawable(context, icon.ToString());
        }

        /// <summary>
        /// The drawable with this name, 0 if there is none.
        /// </summary>
        public static int GetResourceDrawable(Context context, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }
            // GetIdentifier returns 0 when no drawable has this name. Resource names are lower
            // case, hence ToLower.
            return context.Resources.GetIdentifier(name.ToLower(), "drawable", context.PackageName);
        }

        /// <summary>
        /// Loads an image file scaled down to about the size asked (turned upright as the camera saved it).
        /// </summary>
        public static Bitmap LoadAndResizeBitmap(this string fileName, int width, int height)
        {
            return ImageHelper.ScaleBitmap(fileName, width, height);
        }

        /// <summary>
        /// Colours the round label with a medicine's code in the medicine's own colour (the app's colour if it has none).
        /// </summary>
        public static void SetMedicineCodeColor(this TextView textView, string color)
        {
            if (textView == null)
            {
                return;
            }

            // Color.ParseColor takes "#RRGGBB" or "#AARRGGBB" and throws on text it can't parse.
            var medicineColor = string.IsNullOrEmpty(color)
                ? ResourceHelper.GetInstance.GetColor(textView.Context, Resource.Color.colorPrimary)
                : Color.ParseColor(color);

            // Tinting the background keeps its round shape. Without a background the whole view is
            // filled instead.
            if (textView.Background != null)
            {
                textView.Background.SetColorFilter(medicineColor, PorterDuff.Mode.SrcAtop);
            }
            else
            {
                textView.SetBackgroundColor(medicineColor);
            }
        }
    }
}

using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;

namespace SelmeTia.Droid.Components.Generic.Abstracts
{
    /// <summary>
    /// A smooth scroller that scrolls slowly and stops with the target item at the top, so the user sees where the list goes.
    /// </summary>
    public class SlowScroller : LinearSmoothScroller
    {
        private const float MillisecondsPerInch = 100f;

        public SlowScroller(Context context) : base(context)
        {
        }

        protected override int VerticalSnapPreference => SnapToStart;

        /// <summary>
        /// Returns milliseconds per pixel: 100 ms per inch divided by the screen density. On a 480
        /// dpi screen that is 100 / 480 ≈ 0.21 ms per pixel; 160 dpi is assumed when no metrics are
        /// given.
        /// </summary>
        protected override float CalculateSpeedPerPixel(DisplayMetrics displayMetrics)
        {
            return MillisecondsPerInch / (displayMetrics == null ? 160f : displayMetrics.DensityDpi);
        }
    }
}

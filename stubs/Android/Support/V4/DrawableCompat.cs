// Stands in for android.support.v4.graphics.drawable.DrawableCompat: the tint given to a drawable is kept with it.
using System.Runtime.CompilerServices;

namespace Android.Support.V4.Graphics.Drawable
{
    public static partial class DrawableCompat
    {
        sealed class TintState
        {
            public int? Tint;
        }

        static readonly ConditionalWeakTable<Android.Graphics.Drawables.Drawable, TintState> tints =
            new ConditionalWeakTable<Android.Graphics.Drawables.Drawable, TintState>();

        // From API 23 the support library wraps nothing: the drawable itself takes the tint.
        public static Android.Graphics.Drawables.Drawable Wrap(Android.Graphics.Drawables.Drawable drawable)
        {
            return drawable;
        }

        public static Android.Graphics.Drawables.Drawable Unwrap(Android.Graphics.Drawables.Drawable drawable)
        {
            return drawable;
        }

        public static void SetTint(Android.Graphics.Drawables.Drawable drawable, int tint)
        {
            if (drawable == null)
            {
                return;
            }
            var state = tints.GetValue(drawable, d => new TintState());
            state.Tint = tint;
        }

        /// <summary>The tint colour set on the drawable, null if none.</summary>
        public static int? GetTint(Android.Graphics.Drawables.Drawable drawable)
        {
            return drawable != null && tints.TryGetValue(drawable, out var state) ? state.Tint : null;
        }
    }
}

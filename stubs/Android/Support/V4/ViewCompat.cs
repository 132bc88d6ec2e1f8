// Stands in for android.support.v4.view.ViewCompat, GravityCompat and MotionEventCompat: static helpers over the stand-in's views.
using Android.Views;

namespace Android.Support.V4.View
{
    public static partial class ViewCompat
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Android.Views.View, object> nestedScrollingDisabled =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Android.Views.View, object>();

        public static bool IsAttachedToWindow(Android.Views.View view)
        {
            return view.IsAttachedToWindow;
        }

        public static void SetNestedScrollingEnabled(Android.Views.View view, bool enabled)
        {
            nestedScrollingDisabled.Remove(view);
            if (!enabled)
            {
                nestedScrollingDisabled.Add(view, new object());
            }
        }

        public static bool IsNestedScrollingEnabled(Android.Views.View view)
        {
            return !nestedScrollingDisabled.TryGetValue(view, out _);
        }

        public static void SetElevation(Android.Views.View view, float elevation)
        {
            view.Elevation = elevation;
        }

        public static float GetElevation(Android.Views.View view)
        {
            return view.Elevation;
        }

        /// <summary>
        /// Attachment stands in for layout here; the real method needs a layout pass since
        /// attaching.
        /// </summary>
        public static bool IsLaidOut(Android.Views.View view)
        {
            return view.IsAttachedToWindow;
        }

        /// <summary>
        /// Runs through Post, not on the next animation frame as the real method does.
        /// </summary>
        public static void PostOnAnimation(Android.Views.View view, System.Action action)
        {
            view.Post(action);
        }
    }

    public static partial class MotionEventCompat
    {
        public static MotionEventActions GetActionMasked(MotionEvent e)
        {
            return e.Action & MotionEventActions.Mask;
        }
    }

    public static partial class GravityCompat
    {
        public const int Start = 0x00800003;
        public const int End = 0x00800005;
        public const int RelativeLayoutDirection = 0x00800000;
    }
}

using System;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;

namespace Views
{
    /// <summary>
    /// A ViewPager whose pages the user can only swipe while ScrollEnabled is on (the pharmacy tabs, once a pharmacy is chosen).
    /// </summary>
    public class CustomViewPager : ViewPager
    {
        public CustomViewPager(Context context) : base(context)
        {
        }

        public CustomViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected CustomViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public bool ScrollEnabled { get; set; } = true;

        public override bool OnTouchEvent(MotionEvent e)
        {
            // When scrolling is off, the touch is reported as unhandled and the base pager never
            // sees it, so no page drag can start.
            return ScrollEnabled && base.OnTouchEvent(e);
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // Returning false here lets touches pass to the views on the current page while
            // swiping is disabled.
            return ScrollEnabled && base.OnInterceptTouchEvent(ev);
        }
    }
}

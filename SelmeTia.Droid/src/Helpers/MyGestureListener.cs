/*
 * Turns fling gestures reported by a GestureDetector into swipe callbacks in four directions on an
 * IOnSwipeListener. The axis with the larger movement decides the direction, and a swipe fires
 * only when both the distance and the velocity along that axis exceed 100.
 */
using Android.Views;
using System;

namespace SelmeTia.Droid.Helpers
{
    public class MyGestureListener : GestureDetector.SimpleOnGestureListener
    {
        const int SWIPE_THRESHOLD = 100;
        const int SWIPE_VELOCITY_THRESHOLD = 100;

        IOnSwipeListener OnSwipeListener;

        public MyGestureListener(IOnSwipeListener onSwipeListener)
        {
            OnSwipeListener = onSwipeListener;
        }

        public override bool OnDown(MotionEvent e)
        {
            // Returning true for the down event lets GestureDetector go on to report the fling.
            return true;
        }

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            bool result = false;

            try
            {
                float diffY = e2.GetY() - e1.GetY();
                float diffX = e2.GetX() - e1.GetX();

                // Example: moving 150 px right and 40 px down at 300 px/s horizontally, the
                // horizontal axis dominates, 150 and 300 both exceed 100, and OnSwipeRight is
                // called.
                if (Math.Abs(diffX) > Math.Abs(diffY))
                {
                    if (Math.Abs(diffX) > SWIPE_THRESHOLD && Math.Abs(velocityX) > SWIPE_VELOCITY_THRESHOLD)
                    {
                        if (diffX > 0)
                        {
                            OnSwipeListener?.OnSwipeRight();
                        }
                        else
                        {
                            OnSwipeListener?.OnSwipeLeft();
                        }
                    }

                    result = true;
                }
                else if (Math.Abs(diffY) > SWIPE_THRESHOLD && Math.Abs(velocityY) > SWIPE_VELOCITY_THRESHOLD)
                {
                    if (diffY > 0)
                    {
                        OnSwipeListener?.OnSwipeBottom();
                    }
                    else
                    {
                        OnSwipeListener?.OnSwipeTop();
                    }
                }

                // The fling is reported as consumed whether or not a swipe fired; only an
                // exception leaves result false.
                result = true;
            }
            catch (Exception exception)
            {
                // Exceptions are logged and not rethrown, so the gesture detector keeps running.
                Logger.Log(exception);
            }

            return result;
        }
    }
}

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// Told by MyGestureListener in which direction the user swiped.
    /// </summary>
    public interface IOnSwipeListener
    {
        void OnSwipeLeft();

        void OnSwipeRight();

        /// <summary>
        /// Left and Right are the horizontal swipes, Top and Bottom the vertical ones.
        /// </summary>
        void OnSwipeTop();

        void OnSwipeBottom();
    }
}

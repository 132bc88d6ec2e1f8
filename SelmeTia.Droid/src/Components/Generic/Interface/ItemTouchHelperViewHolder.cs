namespace SelmeTia.Droid.Components.Generic.Interface
{
    /// <summary>
    /// A view holder that shows when it is picked up for a drag or swipe, and when it is let go.
    /// </summary>
    public interface ItemTouchHelperViewHolder
    {
        /// <summary>
        /// Called when this holder is picked up for a drag or swipe.
        /// </summary>
        void OnItemSelected();

        /// <summary>
        /// Called when the holder is let go; it undoes what OnItemSelected changed.
        /// </summary>
        void OnItemClear();
    }
}

namespace SelmeTia.Droid.Components.Generic.Interface
{
    /// <summary>
    /// An adapter whose items can be moved (dragged) and dismissed (swiped) through an ItemTouchHelper.
    /// </summary>
    public interface ItemTouchHelperAdapter
    {
        /// <summary>
        /// Called while dragging, with the item's old and new adapter positions.
        /// </summary>
        void onItemMove(int fromPosition, int toPosition);

        /// <summary>
        /// Called when the item at this position is swiped away.
        /// </summary>
        void onItemDismiss(int position);
    }
}

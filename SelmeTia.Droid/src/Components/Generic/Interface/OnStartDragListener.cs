using Android.Support.V7.Widget;

namespace SelmeTia.Droid.Components.Generic.Interface
{
    /// <summary>
    /// Starts dragging a view holder (from its drag handle).
    /// </summary>
    public interface OnStartDragListener
    {
        /// <summary>
        /// The holder passed in is the one whose drag begins.
        /// </summary>
        void OnStartDrag(RecyclerView.ViewHolder viewHolder);
    }
}

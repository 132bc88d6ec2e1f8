/*
 * Lets only message cards be swiped, in the directions the base class gives in SwipeFlags.
 * Dragging is always off, and the footer cannot be moved at all.
 */
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using SelmeTia.Droid.Components.Dashboard.ViewHolders;
using SelmeTia.Droid.Helpers;

namespace SelmeTia.Droid.Components.Dashboard
{
    /// <summary>
    /// Swiping a card of the dashboard sideways dismisses it; cards are not dragged.
    /// </summary>
    public class DashboardItemTouchHelperCallback : SimpleItemTouchHelperCallback
    {
        public DashboardItemTouchHelperCallback(DashboardAdapter adapter) : base(adapter)
        {
        }

        public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            if (!(viewHolder is MessageViewHolder))
            {
                // Zero flags keep the footer fixed, because the touch helper then ignores it.
                return MakeMovementFlags(0, 0);
            }

            return MakeMovementFlags(0, SwipeFlags);
        }
    }
}

/*
 * Replaces the default smooth scroll with a scroller that snaps vertically to the start, so the
 * item being scrolled to ends up aligned with the list's top edge.
 */
using Android.Content;
using Android.Support.V7.Widget;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// A vertical LinearLayoutManager whose smooth scroll puts the target item at the top of the list.
    /// </summary>
    public class SmoothScrollLayoutManager : LinearLayoutManager
    {
        /// <summary>
        /// Kept because a new scroller is built on every smooth-scroll request and needs a context.
        /// </summary>
        private readonly Context _context;

        public SmoothScrollLayoutManager(Context context) : base(context, Vertical, false)
        {
            _context = context;
        }

        public override void SmoothScrollToPosition(RecyclerView recyclerView, RecyclerView.State state, int position)
        {
            var scroller = new TopSnappedSmoothScroller(_context)
            {
                TargetPosition = position
            };
            StartSmoothScroll(scroller);
        }

        class TopSnappedSmoothScroller : LinearSmoothScroller
        {
            public TopSnappedSmoothScroller(Context context) : base(context)
            {
            }

            /// <summary>
            /// SnapToStart lines up the item's top with the list's top, even when the item was
            /// already partly visible.
            /// </summary>
            protected override int VerticalSnapPreference => SnapToStart;
        }
    }
}

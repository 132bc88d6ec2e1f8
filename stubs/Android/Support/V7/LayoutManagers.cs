// Stands in for the RecyclerView layout managers, LinearSmoothScroller and DefaultItemAnimator of android.support.v7.widget.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    public partial class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;
        public const int InvalidOffset = int.MinValue;

        int orientation = Vertical;

        public LinearLayoutManager(Context context) : this(context, Vertical, false)
        {
        }

        /// <summary>
        /// The orientation is stored without the check in the Orientation setter, so an invalid
        /// value is kept. The library's constructor goes through the setter and throws.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Context = context;
            this.orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        /// <summary>
        /// attrs, defStyleAttr and defStyleRes are ignored, which leaves Vertical, no reverse
        /// layout and no stack from end. The library reads orientation, reverseLayout and
        /// stackFromEnd from the attributes.
        /// </summary>
        public LinearLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
        {
            Context = context;
        }

        protected LinearLayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal Context Context { get; }

        public int Orientation
        {
            get => orientation;
            set
            {
                if (value != Horizontal && value != Vertical)
                {
                    throw new ArgumentException("invalid orientation:" + value);
                }
                orientation = value;
            }
        }

        public bool ReverseLayout { get; set; }

        public bool StackFromEnd { get; set; }

        public bool SmoothScrollbarEnabled { get; set; } = true;

        public bool RecycleChildrenOnDetach { get; set; }

        public int InitialPrefetchItemCount { get; set; } = 2;

        /// <summary>The offset asked for with the last ScrollToPositionWithOffset.</summary>
        public int ScrollOffset { get; private set; }

        public override RecyclerView.LayoutParams GenerateDefaultLayoutParams()
        {
            return new RecyclerView.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        }

        public override bool CanScrollVertically()
        {
            return orientation == Vertical;
        }

        public override bool CanScrollHorizontally()
        {
            return orientation == Horizontal;
        }

        public override void ScrollToPosition(int position)
        {
            ScrollOffset = 0;
            base.ScrollToPosition(position);
        }

        public virtual void ScrollToPositionWithOffset(int position, int offset)
        {
            ScrollOffset = offset;
            base.ScrollToPosition(position);
        }

        public override void SmoothScrollToPosition(RecyclerView recyclerView, RecyclerView.State state, int position)
        {
            var scroller = new LinearSmoothScroller(recyclerView.Context);
            scroller.TargetPosition = position;
            StartSmoothScroll(scroller);
        }

        // Headless every item is laid out and on the screen.
        public virtual int FindFirstVisibleItemPosition()
        {
            return ItemCount == 0 || ChildCount == 0 ? RecyclerView.NoPosition : 0;
        }

        public virtual int FindFirstCompletelyVisibleItemPosition()
        {
            return FindFirstVisibleItemPosition();
        }

        public virtual int FindLastVisibleItemPosition()
        {
            return ItemCount == 0 || ChildCount == 0 ? RecyclerView.NoPosition : Math.Min(ItemCount, ChildCount) - 1;
        }

        public virtual int FindLastCompletelyVisibleItemPosition()
        {
            return FindLastVisibleItemPosition();
        }
    }

    public partial class GridLayoutManager : LinearLayoutManager
    {
        int spanCount;
        SpanSizeLookup spanSizeLookup = new DefaultSpanSizeLookup();

        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
            SpanCount = spanCount;
        }

        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
        {
            SpanCount = spanCount;
        }

        protected GridLayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int SpanCount
        {
            get => spanCount;
            set
            {
                if (value < 1)
                {
                    throw new ArgumentException("Span count should be at least 1. Provided " + value);
                }
                spanCount = value;
            }
        }

        public void SetSpanSizeLookup(SpanSizeLookup lookup)
        {
            spanSizeLookup = lookup ?? new DefaultSpanSizeLookup();
        }

        public SpanSizeLookup GetSpanSizeLookup()
        {
            return spanSizeLookup;
        }

        /// <summary>The row of each item, as the span sizes of the lookup place them (the device prints grids by row).</summary>
        public int GetRowOf(int position)
        {
            int row = 0;
            int used = 0;
            for (int i = 0; i <= position; i++)
            {
                int size = Math.Max(1, Math.Min(spanCount, spanSizeLookup.GetSpanSize(i)));
                if (used + size > spanCount)
                {
                    row++;
                    used = 0;
                }
                used += size;
            }
            return row;
        }

        public override RecyclerView.LayoutParams GenerateDefaultLayoutParams()
        {
            return Orientation == Horizontal
                ? new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
                : new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }

        public override RecyclerView.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams lp)
        {
            if (lp is ViewGroup.MarginLayoutParams mlp)
            {
                return new LayoutParams(mlp);
            }
            return new LayoutParams(lp);
        }

        public override bool CheckLayoutParams(RecyclerView.LayoutParams lp)
        {
            return lp is LayoutParams;
        }

        public new partial class LayoutParams : RecyclerView.LayoutParams
        {
            public const int InvalidSpanId = -1;

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.MarginLayoutParams source) : base(source)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public int SpanIndex { get; internal set; } = InvalidSpanId;

            public int SpanSize { get; internal set; }
        }

        public abstract partial class SpanSizeLookup : Java.Lang.Object
        {
            protected SpanSizeLookup()
            {
            }

            protected SpanSizeLookup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public bool SpanIndexCacheEnabled { get; set; }

            public abstract int GetSpanSize(int position);

            public virtual int GetSpanIndex(int position, int spanCount)
            {
                int index = 0;
                for (int i = 0; i < position; i++)
                {
                    int size = GetSpanSize(i);
                    index += size;
                    if (index == spanCount)
                    {
                        index = 0;
                    }
                    else if (index > spanCount)
                    {
                        index = size;
                    }
                }
                int own = GetSpanSize(position);
                return index + own <= spanCount ? index : 0;
            }

            public virtual int GetSpanGroupIndex(int adapterPosition, int spanCount)
            {
                int group = 0;
                int span = 0;
                for (int i = 0; i < adapterPosition; i++)
                {
                    int size = GetSpanSize(i);
                    span += size;
                    if (span == spanCount)
                    {
                        span = 0;
                        group++;
                    }
                    else if (span > spanCount)
                    {
                        span = size;
                        group++;
                    }
                }
                if (span + GetSpanSize(adapterPosition) > spanCount)
                {
                    group++;
                }
                return group;
            }

            /// <summary>
            /// Does nothing, as no cache is kept. GetSpanIndex always recounts from position 0, so
            /// SpanIndexCacheEnabled changes no result.
            /// </summary>
            public void InvalidateSpanIndexCache()
            {
            }
        }

        public sealed partial class DefaultSpanSizeLookup : SpanSizeLookup
        {
            public override int GetSpanSize(int position)
            {
                return 1;
            }
        }
    }

    public partial class StaggeredGridLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public StaggeredGridLayoutManager(int spanCount, int orientation)
        {
            SpanCount = spanCount;
            Orientation = orientation;
        }

        protected StaggeredGridLayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int SpanCount { get; set; }

        /// <summary>
        /// No check here, while the library's setter throws for a value other than Horizontal or
        /// Vertical.
        /// </summary>
        public int Orientation { get; set; }

        public override RecyclerView.LayoutParams GenerateDefaultLayoutParams()
        {
            return Orientation == Horizontal
                ? new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
                : new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }

        public override RecyclerView.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams lp)
        {
            if (lp is ViewGroup.MarginLayoutParams mlp)
            {
                return new LayoutParams(mlp);
            }
            return new LayoutParams(lp);
        }

        public override bool CheckLayoutParams(RecyclerView.LayoutParams lp)
        {
            return lp is LayoutParams;
        }

        public override bool CanScrollVertically()
        {
            return Orientation == Vertical;
        }

        public override bool CanScrollHorizontally()
        {
            return Orientation == Horizontal;
        }

        public new partial class LayoutParams : RecyclerView.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.MarginLayoutParams source) : base(source)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public bool FullSpan { get; set; }
        }
    }

    public partial class LinearSmoothScroller : RecyclerView.SmoothScroller
    {
        public const int SnapToStart = -1;
        public const int SnapToEnd = 1;
        public const int SnapToAny = 0;

        public LinearSmoothScroller(Context context)
        {
            Context = context;
        }

        protected LinearSmoothScroller(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        internal Context Context { get; }

        protected virtual int HorizontalSnapPreference => SnapToAny;

        protected virtual int VerticalSnapPreference => SnapToAny;

        /// <summary>
        /// At density 3 this gives 25/480 ms per pixel, as the library's 25 divided by densityDpi
        /// would. A density below 1 or null metrics counts as 1 here.
        /// </summary>
        protected virtual float CalculateSpeedPerPixel(DisplayMetrics displayMetrics)
        {
            return 25f / (160f * Math.Max(1f, displayMetrics == null ? 1f : displayMetrics.Density));
        }

        /// <summary>
        /// A fixed 0.15 ms per pixel, so 100 px takes 15 ms. The library derives this rate from
        /// CalculateSpeedPerPixel and the display, but here an override of CalculateSpeedPerPixel
        /// has no effect.
        /// </summary>
        protected virtual int CalculateTimeForScrolling(int dx)
        {
            return (int)Math.Ceiling(Math.Abs(dx) * 0.15);
        }

        protected virtual int CalculateTimeForDeceleration(int dx)
        {
            return (int)Math.Ceiling(CalculateTimeForScrolling(dx) / .3356);
        }
    }

    public partial class DefaultItemAnimator : RecyclerView.ItemAnimator
    {
        public bool SupportsChangeAnimations { get; set; } = true;
    }
}

// Stands in for android.support.v4.view.ViewPager and PagerAdapter: pages made by the adapter around the current item, page events.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
    public abstract partial class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        readonly List<ViewPager> pagers = new List<ViewPager>();

        protected PagerAdapter()
        {
        }

        protected PagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract int Count { get; }

        public virtual void StartUpdate(ViewGroup container)
        {
        }

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            throw new Java.Lang.UnsupportedOperationException("Required method instantiateItem was not overridden");
        }

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            throw new Java.Lang.UnsupportedOperationException("Required method destroyItem was not overridden");
        }

        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
        }

        public virtual void FinishUpdate(ViewGroup container)
        {
        }

        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

        public virtual int GetItemPosition(Java.Lang.Object @object)
        {
            return PositionUnchanged;
        }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return null;
        }

        public string GetPageTitle(int position)
        {
            return GetPageTitleFormatted(position)?.ToString();
        }

        public virtual float GetPageWidth(int position)
        {
            return 1f;
        }

        public virtual Android.OS.IParcelable SaveState()
        {
            return null;
        }

        public virtual void NotifyDataSetChanged()
        {
            foreach (var pager in pagers.ToArray())
            {
                pager.DataSetChanged();
            }
        }

        internal void Attach(ViewPager pager)
        {
            if (!pagers.Contains(pager))
            {
                pagers.Add(pager);
            }
        }

        internal void Detach(ViewPager pager)
        {
            pagers.Remove(pager);
        }
    }

    [AndroidStandIn.JavaName("android.support.v4.view.ViewPager")]
    public partial class ViewPager : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        sealed class ItemInfo
        {
            public Java.Lang.Object Object;
            public int Position;
        }

        PagerAdapter adapter;
        int currentItem;
        int offscreenPageLimit = 1;
        bool laidOut;
        bool populatePosted;
        bool populating;
        int scrollState = ScrollStateIdle;
        float fakeDragOffset;
        readonly List<ItemInfo> items = new List<ItemInfo>();
        readonly List<IOnPageChangeListener> pageChangeListeners = new List<IOnPageChangeListener>();
        IOnPageChangeListener onPageChangeListener;
        internal event Action<PagerAdapter, PagerAdapter> AdapterChanged;
        internal event Action DataChanged;

        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                var old = adapter;
                if (old != null)
                {
                    old.StartUpdate(this);
                    foreach (var ii in items)
                    {
                        old.DestroyItem(this, ii.Position, ii.Object);
                    }
                    old.FinishUpdate(this);
                    items.Clear();
                    old.Detach(this);
                    currentItem = 0;
                }
                adapter = value;
                if (adapter != null)
                {
                    adapter.Attach(this);
                    if (laidOut)
                    {
                        Populate();
                    }
                    else
                    {
                        RequestPopulate();
                    }
                }
                AdapterChanged?.Invoke(old, value);
            }
        }

        public int CurrentItem
        {
            get => currentItem;
            set => SetCurrentItem(value, laidOut);
        }

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            SetCurrentItemInternal(item, smoothScroll, false);
        }

        public int OffscreenPageLimit
        {
            get => offscreenPageLimit;
            set
            {
                offscreenPageLimit = Math.Max(1, value);
                if (laidOut && adapter != null)
                {
                    Populate();
                }
            }
        }

        public int PageMargin { get; set; }

        /// <summary>
        /// The resource is ignored here, unlike ViewPager, which loads the drawable and draws it in
        /// the margin between pages.
        /// </summary>
        public void SetPageMarginDrawable(int resId)
        {
        }

        public void SetPageTransformer(bool reverseDrawingOrder, IPageTransformer transformer)
        {
            // reverseDrawingOrder is dropped and the transformer is only stored, never called,
            // unlike ViewPager, which changes the drawing order and calls TransformPage on each
            // page as it scrolls.
            PageTransformer = transformer;
        }

        public IPageTransformer PageTransformer { get; private set; }

        public int ScrollState => scrollState;

        /// <summary>The adapter's object of the current page (a fragment for the fragment pager adapters), null before the first layout.</summary>
        public Java.Lang.Object CurrentObject
        {
            get
            {
                foreach (var ii in items)
                {
                    if (ii.Position == currentItem)
                    {
                        return ii.Object;
                    }
                }
                return null;
            }
        }

        /// <summary>The view of the current page among the children.</summary>
        public Android.Views.View CurrentPageView
        {
            get
            {
                var obj = CurrentObject;
                if (obj == null || adapter == null)
                {
                    return null;
                }
                for (int i = 0; i < ChildCount; i++)
                {
                    var child = GetChildAt(i);
                    if (adapter.IsViewFromObject(child, obj))
                    {
                        return child;
                    }
                }
                return null;
            }
        }

        /// <summary>Positions of the pages instantiated now (current item and its neighbours within OffscreenPageLimit).</summary>
        public IList<int> InstantiatedPositions
        {
            get
            {
                var list = new List<int>();
                foreach (var ii in items)
                {
                    list.Add(ii.Position);
                }
                return list;
            }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener)
        {
            if (listener != null)
            {
                pageChangeListeners.Add(listener);
            }
        }

        public void RemoveOnPageChangeListener(IOnPageChangeListener listener)
        {
            pageChangeListeners.Remove(listener);
        }

        public void ClearOnPageChangeListeners()
        {
            pageChangeListeners.Clear();
        }

        public void SetOnPageChangeListener(IOnPageChangeListener listener)
        {
            onPageChangeListener = listener;
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public event EventHandler<PageScrolledEventArgs> PageScrolled;

        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;

        // ---- fake drags: the look of a drag only; the page changes when it went past half a page ----

        public bool IsFakeDragging { get; private set; }

        public bool BeginFakeDrag()
        {
            // Returns false without an adapter here, while ViewPager's only check is whether a
            // drag is already in progress.
            if (IsFakeDragging || adapter == null)
            {
                return false;
            }
            IsFakeDragging = true;
            fakeDragOffset = 0;
            SetScrollState(ScrollStateDragging);
            return true;
        }

        public void FakeDragBy(float xOffset)
        {
            if (!IsFakeDragging)
            {
                throw new Java.Lang.IllegalStateException("No fake drag in progress. Call beginFakeDrag first.");
            }
            // Nothing moves here: the offset only feeds the scrolled events, unlike ViewPager,
            // which scrolls its pages by xOffset.
            fakeDragOffset += xOffset;
            int width = Width;
            if (width > 0)
            {
                float offset = Math.Min(1f, Math.Abs(fakeDragOffset) / width);
                int position = fakeDragOffset < 0 ? currentItem : Math.Max(0, currentItem - 1);
                DispatchScrolled(position, fakeDragOffset < 0 ? offset : 1 - offset, (int)(offset * width));
            }
        }

        public void EndFakeDrag()
        {
            if (!IsFakeDragging)
            {
                throw new Java.Lang.IllegalStateException("No fake drag in progress. Call beginFakeDrag first.");
            }
            IsFakeDragging = false;
            int width = Width;
            int target = currentItem;
            // Only the dragged distance counts here, half a page or more, and the page then
            // changes with no scroll animation, unlike ViewPager, which also weighs the drag
            // velocity and settles smoothly.
            if (width > 0 && Math.Abs(fakeDragOffset) >= width / 2f)
            {
                target = fakeDragOffset < 0 ? currentItem + 1 : currentItem - 1;
            }
            fakeDragOffset = 0;
            if (adapter != null && target != currentItem && target >= 0 && target < adapter.Count)
            {
                SetScrollState(ScrollStateSettling);
                SetCurrentItemInternal(target, false, true);
            }
            SetScrollState(ScrollStateIdle);
        }

        /// <summary>The device swipes the pager to page <paramref name="item"/>, as a finger would.</summary>
        public void SwipeTo(int item)
        {
            if (adapter == null || item < 0 || item >= adapter.Count || item == currentItem)
            {
                return;
            }
            EnsurePopulated();
            SetScrollState(ScrollStateDragging);
            DispatchScrolled(Math.Min(item, currentItem), .5f, Width / 2);
            SetScrollState(ScrollStateSettling);
            SetCurrentItemInternal(item, true, false);
            SetScrollState(ScrollStateIdle);
        }

        /// <summary>Instantiates the pages now if the first layout has not done it yet (the device calls it before reading pages).</summary>
        public void EnsurePopulated()
        {
            if (!laidOut && adapter != null)
            {
                Populate();
            }
        }

        void SetCurrentItemInternal(int item, bool smoothScroll, bool always)
        {
            if (adapter == null || adapter.Count <= 0)
            {
                return;
            }
            if (!always && currentItem == item && items.Count != 0)
            {
                return;
            }
            if (item < 0)
            {
                item = 0;
            }
            else if (item >= adapter.Count)
            {
                item = adapter.Count - 1;
            }
            bool dispatchSelected = currentItem != item;
            currentItem = item;
            if (!laidOut)
            {
                if (dispatchSelected)
                {
                    DispatchSelected(item);
                }
                RequestPopulate();
                return;
            }
            Populate();
            // A smooth scroll is only a settling state with one scrolled event at offset 0 here,
            // unlike ViewPager, which animates and sends scrolled events along the way.
            if (smoothScroll && scrollState == ScrollStateIdle)
            {
                SetScrollState(ScrollStateSettling);
                if (dispatchSelected)
                {
                    DispatchSelected(item);
                }
                DispatchScrolled(item, 0, 0);
                SetScrollState(ScrollStateIdle);
            }
            else
            {
                if (dispatchSelected)
                {
                    DispatchSelected(item);
                }
                DispatchScrolled(item, 0, 0);
            }
        }

        void RequestPopulate()
        {
            if (populatePosted)
            {
                return;
            }
            populatePosted = true;
            // Takes the place of requestLayout: the pages are made by FirstLayout, posted through
            // AndroidStandIn.Host, or run at once while the host has not started, instead of in a
            // measure pass as in ViewPager.
            if (!AndroidStandIn.Host.IsStarted)
            {
                FirstLayout();
                return;
            }
            AndroidStandIn.Host.Post(FirstLayout);
        }

        void FirstLayout()
        {
            populatePosted = false;
            if (adapter == null)
            {
                return;
            }
            Populate();
            if (!laidOut)
            {
                laidOut = true;
                DispatchScrolled(currentItem, 0, 0);
            }
        }

        void Populate()
        {
            if (adapter == null || populating)
            {
                return;
            }
            populating = true;
            try
            {
                adapter.StartUpdate(this);
                // A count changed without NotifyDataSetChanged is accepted here, with the current
                // item clamped below, unlike ViewPager, which throws IllegalStateException.
                int count = adapter.Count;
                if (count == 0)
                {
                    foreach (var ii in items)
                    {
                        adapter.DestroyItem(this, ii.Position, ii.Object);
                    }
                    items.Clear();
                    adapter.FinishUpdate(this);
                    return;
                }
                if (currentItem >= count)
                {
                    currentItem = count - 1;
                }
                // The range is only currentItem plus or minus offscreenPageLimit; GetPageWidth is
                // not read, unlike ViewPager, which keeps more pages when widths below 1 leave
                // room.
                int start = Math.Max(0, currentItem - offscreenPageLimit);
                int end = Math.Min(count - 1, currentItem + offscreenPageLimit);
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    var ii = items[i];
                    if (ii.Position < start || ii.Position > end)
                    {
                        items.RemoveAt(i);
                        adapter.DestroyItem(this, ii.Position, ii.Object);
                    }
                }
                // The current page first, then its neighbours outwards, as ViewPager does.
                AddItemIfMissing(currentItem);
                for (int d = 1; currentItem - d >= start || currentItem + d <= end; d++)
                {
                    if (currentItem - d >= start)
                    {
                        AddItemIfMissing(currentItem - d);
                    }
                    if (currentItem + d <= end)
                    {
                        AddItemIfMissing(currentItem + d);
                    }
                }
                items.Sort((a, b) => a.Position.CompareTo(b.Position));
                var current = CurrentObject;
                adapter.SetPrimaryItem(this, currentItem, current);
                adapter.FinishUpdate(this);
                laidOut = true;
            }
            finally
            {
                populating = false;
            }
        }

        void AddItemIfMissing(int position)
        {
            foreach (var ii in items)
            {
                if (ii.Position == position)
                {
                    return;
                }
            }
            var obj = adapter.InstantiateItem(this, position);
            items.Add(new ItemInfo { Object = obj, Position = position });
        }

        internal void DataSetChanged()
        {
            int count = adapter.Count;
            int newCurrent = currentItem;
            bool isUpdating = false;
            for (int i = 0; i < items.Count; i++)
            {
                var ii = items[i];
                int newPos = adapter.GetItemPosition(ii.Object);
                if (newPos == PagerAdapter.PositionUnchanged)
                {
                    continue;
                }
                if (newPos == PagerAdapter.PositionNone)
                {
                    items.RemoveAt(i);
                    i--;
                    if (!isUpdating)
                    {
                        adapter.StartUpdate(this);
                        isUpdating = true;
                    }
                    adapter.DestroyItem(this, ii.Position, ii.Object);
                    if (currentItem == ii.Position)
                    {
                        newCurrent = Math.Max(0, Math.Min(currentItem, count - 1));
                    }
                    continue;
                }
                if (ii.Position != newPos)
                {
                    if (ii.Position == currentItem)
                    {
                        newCurrent = newPos;
                    }
                    ii.Position = newPos;
                }
            }
            if (isUpdating)
            {
                adapter.FinishUpdate(this);
            }
            items.Sort((a, b) => a.Position.CompareTo(b.Position));
            if (count > 0 && newCurrent >= count)
            {
                newCurrent = count - 1;
            }
            bool selected = newCurrent != currentItem;
            currentItem = Math.Max(0, newCurrent);
            if (laidOut)
            {
                Populate();
            }
            else
            {
                RequestPopulate();
            }
            if (selected)
            {
                DispatchSelected(currentItem);
            }
            DataChanged?.Invoke();
        }

        void SetScrollState(int state)
        {
            if (scrollState == state)
            {
                return;
            }
            scrollState = state;
            // The listeners added by AddOnPageChangeListener are called before the one from
            // SetOnPageChangeListener, here and in the two dispatchers below, while ViewPager
            // calls that one first.
            foreach (var l in pageChangeListeners.ToArray())
            {
                l.OnPageScrollStateChanged(state);
            }
            onPageChangeListener?.OnPageScrollStateChanged(state);
            PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(state));
        }

        void DispatchSelected(int position)
        {
            foreach (var l in pageChangeListeners.ToArray())
            {
                l.OnPageSelected(position);
            }
            onPageChangeListener?.OnPageSelected(position);
            PageSelected?.Invoke(this, new PageSelectedEventArgs(position));
        }

        void DispatchScrolled(int position, float offset, int offsetPixels)
        {
            foreach (var l in pageChangeListeners.ToArray())
            {
                l.OnPageScrolled(position, offset, offsetPixels);
            }
            onPageChangeListener?.OnPageScrolled(position, offset, offsetPixels);
            PageScrolled?.Invoke(this, new PageScrolledEventArgs(position, offset, offsetPixels));
        }

        public partial interface IOnPageChangeListener : IJavaObject
        {
            void OnPageScrollStateChanged(int state);

            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);

            void OnPageSelected(int position);
        }

        public partial interface IPageTransformer : IJavaObject
        {
            void TransformPage(Android.Views.View page, float position);
        }

        public partial class SimpleOnPageChangeListener : Java.Lang.Object, IOnPageChangeListener
        {
            public virtual void OnPageScrollStateChanged(int state)
            {
            }

            public virtual void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
            {
            }

            public virtual void OnPageSelected(int position)
            {
            }
        }

        public partial class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public partial class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels)
            {
                Position = position;
                PositionOffset = positionOffset;
                PositionOffsetPixels = positionOffsetPixels;
            }

            public int Position { get; }

            public float PositionOffset { get; }

            public int PositionOffsetPixels { get; }
        }

        public partial class PageScrollStateChangedEventArgs : EventArgs
        {
            public PageScrollStateChangedEventArgs(int state)
            {
                State = state;
            }

            public int State { get; }
        }
    }
}

// Stands in for android.support.v7.widget.RecyclerView: a headless list that binds a view holder for every item of its adapter.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    [AndroidStandIn.JavaName("android.support.v7.widget.RecyclerView")]
    public partial class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        public const long NoId = -1;
        public const int InvalidType = -1;
        public const int Horizontal = 0;
        public const int Vertical = 1;
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;
        public const int TouchSlopDefault = 0;
        public const int TouchSlopPaging = 1;

        Adapter adapter;
        LayoutManager layoutManager;
        ItemAnimator itemAnimator = new DefaultItemAnimator();
        readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();

        // The holders in adapter order (null: an inserted item not created yet), as the pending updates leave them.
        readonly List<ViewHolder> holders = new List<ViewHolder>();
        // Recycled holders by view type.
        readonly Dictionary<int, Stack<ViewHolder>> pool = new Dictionary<int, Stack<ViewHolder>>();
        bool fullRebindPending;
        bool layoutPosted;
        bool inLayout;
        bool layoutAgain;
        int laidOutFirst = -1;
        int laidOutLast = -1;
        int scrollState = ScrollStateIdle;

        public RecyclerView(Context context) : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is AndroidStandIn.XmlAttributeSet xml)
            {
                CreateLayoutManager(context, xml);
            }
        }

        // app:layoutManager="LinearLayoutManager" (or GridLayoutManager, StaggeredGridLayoutManager, a full class name) with its attributes.
        void CreateLayoutManager(Context context, AndroidStandIn.XmlAttributeSet xml)
        {
            string name = xml.Get("layoutManager");
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            name = AndroidStandIn.Res.Resolve(name);
            string simple = name.Substring(name.LastIndexOf('.') + 1);
            int orientation = xml.Get("orientation") == "horizontal" ? Horizontal : Vertical;
            bool reverse = xml.Get("reverseLayout") == "true";
            int.TryParse(xml.Get("spanCount"), out int spanCount);
            spanCount = Math.Max(1, spanCount);
            switch (simple)
            {
                case "LinearLayoutManager":
                    SetLayoutManager(new LinearLayoutManager(context, orientation, reverse) { StackFromEnd = xml.Get("stackFromEnd") == "true" });
                    break;
                case "GridLayoutManager":
                    SetLayoutManager(new GridLayoutManager(context, spanCount, orientation, reverse));
                    break;
                case "StaggeredGridLayoutManager":
                    SetLayoutManager(new StaggeredGridLayoutManager(spanCount, orientation));
                    break;
            }
        }

        /// <summary>
        /// Unlike Android, which reads the layoutManager attribute in this constructor too, this
        /// one builds no layout manager from the attributes and ignores defStyle; in this stub,
        /// only the two-argument constructor does.
        /// </summary>
        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs)
        {
        }

        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public bool HasFixedSize { get; private set; }

        public void SetHasFixedSize(bool hasFixedSize)
        {
            HasFixedSize = hasFixedSize;
        }

        public int ScrollState => scrollState;

        /// <summary>The position scrolled to last (ScrollToPosition and the smooth scrolls): the device prints it.</summary>
        public int ScrolledToPosition { get; internal set; } = NoPosition;

        public virtual void SetAdapter(Adapter newAdapter)
        {
            if (adapter == newAdapter)
            {
                return;
            }
            if (adapter != null)
            {
                adapter.Detach(this);
                adapter.OnDetachedFromRecyclerView(this);
            }
            RecycleAll();
            pool.Clear();
            adapter = newAdapter;
            if (adapter != null)
            {
                adapter.Attach(this);
                adapter.OnAttachedToRecyclerView(this);
            }
            fullRebindPending = true;
            RequestItemLayout();
        }

        /// <summary>
        /// In this stub, removeAndRecycleExistingViews is ignored and every existing holder is
        /// recycled as SetAdapter does, unlike Android, which keeps the current views for the new
        /// adapter when the flag is false.
        /// </summary>
        public virtual void SwapAdapter(Adapter newAdapter, bool removeAndRecycleExistingViews)
        {
            SetAdapter(newAdapter);
        }

        public Adapter GetAdapter()
        {
            return adapter;
        }

        public virtual void SetLayoutManager(LayoutManager layout)
        {
            if (layoutManager == layout)
            {
                return;
            }
            if (layoutManager != null)
            {
                layoutManager.RecyclerView = null;
            }
            layoutManager = layout;
            if (layoutManager != null)
            {
                layoutManager.RecyclerView = this;
            }
            fullRebindPending = true;
            RequestItemLayout();
        }

        public LayoutManager GetLayoutManager()
        {
            return layoutManager;
        }

        /// <summary>
        /// In this stub, the animator is only stored: no layout pass asks it to animate adds,
        /// removes, moves or changes, unlike Android, which runs it on adapter changes.
        /// </summary>
        public void SetItemAnimator(ItemAnimator animator)
        {
            itemAnimator = animator;
        }

        public ItemAnimator GetItemAnimator()
        {
            return itemAnimator;
        }

        /// <summary>
        /// In this stub, decorations are only kept in a list: no pass asks them for item offsets or
        /// calls their draw methods, as Android does on every layout and draw.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor)
        {
            decorations.Add(decor);
        }

        public void AddItemDecoration(ItemDecoration decor, int index)
        {
            // An index past the end appends here, where Android's list insert throws for an index
            // greater than the count.
            if (index < 0 || index > decorations.Count)
            {
                decorations.Add(decor);
            }
            else
            {
                decorations.Insert(index, decor);
            }
        }

        public void RemoveItemDecoration(ItemDecoration decor)
        {
            decorations.Remove(decor);
        }

        public int ItemDecorationCount => decorations.Count;

        public ItemDecoration GetItemDecorationAt(int index)
        {
            return decorations[index];
        }

        public void AddOnScrollListener(OnScrollListener listener)
        {
            if (listener != null && !scrollListeners.Contains(listener))
            {
                scrollListeners.Add(listener);
            }
        }

        public void RemoveOnScrollListener(OnScrollListener listener)
        {
            scrollListeners.Remove(listener);
        }

        public void ClearOnScrollListeners()
        {
            scrollListeners.Clear();
        }

        public IList<OnScrollListener> ScrollListeners => scrollListeners.AsReadOnly();

        public virtual void ScrollToPosition(int position)
        {
            if (layoutManager != null)
            {
                layoutManager.ScrollToPosition(position);
            }
            else
            {
                // With no layout manager, Android logs an error and does nothing, but this stub
                // still records the position.
                ScrolledToPosition = position;
            }
        }

        public virtual void SmoothScrollToPosition(int position)
        {
            if (layoutManager != null)
            {
                layoutManager.SmoothScrollToPosition(this, new State(this), position);
            }
            else
            {
                ScrolledToPosition = position;
            }
        }

        /// <summary>
        /// In this stub, nothing moves: the full (x, y) goes to OnScrolled and the listeners at
        /// once, even with no layout manager. Android scrolls through the layout manager and
        /// reports only the distance consumed.
        /// </summary>
        public virtual void ScrollBy(int x, int y)
        {
            DispatchScrolled(x, y);
        }

        /// <summary>
        /// In this stub, the scroll is reported at once as one step, with no settling state, unlike
        /// Android, which animates it over frames and reports each step.
        /// </summary>
        public virtual void SmoothScrollBy(int dx, int dy)
        {
            DispatchScrolled(dx, dy);
        }

        public virtual void StopScroll()
        {
            SetScrollState(ScrollStateIdle);
        }

        /// <summary>The holders in adapter order, as the last layout bound them.</summary>
        public IList<ViewHolder> ViewHolders
        {
            get
            {
                var list = new List<ViewHolder>();
                foreach (var h in holders)
                {
                    if (h != null && h.LayoutPositionValue >= 0)
                    {
                        list.Add(h);
                    }
                }
                return list;
            }
        }

        public ViewHolder FindViewHolderForAdapterPosition(int position)
        {
            if (fullRebindPending || position < 0 || position >= holders.Count)
            {
                return null;
            }
            return holders[position];
        }

        public ViewHolder FindViewHolderForLayoutPosition(int position)
        {
            foreach (var h in holders)
            {
                if (h != null && h.LayoutPositionValue == position)
                {
                    return h;
                }
            }
            return null;
        }

        public ViewHolder FindViewHolderForPosition(int position)
        {
            return FindViewHolderForLayoutPosition(position);
        }

        public ViewHolder FindViewHolderForItemId(long id)
        {
            if (adapter == null || !adapter.HasStableIds)
            {
                return null;
            }
            foreach (var h in holders)
            {
                if (h != null && h.ItemId == id)
                {
                    return h;
                }
            }
            return null;
        }

        public ViewHolder GetChildViewHolder(View child)
        {
            foreach (var h in holders)
            {
                if (h != null && h.ItemView == child)
                {
                    return h;
                }
            }
            return null;
        }

        public ViewHolder FindContainingViewHolder(View view)
        {
            View v = view;
            while (v != null)
            {
                var h = GetChildViewHolder(v);
                if (h != null)
                {
                    return h;
                }
                v = v.Parent as View;
            }
            return null;
        }

        public int GetChildAdapterPosition(View child)
        {
            var h = GetChildViewHolder(child);
            return h == null ? NoPosition : h.AdapterPosition;
        }

        public int GetChildLayoutPosition(View child)
        {
            var h = GetChildViewHolder(child);
            return h == null ? NoPosition : h.LayoutPosition;
        }

        public int GetChildPosition(View child)
        {
            return GetChildLayoutPosition(child);
        }

        public long GetChildItemId(View child)
        {
            var h = GetChildViewHolder(child);
            return h == null ? NoId : h.ItemId;
        }

        /// <summary>
        /// In this stub, this is always null, unlike Android, which returns the child whose bounds
        /// contain the point.
        /// </summary>
        public virtual View FindChildViewUnder(float x, float y)
        {
            return null;
        }

        /// <summary>Lays out at once what the posted layout pass would: the device calls it before reading the items.</summary>
        public void ExecutePendingLayout()
        {
            LayoutItems();
        }

        internal void SetScrollState(int state)
        {
            if (scrollState == state)
            {
                return;
            }
            scrollState = state;
            OnScrollStateChanged(state);
            foreach (var l in scrollListeners.ToArray())
            {
                l.OnScrollStateChanged(this, state);
            }
        }

        public virtual void OnScrollStateChanged(int state)
        {
        }

        public virtual void OnScrolled(int dx, int dy)
        {
        }

        internal void DispatchScrolled(int dx, int dy)
        {
            OnScrolled(dx, dy);
            foreach (var l in scrollListeners.ToArray())
            {
                l.OnScrolled(this, dx, dy);
            }
        }

        // ---- adapter notifications: keep the holder list in adapter order, bind at the next layout pass ----

        internal void OnAdapterChanged()
        {
            fullRebindPending = true;
            RequestItemLayout();
        }

        internal void OnItemRangeChanged(int positionStart, int itemCount, Java.Lang.Object payload)
        {
            for (int i = positionStart; i < positionStart + itemCount && i < holders.Count; i++)
            {
                if (i < 0)
                {
                    continue;
                }
                var h = holders[i];
                if (h != null)
                {
                    h.NeedsBind = true;
                    if (payload != null)
                    {
                        h.Payloads.Add(payload);
                    }
                    else
                    {
                        h.FullBind = true;
                    }
                }
            }
            RequestItemLayout();
        }

        internal void OnItemRangeInserted(int positionStart, int itemCount)
        {
            if (positionStart < 0 || positionStart > holders.Count)
            {
                fullRebindPending = true;
            }
            else
            {
                for (int i = 0; i < itemCount; i++)
                {
                    holders.Insert(positionStart, null);
                }
            }
            RequestItemLayout();
        }

        internal void OnItemRangeRemoved(int positionStart, int itemCount)
        {
            if (positionStart < 0 || positionStart + itemCount > holders.Count)
            {
                fullRebindPending = true;
            }
            else
            {
                for (int i = 0; i < itemCount; i++)
                {
                    var h = holders[positionStart];
                    holders.RemoveAt(positionStart);
                    if (h != null)
                    {
                        h.Removed = true;
                        Recycle(h);
                    }
                }
            }
            RequestItemLayout();
        }

        internal void OnItemMoved(int fromPosition, int toPosition)
        {
            if (fromPosition < 0 || fromPosition >= holders.Count || toPosition < 0 || toPosition >= holders.Count)
            {
                fullRebindPending = true;
            }
            else
            {
                var h = holders[fromPosition];
                holders.RemoveAt(fromPosition);
                holders.Insert(toPosition, h);
            }
            RequestItemLayout();
        }

        internal int AdapterPositionOf(ViewHolder holder)
        {
            if (fullRebindPending || holder.Removed)
            {
                return NoPosition;
            }
            return holders.IndexOf(holder);
        }

        void RequestItemLayout()
        {
            if (inLayout)
            {
                layoutAgain = true;
                return;
            }
            if (layoutPosted)
            {
                return;
            }
            layoutPosted = true;
            // In this stub, before the host starts, the pass runs inside the notifying call
            // itself. Android only requests a layout for later.
            if (!AndroidStandIn.Host.IsStarted)
            {
                LayoutItems();
                return;
            }
            AndroidStandIn.Host.Post(LayoutItems);
        }

        void RecycleAll()
        {
            foreach (var h in holders)
            {
                if (h != null)
                {
                    Recycle(h);
                }
            }
            holders.Clear();
            RemoveAllViews();
        }

        void Recycle(ViewHolder h)
        {
            if (h.ItemView != null && h.ItemView.Parent == this)
            {
                RemoveView(h.ItemView);
            }
            h.LayoutPositionValue = NoPosition;
            h.Owner = null;
            adapter?.OnViewRecycled(h);
            if (!h.IsRecyclable)
            {
                return;
            }
            if (!pool.TryGetValue(h.ItemViewType, out var stack))
            {
                stack = new Stack<ViewHolder>();
                pool[h.ItemViewType] = stack;
            }
            stack.Push(h);
        }

        ViewHolder Obtain(int viewType)
        {
            if (pool.TryGetValue(viewType, out var stack) && stack.Count > 0)
            {
                return stack.Pop();
            }
            return adapter.CreateViewHolder(this, viewType);
        }

        // The layout pass: makes the children match the adapter, binding what is new or changed.
        void LayoutItems()
        {
            layoutPosted = false;
            if (inLayout)
            {
                layoutAgain = true;
                return;
            }
            inLayout = true;
            try
            {
                int rounds = 0;
                do
                {
                    layoutAgain = false;
                    LayoutOnce();
                    rounds++;
                }
                while (layoutAgain && rounds < 20);
            }
            finally
            {
                inLayout = false;
            }
            int first = holders.Count == 0 ? NoPosition : 0;
            int last = holders.Count - 1;
            if (first != laidOutFirst || last != laidOutLast)
            {
                laidOutFirst = first;
                laidOutLast = last;
                // Android tells the scroll listeners (0, 0) when a layout changed the range of items shown.
                DispatchScrolled(0, 0);
            }
        }

        void LayoutOnce()
        {
            if (adapter == null || layoutManager == null)
            {
                if (holders.Count > 0 || ChildCount > 0)
                {
                    RecycleAll();
                }
                fullRebindPending = false;
                return;
            }
            int count = adapter.ItemCount;
            if (fullRebindPending || holders.Count != count)
            {
                fullRebindPending = false;
                var old = new List<ViewHolder>(holders);
                holders.Clear();
                foreach (var h in old)
                {
                    if (h != null)
                    {
                        Recycle(h);
                    }
                }
                for (int i = 0; i < count; i++)
                {
                    holders.Add(null);
                }
            }
            // In this stub, every adapter position is bound on each pass, so every item has a
            // holder. Android binds only the positions its layout manager places on screen.
            for (int i = 0; i < holders.Count; i++)
            {
                var h = holders[i];
                int type = adapter.GetItemViewType(i);
                if (h != null && h.ItemViewType != type)
                {
                    holders[i] = null;
                    Recycle(h);
                    h = null;
                }
                if (h == null)
                {
                    h = Obtain(type);
                    holders[i] = h;
                    BindAt(h, i, null);
                }
                else if (h.NeedsBind)
                {
                    BindAt(h, i, h.FullBind ? null : new List<Java.Lang.Object>(h.Payloads));
                }
                h.LayoutPositionValue = i;
            }
            // The children in adapter order.
            bool same = ChildCount == holders.Count;
            for (int i = 0; same && i < holders.Count; i++)
            {
                same = GetChildAt(i) == holders[i].ItemView;
            }
            if (!same)
            {
                RemoveAllViews();
                foreach (var h in holders)
                {
                    if (h.ItemView.Parent is ViewGroup parent)
                    {
                        parent.RemoveView(h.ItemView);
                    }
                    AddView(h.ItemView);
                }
            }
            layoutManager.OnLayoutCompletedInternal();
        }

        void BindAt(ViewHolder h, int position, IList<Java.Lang.Object> payloads)
        {
            h.Owner = this;
            h.Removed = false;
            h.NeedsBind = false;
            h.FullBind = false;
            h.Payloads.Clear();
            h.ItemViewType = adapter.GetItemViewType(position);
            h.ItemId = adapter.HasStableIds ? adapter.GetItemId(position) : NoId;
            h.LayoutPositionValue = position;
            if (payloads == null)
            {
                payloads = new List<Java.Lang.Object>();
            }
            adapter.OnBindViewHolder(h, position, payloads);
            var lp = h.ItemView.LayoutParameters;
            if (lp == null)
            {
                h.ItemView.LayoutParameters = layoutManager.GenerateDefaultLayoutParams();
            }
            else if (!layoutManager.CheckLayoutParams(lp))
            {
                h.ItemView.LayoutParameters = layoutManager.GenerateLayoutParams(lp);
            }
        }

        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p)
        {
            return p is LayoutParams && (layoutManager == null || layoutManager.CheckLayoutParams(p));
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            if (layoutManager == null)
            {
                return new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            }
            return layoutManager.GenerateDefaultLayoutParams();
        }

        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p)
        {
            if (layoutManager == null)
            {
                return p is ViewGroup.MarginLayoutParams m ? new LayoutParams(m) : new LayoutParams(p);
            }
            return layoutManager.GenerateLayoutParams(p);
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            return new LayoutParams(Context, attrs);
        }

        // ---- the device's touch: swipe and drag through an attached ItemTouchHelper ----

        internal Helper.ItemTouchHelper TouchHelper { get; set; }

        /// <summary>The device swipes item <paramref name="position"/> (direction an ItemTouchHelper flag; 0: the first the callback allows).</summary>
        public bool SwipeItem(int position, int direction = 0)
        {
            ExecutePendingLayout();
            return TouchHelper != null && TouchHelper.Swipe(position, direction);
        }

        /// <summary>The device drags item <paramref name="from"/> to <paramref name="to"/>, one step at a time as a finger does.</summary>
        public bool DragItem(int from, int to)
        {
            ExecutePendingLayout();
            return TouchHelper != null && TouchHelper.Drag(from, to);
        }

        // ---- nested types ----

        public abstract partial class Adapter : Java.Lang.Object
        {
            readonly List<RecyclerView> observers = new List<RecyclerView>();
            readonly List<AdapterDataObserver> dataObservers = new List<AdapterDataObserver>();
            bool hasStableIds;

            protected Adapter()
            {
            }

            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public abstract int ItemCount { get; }

            public bool HasStableIds
            {
                get => hasStableIds;
                set => hasStableIds = value;
            }

            public void SetHasStableIds(bool value)
            {
                hasStableIds = value;
            }

            public bool HasObservers => observers.Count > 0 || dataObservers.Count > 0;

            public virtual int GetItemViewType(int position)
            {
                return 0;
            }

            public virtual long GetItemId(int position)
            {
                return NoId;
            }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads)
            {
                OnBindViewHolder(holder, position);
            }

            public ViewHolder CreateViewHolder(ViewGroup parent, int viewType)
            {
                var h = OnCreateViewHolder(parent, viewType);
                if (h == null)
                {
                    throw new InvalidOperationException("OnCreateViewHolder returned null");
                }
                if (h.ItemView.Parent != null)
                {
                    throw new InvalidOperationException("ViewHolder views must not be attached when created. Ensure that you are not passing 'true' to the attachToRoot parameter of LayoutInflater.inflate(..., boolean attachToRoot)");
                }
                h.ItemViewType = viewType;
                return h;
            }

            public void BindViewHolder(ViewHolder holder, int position)
            {
                holder.ItemViewType = GetItemViewType(position);
                holder.ItemId = HasStableIds ? GetItemId(position) : NoId;
                OnBindViewHolder(holder, position, new List<Java.Lang.Object>());
            }

            public virtual void OnViewRecycled(ViewHolder holder)
            {
            }

            public virtual bool OnFailedToRecycleView(ViewHolder holder)
            {
                return false;
            }

            public virtual void OnViewAttachedToWindow(Java.Lang.Object holder)
            {
            }

            public virtual void OnViewDetachedFromWindow(Java.Lang.Object holder)
            {
            }

            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView)
            {
            }

            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView)
            {
            }

            public void RegisterAdapterDataObserver(AdapterDataObserver observer)
            {
                dataObservers.Add(observer);
            }

            public void UnregisterAdapterDataObserver(AdapterDataObserver observer)
            {
                dataObservers.Remove(observer);
            }

            internal void Attach(RecyclerView rv)
            {
                if (!observers.Contains(rv))
                {
                    observers.Add(rv);
                }
            }

            internal void Detach(RecyclerView rv)
            {
                observers.Remove(rv);
            }

            public void NotifyDataSetChanged()
            {
                foreach (var rv in observers.ToArray())
                {
                    rv.OnAdapterChanged();
                }
                foreach (var o in dataObservers.ToArray())
                {
                    o.OnChanged();
                }
            }

            public void NotifyItemChanged(int position)
            {
                NotifyItemRangeChanged(position, 1, null);
            }

            public void NotifyItemChanged(int position, Java.Lang.Object payload)
            {
                NotifyItemRangeChanged(position, 1, payload);
            }

            public void NotifyItemRangeChanged(int positionStart, int itemCount)
            {
                NotifyItemRangeChanged(positionStart, itemCount, null);
            }

            public void NotifyItemRangeChanged(int positionStart, int itemCount, Java.Lang.Object payload)
            {
                foreach (var rv in observers.ToArray())
                {
                    rv.OnItemRangeChanged(positionStart, itemCount, payload);
                }
                foreach (var o in dataObservers.ToArray())
                {
                    o.OnItemRangeChanged(positionStart, itemCount, payload);
                }
            }

            public void NotifyItemInserted(int position)
            {
                NotifyItemRangeInserted(position, 1);
            }

            public void NotifyItemRangeInserted(int positionStart, int itemCount)
            {
                foreach (var rv in observers.ToArray())
                {
                    rv.OnItemRangeInserted(positionStart, itemCount);
                }
                foreach (var o in dataObservers.ToArray())
                {
                    o.OnItemRangeInserted(positionStart, itemCount);
                }
            }

            public void NotifyItemRemoved(int position)
            {
                NotifyItemRangeRemoved(position, 1);
            }

            public void NotifyItemRangeRemoved(int positionStart, int itemCount)
            {
                foreach (var rv in observers.ToArray())
                {
                    rv.OnItemRangeRemoved(positionStart, itemCount);
                }
                foreach (var o in dataObservers.ToArray())
                {
                    o.OnItemRangeRemoved(positionStart, itemCount);
                }
            }

            public void NotifyItemMoved(int fromPosition, int toPosition)
            {
                foreach (var rv in observers.ToArray())
                {
                    rv.OnItemMoved(fromPosition, toPosition);
                }
                foreach (var o in dataObservers.ToArray())
                {
                    o.OnItemRangeMoved(fromPosition, toPosition, 1);
                }
            }
        }

        public abstract partial class AdapterDataObserver : Java.Lang.Object
        {
            public virtual void OnChanged()
            {
            }

            public virtual void OnItemRangeChanged(int positionStart, int itemCount)
            {
            }

            public virtual void OnItemRangeChanged(int positionStart, int itemCount, Java.Lang.Object payload)
            {
                OnItemRangeChanged(positionStart, itemCount);
            }

            public virtual void OnItemRangeInserted(int positionStart, int itemCount)
            {
            }

            public virtual void OnItemRangeRemoved(int positionStart, int itemCount)
            {
            }

            public virtual void OnItemRangeMoved(int fromPosition, int toPosition, int itemCount)
            {
            }
        }

        public abstract partial class ViewHolder : Java.Lang.Object
        {
            bool isRecyclable = true;

            protected ViewHolder(View itemView)
            {
                if (itemView == null)
                {
                    throw new ArgumentNullException(nameof(itemView), "itemView may not be null");
                }
                ItemView = itemView;
            }

            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public View ItemView { get; set; }

            internal RecyclerView Owner { get; set; }
            internal int LayoutPositionValue { get; set; } = NoPosition;
            internal bool Removed { get; set; }
            internal bool NeedsBind { get; set; }
            internal bool FullBind { get; set; }
            internal List<Java.Lang.Object> Payloads { get; } = new List<Java.Lang.Object>();

            public int AdapterPosition => Owner == null ? NoPosition : Owner.AdapterPositionOf(this);

            public int LayoutPosition => LayoutPositionValue;

            public int Position => LayoutPositionValue;

            /// <summary>
            /// In this stub, this is always NoPosition, unlike Android, which gives the pre-layout
            /// position during item animations.
            /// </summary>
            public int OldPosition => NoPosition;

            public long ItemId { get; internal set; } = NoId;

            public int ItemViewType { get; internal set; } = InvalidType;

            public bool IsRecyclable
            {
                get => isRecyclable;
                set => isRecyclable = value;
            }

            public void SetIsRecyclable(bool recyclable)
            {
                isRecyclable = recyclable;
            }

            public override string ToString()
            {
                return "ViewHolder{position=" + LayoutPositionValue + " id=" + ItemId + "}";
            }
        }

        public abstract partial class LayoutManager : Java.Lang.Object
        {
            protected LayoutManager()
            {
            }

            protected LayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            internal RecyclerView RecyclerView { get; set; }

            SmoothScroller smoothScroller;

            public int ItemCount => RecyclerView?.GetAdapter()?.ItemCount ?? 0;

            public int ChildCount => RecyclerView?.ChildCount ?? 0;

            public View GetChildAt(int index)
            {
                return RecyclerView?.GetChildAt(index);
            }

            public int GetPosition(View view)
            {
                return RecyclerView?.GetChildLayoutPosition(view) ?? NoPosition;
            }

            public virtual View FindViewByPosition(int position)
            {
                return RecyclerView?.FindViewHolderForLayoutPosition(position)?.ItemView;
            }

            public abstract LayoutParams GenerateDefaultLayoutParams();

            public virtual LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams lp)
            {
                if (lp is LayoutParams rlp)
                {
                    return new LayoutParams(rlp);
                }
                if (lp is ViewGroup.MarginLayoutParams mlp)
                {
                    return new LayoutParams(mlp);
                }
                return new LayoutParams(lp);
            }

            public virtual bool CheckLayoutParams(LayoutParams lp)
            {
                return lp != null;
            }

            internal bool CheckLayoutParams(ViewGroup.LayoutParams lp)
            {
                return lp is LayoutParams rlp && CheckLayoutParams(rlp);
            }

            public virtual bool CanScrollVertically()
            {
                return false;
            }

            public virtual bool CanScrollHorizontally()
            {
                return false;
            }

            public virtual bool SupportsPredictiveItemAnimations()
            {
                return false;
            }

            /// <summary>
            /// Android's default does nothing here. This stub records the position, so a layout
            /// manager that doesn't override it still reports it in ScrolledToPosition.
            /// </summary>
            public virtual void ScrollToPosition(int position)
            {
                if (RecyclerView != null)
                {
                    RecyclerView.ScrolledToPosition = position;
                }
            }

            /// <summary>
            /// Android's default only logs that the method must be overridden for smooth scrolling.
            /// This stub records the position as the target.
            /// </summary>
            public virtual void SmoothScrollToPosition(RecyclerView recyclerView, State state, int position)
            {
                if (recyclerView != null)
                {
                    recyclerView.ScrolledToPosition = position;
                }
            }

            public void StartSmoothScroll(SmoothScroller scroller)
            {
                if (smoothScroller != null && smoothScroller != scroller && smoothScroller.IsRunning)
                {
                    smoothScroller.Stop();
                }
                smoothScroller = scroller;
                if (scroller != null && RecyclerView != null)
                {
                    scroller.Start(RecyclerView, this);
                }
            }

            public bool IsSmoothScrolling => smoothScroller != null && smoothScroller.IsRunning;

            public virtual void OnLayoutCompleted(State state)
            {
            }

            internal void OnLayoutCompletedInternal()
            {
                OnLayoutCompleted(new State(RecyclerView));
            }

            public void RequestLayout()
            {
                RecyclerView?.RequestItemLayout();
            }
        }

        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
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

            public LayoutParams(LayoutParams source) : base((ViewGroup.LayoutParams)source)
            {
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
            }
        }

        public partial class State : Java.Lang.Object
        {
            readonly RecyclerView recyclerView;

            public State()
            {
            }

            internal State(RecyclerView recyclerView)
            {
                this.recyclerView = recyclerView;
            }

            public int ItemCount => recyclerView?.GetAdapter()?.ItemCount ?? 0;

            public int TargetScrollPosition => recyclerView?.ScrolledToPosition ?? NoPosition;

            /// <summary>
            /// In this stub, these three are always false, since no pre-layout or
            /// predictive-animation pass is run, unlike Android, which sets them during such
            /// passes.
            /// </summary>
            public bool IsPreLayout => false;

            public bool WillRunPredictiveAnimations() => false;

            public bool DidStructureChange() => false;
        }

        public abstract partial class ItemDecoration : Java.Lang.Object
        {
            protected ItemDecoration()
            {
            }

            protected ItemDecoration(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public virtual void OnDraw(Android.Graphics.Canvas c, RecyclerView parent, State state)
            {
            }

            public virtual void OnDrawOver(Android.Graphics.Canvas c, RecyclerView parent, State state)
            {
            }

            public virtual void GetItemOffsets(Android.Graphics.Rect outRect, View view, RecyclerView parent, State state)
            {
            }
        }

        public abstract partial class OnScrollListener : Java.Lang.Object
        {
            protected OnScrollListener()
            {
            }

            protected OnScrollListener(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
            }

            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
            }
        }

        public abstract partial class SmoothScroller : Java.Lang.Object
        {
            int targetPosition = NoPosition;

            protected SmoothScroller()
            {
            }

            public int TargetPosition
            {
                get => targetPosition;
                set => targetPosition = value;
            }

            public void SetTargetPosition(int position)
            {
                targetPosition = position;
            }

            public bool IsRunning { get; private set; }

            /// <summary>
            /// In this stub, this is always false. Android sets it while a started scroller waits
            /// for its first animation step.
            /// </summary>
            public bool IsPendingInitialRun => false;

            public LayoutManager LayoutManager { get; private set; }

            public int ChildCount => LayoutManager?.ChildCount ?? 0;

            protected RecyclerView RecyclerViewInternal { get; private set; }

            public View FindViewByPosition(int position)
            {
                return LayoutManager?.FindViewByPosition(position);
            }

            public int GetChildPosition(View view)
            {
                return RecyclerViewInternal?.GetChildLayoutPosition(view) ?? NoPosition;
            }

            // Headless: every item is on the screen, so the target is reached at once.
            internal void Start(RecyclerView recyclerView, LayoutManager layoutManager)
            {
                RecyclerViewInternal = recyclerView;
                LayoutManager = layoutManager;
                IsRunning = true;
                OnStart();
                recyclerView.ScrolledToPosition = targetPosition;
                recyclerView.SetScrollState(ScrollStateSettling);
                Stop();
            }

            protected internal void Stop()
            {
                if (!IsRunning)
                {
                    return;
                }
                IsRunning = false;
                OnStop();
                var rv = RecyclerViewInternal;
                rv?.SetScrollState(ScrollStateIdle);
                targetPosition = NoPosition;
            }

            protected virtual void OnStart()
            {
            }

            protected virtual void OnStop()
            {
            }
        }

        public abstract partial class ItemAnimator : Java.Lang.Object
        {
            public long AddDuration { get; set; } = 120;
            public long RemoveDuration { get; set; } = 120;
            public long MoveDuration { get; set; } = 250;
            public long ChangeDuration { get; set; } = 250;

            /// <summary>
            /// In this stub, these have bodies that report no running animations and do nothing,
            /// unlike Android's ItemAnimator, where they are abstract.
            /// </summary>
            public virtual bool IsRunning => false;

            public virtual void EndAnimations()
            {
            }
        }

        public partial class RecycledViewPool : Java.Lang.Object
        {
            readonly Dictionary<int, int> maxRecycled = new Dictionary<int, int>();

            public void SetMaxRecycledViews(int viewType, int max)
            {
                // In this stub, the limit is only stored. The view's own pool field keeps every
                // recycled holder of a type with no cap, while Android keeps five per type by
                // default and applies this limit.
                maxRecycled[viewType] = max;
            }
        }
    }
}

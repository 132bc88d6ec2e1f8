// Stands in for Android.Widget adapter views: AdapterView(<T>), AbsListView, ListView, GridView, AbsSpinner, Spinner.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    /// <summary>
    /// Imitates Android's adapter views. A list keeps one child view per adapter item, with header
    /// and footer views around them for a ListView, and rebuilds those views from the adapter's
    /// GetView whenever the adapter is set or a BaseAdapter reports a data change; a change
    /// reported off the main thread is posted to it. A spinner keeps a single child, the selected
    /// item's view, and tells the selection listener of a changed selection in a later posted
    /// callback. Item clicks, long clicks and selections go either to the one listener object or to
    /// the event handlers, and setting one clears the other. Checked state is a set of positions,
    /// copied onto item views as Checked or Activated.
    /// </summary>
    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2,
        MultipleModal = 3,
    }

    /// <summary>A view showing an adapter's items: item click, long click and selection events.</summary>
    public abstract partial class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;
        public const long InvalidRowId = long.MinValue;

        View emptyView;
        IOnItemClickListener itemClickListener;
        EventHandler<ItemClickEventArgs> itemClickHandlers;
        IOnItemLongClickListener itemLongClickListener;
        EventHandler<ItemLongClickEventArgs> itemLongClickHandlers;
        IOnItemSelectedListener itemSelectedListener;
        EventHandler<ItemSelectedEventArgs> itemSelectedHandlers;
        EventHandler<NothingSelectedEventArgs> nothingSelectedHandlers;

        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract IAdapter RawAdapter { get; set; }

        public interface IOnItemClickListener : IJavaObject
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }

        public interface IOnItemLongClickListener : IJavaObject
        {
            bool OnItemLongClick(AdapterView parent, View view, int position, long id);
        }

        public interface IOnItemSelectedListener : IJavaObject
        {
            void OnItemSelected(AdapterView parent, View view, int position, long id);

            void OnNothingSelected(AdapterView parent);
        }

        public partial class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; private set; }

            public View View { get; private set; }

            public int Position { get; private set; }

            public long Id { get; private set; }
        }

        public partial class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
            {
                Handled = handled;
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public bool Handled { get; set; }

            public AdapterView Parent { get; private set; }

            public View View { get; private set; }

            public int Position { get; private set; }

            public long Id { get; private set; }
        }

        public partial class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; private set; }

            public View View { get; private set; }

            public int Position { get; private set; }

            public long Id { get; private set; }
        }

        public partial class NothingSelectedEventArgs : EventArgs
        {
            public NothingSelectedEventArgs(AdapterView parent)
            {
                Parent = parent;
            }

            public AdapterView Parent { get; private set; }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick
        {
            add
            {
                itemClickListener = null;
                itemClickHandlers += value;
            }
            remove
            {
                itemClickHandlers -= value;
            }
        }

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick
        {
            add
            {
                itemLongClickListener = null;
                itemLongClickHandlers += value;
            }
            remove
            {
                itemLongClickHandlers -= value;
            }
        }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected
        {
            add
            {
                itemSelectedListener = null;
                itemSelectedHandlers += value;
            }
            remove
            {
                itemSelectedHandlers -= value;
            }
        }

        public event EventHandler<NothingSelectedEventArgs> NothingSelected
        {
            add
            {
                itemSelectedListener = null;
                nothingSelectedHandlers += value;
            }
            remove
            {
                nothingSelectedHandlers -= value;
            }
        }

        public IOnItemClickListener OnItemClickListener
        {
            get => itemClickListener;
            set
            {
                itemClickHandlers = null;
                itemClickListener = value;
            }
        }

        public IOnItemLongClickListener OnItemLongClickListener
        {
            get => itemLongClickListener;
            set
            {
                itemLongClickHandlers = null;
                itemLongClickListener = value;
            }
        }

        public IOnItemSelectedListener OnItemSelectedListener
        {
            get => itemSelectedListener;
            set
            {
                itemSelectedHandlers = null;
                nothingSelectedHandlers = null;
                itemSelectedListener = value;
            }
        }

        /// <summary>An item tapped: the item click listener runs; true if there was one.</summary>
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            if (itemClickListener != null)
            {
                itemClickListener.OnItemClick(this, view, position, id);
                return true;
            }
            if (itemClickHandlers != null)
            {
                itemClickHandlers(this, new ItemClickEventArgs(this, view, position, id));
                return true;
            }
            return false;
        }

        /// <summary>An item long-pressed: the item long click listener runs; true if it handled it.</summary>
        public virtual bool PerformItemLongClick(View view, int position, long id)
        {
            if (itemLongClickListener != null)
            {
                return itemLongClickListener.OnItemLongClick(this, view, position, id);
            }
            if (itemLongClickHandlers != null)
            {
                var args = new ItemLongClickEventArgs(true, this, view, position, id);
                itemLongClickHandlers(this, args);
                return args.Handled;
            }
            return false;
        }

        internal void FireItemSelected(View view, int position, long id)
        {
            if (itemSelectedListener != null)
            {
                itemSelectedListener.OnItemSelected(this, view, position, id);
            }
            else
            {
                itemSelectedHandlers?.Invoke(this, new ItemSelectedEventArgs(this, view, position, id));
            }
        }

        internal void FireNothingSelected()
        {
            if (itemSelectedListener != null)
            {
                itemSelectedListener.OnNothingSelected(this);
            }
            else
            {
                nothingSelectedHandlers?.Invoke(this, new NothingSelectedEventArgs(this));
            }
        }

        /// <summary>The number of positions (adapter items, plus header and footer views for a ListView).</summary>
        public virtual int Count => RawAdapter?.Count ?? 0;

        public virtual Java.Lang.Object GetItemAtPosition(int position)
        {
            IAdapter adapter = RawAdapter;
            return adapter == null || position < 0 || position >= adapter.Count ? null : adapter.GetItem(position);
        }

        public virtual long GetItemIdAtPosition(int position)
        {
            IAdapter adapter = RawAdapter;
            return adapter == null || position < 0 || position >= adapter.Count ? InvalidRowId : adapter.GetItemId(position);
        }

        public virtual int SelectedItemPosition => InvalidPosition;

        public virtual long SelectedItemId => SelectedItemPosition < 0 ? InvalidRowId : GetItemIdAtPosition(SelectedItemPosition);

        public virtual Java.Lang.Object SelectedItem => SelectedItemPosition < 0 ? null : GetItemAtPosition(SelectedItemPosition);

        public abstract View SelectedView { get; }

        public abstract void SetSelection(int position);

        /// <summary>
        /// Fixed at 0 here, and LastVisiblePosition is Count - 1, so every position counts as
        /// visible; on Android both follow the scroll offset and cover only the rows that are laid
        /// out.
        /// </summary>
        public int FirstVisiblePosition => 0;

        public int LastVisiblePosition => Count - 1;

        public virtual int GetPositionForView(View view)
        {
            View child = view;
            while (child != null && child.Parent != this)
            {
                child = child.Parent as View;
            }
            if (child == null)
            {
                return InvalidPosition;
            }
            return PositionOfChild(child);
        }

        internal virtual int PositionOfChild(View child)
        {
            return IndexOfChild(child);
        }

        /// <summary>The view shown when the adapter is empty (this view is gone then).</summary>
        public View EmptyView
        {
            get => emptyView;
            set
            {
                emptyView = value;
                UpdateEmptyStatus();
            }
        }

        internal void UpdateEmptyStatus()
        {
            if (emptyView == null)
            {
                return;
            }
            bool empty = RawAdapter == null || RawAdapter.IsEmpty;
            emptyView.Visibility = empty ? ViewStates.Visible : ViewStates.Gone;
            Visibility = empty ? ViewStates.Gone : ViewStates.Visible;
        }

        public override void AddView(View child)
        {
            // Throws NotSupportedException here, where Android throws
            // UnsupportedOperationException. On Android, AdapterView also refuses the other
            // AddView overloads, which this class leaves to the base class; AddViewInternal relies
            // on the three-argument one.
            throw new NotSupportedException("addView(View) is not supported in AdapterView");
        }

        internal void AddViewInternal(View child, int index)
        {
            base.AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        }
    }

    public abstract partial class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract T Adapter { get; set; }

        public override IAdapter RawAdapter
        {
            get => Adapter;
            set => Adapter = (T)value;
        }
    }

    /// <summary>A list of item views: one child per item (the adapter's GetView), rebuilt on NotifyDataSetChanged.</summary>
    public abstract partial class AbsListView : AdapterView<IListAdapter>
    {
        IListAdapter adapter;
        readonly List<View> itemViews = new List<View>();
        readonly Dictionary<int, bool> checkedPositions = new Dictionary<int, bool>();
        bool refreshPosted;

        protected AbsListView(Context context) : base(context)
        {
        }

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            string mode = (attrs as XmlAttributeSet)?.Get("choiceMode");
            // Only singleChoice and multipleChoice are read, so a multipleChoiceModal attribute
            // leaves the mode at None here, while Android sets the modal mode.
            if (mode == "singleChoice")
            {
                ChoiceMode = ChoiceMode.Single;
            }
            else if (mode == "multipleChoice")
            {
                ChoiceMode = ChoiceMode.Multiple;
            }
        }

        protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                {
                    old.DataSetChanged -= OnDataSetChanged;
                }
                adapter = value;
                if (adapter is BaseAdapter now)
                {
                    now.DataSetChanged += OnDataSetChanged;
                }
                checkedPositions.Clear();
                RebuildItems(false);
            }
        }

        void OnDataSetChanged()
        {
            if (Host.IsMainThread)
            {
                RebuildItems(true);
            }
            else if (!refreshPosted)
            {
                refreshPosted = true;
                Host.Post(() =>
                {
                    refreshPosted = false;
                    RebuildItems(true);
                });
            }
        }

        /// <summary>Header views before the items (ListView).</summary>
        internal virtual IList<View> Headers => Array.Empty<View>();

        /// <summary>Footer views after the items (ListView).</summary>
        internal virtual IList<View> Footers => Array.Empty<View>();

        /// <summary>Makes a view per adapter item (reusing the old view of the same position and type as convertView).</summary>
        internal void RebuildItems(bool recycle)
        {
            var old = new List<View>(itemViews);
            var oldTypes = new List<int>(itemTypes);
            foreach (View v in old)
            {
                RemoveView(v);
            }
            itemViews.Clear();
            itemTypes.Clear();
            int headerCount = Headers.Count;
            if (adapter != null)
            {
                int count = adapter.Count;
                for (int i = 0; i < count; i++)
                {
                    int type = adapter.GetItemViewType(i);
                    View convert = recycle && i < old.Count && oldTypes[i] == type && type >= 0 ? old[i] : null;
                    View view = adapter.GetView(i, convert, this);
                    if (view == null)
                    {
                        throw new Java.Lang.IllegalStateException("The adapter's GetView returned null for position " + i);
                    }
                    if (view.Parent is ViewGroup p)
                    {
                        p.RemoveView(view);
                    }
                    itemViews.Add(view);
                    itemTypes.Add(type);
                    AddViewInternal(view, headerCount + i);
                    UpdateChecked(view, headerCount + i);
                }
            }
            UpdateEmptyStatus();
            ScheduleGlobalLayout();
        }

        readonly List<int> itemTypes = new List<int>();

        /// <summary>The item views in adapter order (for the device).</summary>
        public IList<View> ItemViews => itemViews.ToArray();

        internal override int PositionOfChild(View child)
        {
            int header = Headers.IndexOf(child);
            if (header >= 0)
            {
                return header;
            }
            int item = itemViews.IndexOf(child);
            if (item >= 0)
            {
                return Headers.Count + item;
            }
            int footer = Footers.IndexOf(child);
            if (footer >= 0)
            {
                return Headers.Count + itemViews.Count + footer;
            }
            return InvalidPosition;
        }

        public override int Count => Headers.Count + (adapter?.Count ?? 0) + Footers.Count;

        public override Java.Lang.Object GetItemAtPosition(int position)
        {
            int item = position - Headers.Count;
            return adapter == null || item < 0 || item >= adapter.Count ? null : adapter.GetItem(item);
        }

        public override long GetItemIdAtPosition(int position)
        {
            int item = position - Headers.Count;
            // Gives -1 for any position outside the adapter's items, negative ones included.
            // Android gives InvalidRowId (long.MinValue) for a negative position, and -1 only for
            // header and footer positions.
            return adapter == null || item < 0 || item >= adapter.Count ? -1 : adapter.GetItemId(item);
        }

        int selected = InvalidPosition;

        public override int SelectedItemPosition => selected;

        public override View SelectedView => selected < 0 ? null : GetChildAt(selected);

        /// <summary>
        /// Only records the position, without clamping or scrolling, whereas Android's ListView
        /// scrolls to bring that item into view.
        /// </summary>
        public override void SetSelection(int position)
        {
            selected = position;
        }

        public void SmoothScrollToPosition(int position)
        {
            // Changes the selected position here; Android's SmoothScrollToPosition only scrolls
            // and leaves the selection as it was.
            selected = position;
        }

        public bool FastScrollEnabled { get; set; }

        public bool FastScrollAlwaysVisible { get; set; }

        public bool TextFilterEnabled { get; set; }

        public bool SmoothScrollbarEnabled { get; set; } = true;

        public bool StackFromBottom { get; set; }

        public bool ScrollingCacheEnabled { get; set; } = true;

        public Android.Graphics.Drawables.Drawable Selector { get; private set; }

        public void SetSelector(Android.Graphics.Drawables.Drawable sel)
        {
            Selector = sel;
        }

        public void SetSelector(int resID)
        {
            Selector = StandInDrawables.FromResource(Context, resID);
        }

        // ---- choice ----

        public ChoiceMode ChoiceMode { get; set; }

        public void SetItemChecked(int position, bool value)
        {
            if (ChoiceMode == ChoiceMode.None)
            {
                return;
            }
            if (ChoiceMode == ChoiceMode.Single && value)
            {
                checkedPositions.Clear();
            }
            if (value)
            {
                checkedPositions[position] = true;
            }
            else
            {
                checkedPositions.Remove(position);
            }
            for (int i = 0; i < ChildCount; i++)
            {
                UpdateChecked(GetChildAt(i), PositionOfChild(GetChildAt(i)));
            }
        }

        void UpdateChecked(View view, int position)
        {
            if (ChoiceMode == ChoiceMode.None)
            {
                return;
            }
            bool isChecked = checkedPositions.ContainsKey(position);
            if (view is ICheckable checkable)
            {
                checkable.Checked = isChecked;
            }
            else
            {
                view.Activated = isChecked;
            }
        }

        public bool IsItemChecked(int position)
        {
            return checkedPositions.ContainsKey(position);
        }

        public int CheckedItemPosition
        {
            get
            {
                if (ChoiceMode != ChoiceMode.Single)
                {
                    return InvalidPosition;
                }
                foreach (int p in checkedPositions.Keys)
                {
                    return p;
                }
                return InvalidPosition;
            }
        }

        public int CheckedItemCount => checkedPositions.Count;

        public void ClearChoices()
        {
            checkedPositions.Clear();
        }

        /// <summary>A tap on an item: the choice state is updated first, then the click listener runs.</summary>
        public override bool PerformItemClick(View view, int position, long id)
        {
            if (ChoiceMode == ChoiceMode.Single)
            {
                SetItemChecked(position, true);
            }
            else if (ChoiceMode == ChoiceMode.Multiple || ChoiceMode == ChoiceMode.MultipleModal)
            {
                SetItemChecked(position, !IsItemChecked(position));
            }
            return base.PerformItemClick(view, position, id) || ChoiceMode != ChoiceMode.None;
        }

        public partial class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h)
            {
            }

            /// <summary>
            /// The viewType argument is dropped here; Android's AbsListView.LayoutParams keeps it
            /// as the item's view type.
            /// </summary>
            public LayoutParams(int w, int h, int viewType) : base(w, h)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
            }
        }

        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p)
        {
            return p is LayoutParams;
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }

        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p)
        {
            return new LayoutParams(p);
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            return new LayoutParams(Context, attrs);
        }
    }

    /// <summary>A vertical list: header views, a view per adapter item, footer views.</summary>
    [JavaName("android.widget.ListView")]
    public partial class ListView : AbsListView
    {
        readonly List<View> headers = new List<View>();
        readonly List<View> footers = new List<View>();

        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// defStyleAttr is ignored and only the attribute set is read, as in the two-argument
        /// constructor; on Android it supplies default style values.
        /// </summary>
        public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal override IList<View> Headers => headers;

        internal override IList<View> Footers => footers;

        public int HeaderViewsCount => headers.Count;

        public int FooterViewsCount => footers.Count;

        public void AddHeaderView(View v)
        {
            AddHeaderView(v, null, true);
        }

        /// <summary>
        /// data and isSelectable are ignored. GetItemAtPosition gives null for a header position,
        /// whereas Android returns the data passed here, and isSelectable has no effect.
        /// </summary>
        public void AddHeaderView(View v, Java.Lang.Object data, bool isSelectable)
        {
            headers.Add(v);
            AddViewInternal(v, headers.Count - 1);
        }

        public bool RemoveHeaderView(View v)
        {
            if (!headers.Remove(v))
            {
                return false;
            }
            RemoveView(v);
            return true;
        }

        public void AddFooterView(View v)
        {
            AddFooterView(v, null, true);
        }

        /// <summary>
        /// As with headers, data and isSelectable are ignored, so a footer position gives a null
        /// item.
        /// </summary>
        public void AddFooterView(View v, Java.Lang.Object data, bool isSelectable)
        {
            footers.Add(v);
            AddViewInternal(v, ChildCount);
        }

        public bool RemoveFooterView(View v)
        {
            if (!footers.Remove(v))
            {
                return false;
            }
            RemoveView(v);
            return true;
        }

        public Android.Graphics.Drawables.Drawable Divider { get; set; }

        public int DividerHeight { get; set; }

        public bool ItemsCanFocus { get; set; }

        /// <summary>
        /// The y offset is ignored and only the selection is stored; Android also places that item
        /// y pixels below the list's top edge.
        /// </summary>
        public void SetSelectionFromTop(int position, int y)
        {
            SetSelection(position);
        }
    }

    /// <summary>A grid of item views (a view per adapter item, in order).</summary>
    [JavaName("android.widget.GridView")]
    public partial class GridView : AbsListView
    {
        public GridView(Context context) : base(context)
        {
        }

        public GridView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            NumColumns = AttrInt(attrs as XmlAttributeSet, "numColumns", 1);
        }

        protected GridView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int NumColumns { get; set; } = 1;

        public int ColumnWidth { get; set; }

        public int HorizontalSpacing { get; set; }

        public int VerticalSpacing { get; set; }

        public StretchMode StretchMode { get; set; }

        public new partial class LayoutParams : AbsListView.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
            }
        }
    }

    public enum StretchMode
    {
        NoStretch = 0,
        StretchSpacing = 1,
        StretchColumnWidth = 2,
        StretchSpacingUniform = 3,
    }

    /// <summary>A spinner base: the selected position and the view of the selected item.</summary>
    public abstract partial class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        ISpinnerAdapter adapter;
        int selected = InvalidPosition;
        int notified = InvalidPosition;
        bool notifyPosted;
        View selectedView;

        protected AbsSpinner(Context context) : base(context)
        {
        }

        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            string entries = (attrs as XmlAttributeSet)?.Get("entries");
            if (!string.IsNullOrEmpty(entries))
            {
                int arrayId = Res.IdOf(entries);
                if (arrayId != 0)
                {
                    var entriesAdapter = new ArrayAdapter(context, Android.Resource.Layout.SimpleSpinnerItem, (System.Collections.IList)Res.GetStringArray(arrayId));
                    entriesAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                    Adapter = entriesAdapter;
                }
            }
        }

        protected AbsSpinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override ISpinnerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                {
                    old.DataSetChanged -= OnDataSetChanged;
                }
                adapter = value;
                if (adapter is BaseAdapter now)
                {
                    now.DataSetChanged += OnDataSetChanged;
                }
                notified = InvalidPosition;
                selected = adapter != null && adapter.Count > 0 ? 0 : InvalidPosition;
                RefreshSelectedView();
                ScheduleSelectionNotify();
            }
        }

        void OnDataSetChanged()
        {
            void Apply()
            {
                int count = adapter?.Count ?? 0;
                if (selected >= count)
                {
                    selected = count - 1;
                }
                if (selected < 0 && count > 0)
                {
                    selected = 0;
                }
                RefreshSelectedView();
                ScheduleSelectionNotify();
            }
            if (Host.IsMainThread)
            {
                Apply();
            }
            else
            {
                Host.Post(Apply);
            }
        }

        void RefreshSelectedView()
        {
            View old = selectedView;
            if (old != null)
            {
                RemoveView(old);
            }
            selectedView = null;
            if (adapter != null && selected >= 0 && selected < adapter.Count)
            {
                selectedView = adapter.GetView(selected, old, this);
                if (selectedView != null)
                {
                    if (selectedView.Parent is ViewGroup p)
                    {
                        p.RemoveView(selectedView);
                    }
                    AddViewInternal(selectedView, 0);
                }
            }
            UpdateEmptyStatus();
        }

        /// <summary>As Android: the selection listener hears of a new selection after the next layout (on the main looper).</summary>
        void ScheduleSelectionNotify()
        {
            if (notifyPosted)
            {
                return;
            }
            notifyPosted = true;
            Host.Post(() =>
            {
                notifyPosted = false;
                if (selected == notified)
                {
                    return;
                }
                notified = selected;
                if (selected >= 0)
                {
                    FireItemSelected(selectedView, selected, adapter.GetItemId(selected));
                }
                else
                {
                    FireNothingSelected();
                }
            });
        }

        public override int SelectedItemPosition => selected;

        public override View SelectedView => selectedView;

        /// <summary>Selects an item (the device's pick too); the ItemSelected listener runs on the main looper if it changed.</summary>
        public override void SetSelection(int position)
        {
            int count = adapter?.Count ?? 0;
            if (position < 0 || position >= count)
            {
                position = count > 0 ? Math.Max(0, Math.Min(position, count - 1)) : InvalidPosition;
            }
            if (position == selected)
            {
                return;
            }
            selected = position;
            RefreshSelectedView();
            ScheduleSelectionNotify();
        }

        public virtual void SetSelection(int position, bool animate)
        {
            SetSelection(position);
        }

        /// <summary>The texts of the drop-down items (for the device).</summary>
        public IList<string> ItemTexts
        {
            get
            {
                var texts = new List<string>();
                if (adapter != null)
                {
                    for (int i = 0; i < adapter.Count; i++)
                    {
                        texts.Add(adapter.GetItem(i)?.ToString());
                    }
                }
                return texts;
            }
        }

        public override void RemoveAllViews()
        {
            base.RemoveAllViews();
            selectedView = null;
        }
    }

    [JavaName("android.widget.Spinner")]
    public partial class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context)
        {
        }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Prompt = AttrText(attrs as XmlAttributeSet, "prompt");
        }

        /// <summary>
        /// defStyleAttr is ignored, and the prompt attribute is not read in this overload, unlike
        /// the two-argument constructor.
        /// </summary>
        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Prompt { get; set; }

        public void SetPromptId(int promptId)
        {
            Prompt = Res.GetString(promptId);
        }

        public int DropDownWidth { get; set; }

        public GravityFlags Gravity { get; set; }

        /// <summary>
        /// Runs the base click and returns true, but no drop-down or dialog is shown; Android's
        /// Spinner opens its popup when no click listener handled the click.
        /// </summary>
        public override bool PerformClick()
        {
            base.PerformClick();
            return true;
        }
    }
}

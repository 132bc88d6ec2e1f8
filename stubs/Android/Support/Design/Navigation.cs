// Stands in for the design library's TabLayout, BottomNavigationView (+Internal.BottomNavigationMenuView) and NavigationView.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.Design.Internal;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    using ViewPager = Android.Support.V4.View.ViewPager;
    using PagerAdapter = Android.Support.V4.View.PagerAdapter;

    [AndroidStandIn.JavaName("android.support.design.widget.TabLayout")]
    public partial class TabLayout : FrameLayout
    {
        public const int ModeScrollable = 0;
        public const int ModeFixed = 1;
        public const int GravityFill = 0;
        public const int GravityCenter = 1;

        readonly List<Tab> tabs = new List<Tab>();
        readonly List<IOnTabSelectedListener> listeners = new List<IOnTabSelectedListener>();
        readonly LinearLayout strip;
        Tab selected;
        IOnTabSelectedListener legacyListener;
        ViewPager viewPager;
        IOnTabSelectedListener pagerTabListener;
        PageListener pagerPageListener;

        public TabLayout(Context context) : this(context, null)
        {
        }

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            strip = new LinearLayout(context);
            AddView(strip);
        }

        public TabLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        protected TabLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The mode and gravity are only stored in this stub and, unlike Android, do not change how
        /// the tabs are laid out.
        /// </summary>
        public int TabMode { get; set; } = ModeFixed;

        public int TabGravity { get; set; } = GravityFill;

        /// <summary>
        /// This setter is empty in this stub, as are the two that follow it. The colors and the
        /// indicator are neither stored nor drawn, whereas Android's TabLayout applies them to its
        /// tabs.
        /// </summary>
        public void SetTabTextColors(int normalColor, int selectedColor)
        {
        }

        public void SetSelectedTabIndicatorColor(int color)
        {
        }

        public void SetSelectedTabIndicatorHeight(int height)
        {
        }

        public int TabCount => tabs.Count;

        public int SelectedTabPosition => selected?.Position ?? -1;

        public IList<Tab> Tabs => tabs.AsReadOnly();

        public Tab NewTab()
        {
            return new Tab(this);
        }

        public Tab GetTabAt(int index)
        {
            return index < 0 || index >= tabs.Count ? null : tabs[index];
        }

        public void AddTab(Tab tab)
        {
            AddTab(tab, tabs.Count == 0);
        }

        public void AddTab(Tab tab, bool setSelected)
        {
            AddTab(tab, tabs.Count, setSelected);
        }

        public void AddTab(Tab tab, int position)
        {
            AddTab(tab, position, tabs.Count == 0);
        }

        public void AddTab(Tab tab, int position, bool setSelected)
        {
            if (tab.Parent != this)
            {
                // This stub throws System.ArgumentException, where Android throws
                // java.lang.IllegalArgumentException with the same message.
                throw new ArgumentException("Tab belongs to a different TabLayout.");
            }
            tabs.Insert(position, tab);
            Renumber();
            strip.AddView(tab.TabView, position);
            if (setSelected)
            {
                tab.Select();
            }
        }

        public void RemoveTab(Tab tab)
        {
            // There is no owner check here. Android throws when the tab belongs to another
            // TabLayout, while this stub removes whatever tab of its own sits at that position,
            // and does nothing for a position of -1.
            RemoveTabAt(tab.Position);
        }

        public void RemoveTabAt(int position)
        {
            if (position < 0 || position >= tabs.Count)
            {
                // An out-of-range position is ignored here, whereas Android's list removal throws
                // an IndexOutOfBoundsException.
                return;
            }
            var tab = tabs[position];
            int selectedPosition = selected?.Position ?? 0;
            tabs.RemoveAt(position);
            strip.RemoveView(tab.TabView);
            tab.Position = -1;
            Renumber();
            if (selectedPosition == position)
            {
                SelectTab(tabs.Count == 0 ? null : tabs[Math.Max(0, position - 1)]);
            }
        }

        public void RemoveAllTabs()
        {
            foreach (var tab in tabs)
            {
                tab.Position = -1;
            }
            tabs.Clear();
            strip.RemoveAllViews();
            selected = null;
        }

        void Renumber()
        {
            for (int i = 0; i < tabs.Count; i++)
            {
                tabs[i].Position = i;
            }
        }

        public void AddOnTabSelectedListener(IOnTabSelectedListener listener)
        {
            if (listener != null && !listeners.Contains(listener))
            {
                listeners.Add(listener);
            }
        }

        public void RemoveOnTabSelectedListener(IOnTabSelectedListener listener)
        {
            listeners.Remove(listener);
        }

        public void ClearOnTabSelectedListeners()
        {
            listeners.Clear();
        }

        public void SetOnTabSelectedListener(IOnTabSelectedListener listener)
        {
            if (legacyListener != null)
            {
                listeners.Remove(legacyListener);
            }
            legacyListener = listener;
            AddOnTabSelectedListener(listener);
        }

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public event EventHandler<TabUnselectedEventArgs> TabUnselected;

        public event EventHandler<TabReselectedEventArgs> TabReselected;

        internal void SelectTab(Tab tab)
        {
            var current = selected;
            if (current == tab)
            {
                if (current != null)
                {
                    for (int i = listeners.Count - 1; i >= 0; i--)
                    {
                        listeners[i].OnTabReselected(tab);
                    }
                    TabReselected?.Invoke(this, new TabReselectedEventArgs(tab));
                }
                return;
            }
            if (current != null)
            {
                for (int i = listeners.Count - 1; i >= 0; i--)
                {
                    listeners[i].OnTabUnselected(current);
                }
                TabUnselected?.Invoke(this, new TabUnselectedEventArgs(current));
            }
            selected = tab;
            if (tab != null)
            {
                for (int i = listeners.Count - 1; i >= 0; i--)
                {
                    listeners[i].OnTabSelected(tab);
                }
                TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
            }
        }

        public void SetupWithViewPager(ViewPager pager)
        {
            SetupWithViewPager(pager, true);
        }

        public void SetupWithViewPager(ViewPager pager, bool autoRefresh)
        {
            if (viewPager != null)
            {
                viewPager.RemoveOnPageChangeListener(pagerPageListener);
                viewPager.AdapterChanged -= OnPagerAdapterChanged;
                viewPager.DataChanged -= PopulateFromPagerAdapter;
            }
            if (pagerTabListener != null)
            {
                RemoveOnTabSelectedListener(pagerTabListener);
                pagerTabListener = null;
            }
            viewPager = pager;
            if (pager == null)
            {
                RemoveAllTabs();
                return;
            }
            pagerPageListener = new PageListener(this);
            pager.AddOnPageChangeListener(pagerPageListener);
            pagerTabListener = new PagerTabListener(pager);
            AddOnTabSelectedListener(pagerTabListener);
            if (autoRefresh)
            {
                pager.DataChanged += PopulateFromPagerAdapter;
            }
            pager.AdapterChanged += OnPagerAdapterChanged;
            PopulateFromPagerAdapter();
        }

        void OnPagerAdapterChanged(PagerAdapter oldAdapter, PagerAdapter newAdapter)
        {
            if (viewPager != null)
            {
                PopulateFromPagerAdapter();
            }
        }

        void PopulateFromPagerAdapter()
        {
            RemoveAllTabs();
            var adapter = viewPager?.Adapter;
            if (adapter == null)
            {
                return;
            }
            int count = adapter.Count;
            for (int i = 0; i < count; i++)
            {
                AddTab(NewTab().SetText(adapter.GetPageTitle(i)), false);
            }
            int current = viewPager.CurrentItem;
            if (count > 0 && current != SelectedTabPosition && current < count)
            {
                SelectTab(GetTabAt(current));
            }
        }

        sealed class PageListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
        {
            readonly TabLayout owner;

            public PageListener(TabLayout owner)
            {
                this.owner = owner;
            }

            public void OnPageScrollStateChanged(int state)
            {
            }

            public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
            {
            }

            public void OnPageSelected(int position)
            {
                if (owner.SelectedTabPosition != position && position < owner.TabCount)
                {
                    owner.SelectTab(owner.GetTabAt(position));
                }
            }
        }

        sealed class PagerTabListener : Java.Lang.Object, IOnTabSelectedListener
        {
            readonly ViewPager pager;

            public PagerTabListener(ViewPager pager)
            {
                this.pager = pager;
            }

            public void OnTabReselected(Tab tab)
            {
            }

            public void OnTabSelected(Tab tab)
            {
                pager.CurrentItem = tab.Position;
            }

            public void OnTabUnselected(Tab tab)
            {
            }
        }

        public sealed partial class Tab : Java.Lang.Object
        {
            public const int InvalidPosition = -1;

            string text;
            readonly TextView label;

            internal Tab(TabLayout parent)
            {
                Parent = parent;
                TabView = new LinearLayout(parent.Context);
                label = new TextView(parent.Context);
                TabView.AddView(label);
                TabView.Click += (s, e) => Select();
                label.Click += (s, e) => Select();
            }

            internal TabLayout Parent { get; }

            /// <summary>The view the tab shows in the strip (the device taps it by its text).</summary>
            public LinearLayout TabView { get; }

            public int Position { get; internal set; } = InvalidPosition;

            public bool IsSelected => Parent.selected == this;

            public void Select()
            {
                Parent.SelectTab(this);
            }

            public string Text
            {
                get => text;
                set => SetText(value);
            }

            public Java.Lang.ICharSequence TextFormatted
            {
                get => text == null ? null : new Java.Lang.String(text);
                set => SetText(value?.ToString());
            }

            public Tab SetText(string value)
            {
                text = value;
                label.Text = value;
                return this;
            }

            public Tab SetText(Java.Lang.ICharSequence value)
            {
                return SetText(value?.ToString());
            }

            public Tab SetText(int resId)
            {
                return SetText(Parent.Context.GetString(resId));
            }

            public Drawable Icon { get; private set; }

            public int IconResource { get; private set; }

            public Tab SetIcon(int resId)
            {
                // The icon is only stored in this stub, and the tab view shows its label alone,
                // unlike Android, which draws the icon in the tab.
                IconResource = resId;
                Icon = resId == 0 ? null : Parent.Context.Resources.GetDrawable(resId);
                return this;
            }

            public Tab SetIcon(Drawable icon)
            {
                IconResource = 0;
                Icon = icon;
                return this;
            }

            public Android.Views.View CustomView { get; private set; }

            public Tab SetCustomView(Android.Views.View view)
            {
                if (CustomView != null)
                {
                    TabView.RemoveView(CustomView);
                }
                CustomView = view;
                if (view != null)
                {
                    if (view.Parent is ViewGroup p)
                    {
                        p.RemoveView(view);
                    }
                    // The label stays in the tab view beside the custom view here, while Android
                    // hides the tab's default text and icon views as long as a custom view is set.
                    TabView.AddView(view);
                }
                return this;
            }

            public Tab SetCustomView(int resId)
            {
                return SetCustomView(LayoutInflater.From(Parent.Context).Inflate(resId, TabView, false));
            }

            public Java.Lang.Object Tag { get; set; }

            public Tab SetTag(Java.Lang.Object tag)
            {
                Tag = tag;
                return this;
            }

            public string ContentDescription { get; set; }

            public Tab SetContentDescription(string contentDescription)
            {
                ContentDescription = contentDescription;
                return this;
            }
        }

        public partial interface IOnTabSelectedListener : IJavaObject
        {
            void OnTabReselected(Tab tab);

            void OnTabSelected(Tab tab);

            void OnTabUnselected(Tab tab);
        }

        public partial class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab)
            {
                Tab = tab;
            }

            public Tab Tab { get; }
        }

        public partial class TabUnselectedEventArgs : EventArgs
        {
            public TabUnselectedEventArgs(Tab tab)
            {
                Tab = tab;
            }

            public Tab Tab { get; }
        }

        public partial class TabReselectedEventArgs : EventArgs
        {
            public TabReselectedEventArgs(Tab tab)
            {
                Tab = tab;
            }

            public Tab Tab { get; }
        }
    }

    [AndroidStandIn.JavaName("android.support.design.widget.BottomNavigationView")]
    public partial class BottomNavigationView : FrameLayout
    {
        readonly AndroidStandIn.MenuImpl menu;
        readonly BottomNavigationMenuView menuView;
        IOnNavigationItemSelectedListener selectedListener;
        IOnNavigationItemReselectedListener reselectedListener;

        public BottomNavigationView(Context context) : this(context, null)
        {
        }

        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            menu = new AndroidStandIn.MenuImpl(context);
            menuView = new BottomNavigationMenuView(context);
            menuView.Attach(this);
            AddView(menuView);
            if (attrs is AndroidStandIn.XmlAttributeSet xml)
            {
                var m = xml.Get("menu");
                if (!string.IsNullOrEmpty(m))
                {
                    int id = AndroidStandIn.Res.IdOf(m);
                    if (id != 0)
                    {
                        InflateMenu(id);
                    }
                }
            }
        }

        public BottomNavigationView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        protected BottomNavigationView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public const int MaxItemCount = 5;

        public IMenu Menu => menu;

        internal AndroidStandIn.MenuImpl MenuImpl => menu;

        public void InflateMenu(int resId)
        {
            // There is no item limit here, while Android's bottom navigation menu throws an
            // IllegalArgumentException once more than MaxItemCount items are added.
            new MenuInflater(Context).Inflate(resId, menu);
            // The items form one exclusive checkable group; the first is checked, as the menu view does at start.
            foreach (var item in menu.Items)
            {
                menu.SetGroupCheckable(item.GroupId, true, true);
            }
            if (menu.Items.Count > 0)
            {
                bool anyChecked = false;
                foreach (var item in menu.Items)
                {
                    anyChecked |= item.IsChecked;
                }
                if (!anyChecked)
                {
                    menu.Items[0].SetChecked(true);
                }
            }
            menuView.UpdateMenuView();
        }

        public int SelectedItemId
        {
            get
            {
                foreach (var item in menu.Items)
                {
                    if (item.IsChecked)
                    {
                        return item.ItemId;
                    }
                }
                return 0;
            }
            set
            {
                var item = menu.FindItem(value);
                // fromTap is false, so the reselect listener is skipped here. Android routes
                // setSelectedItemId through the same callback and calls the reselect listener when
                // the id is already selected.
                if (item != null && !PerformItemAction(item, false))
                {
                    item.SetChecked(true);
                }
            }
        }

        /// <summary>
        /// The resource is only stored and, unlike Android, no background is applied to the item
        /// views.
        /// </summary>
        public int ItemBackgroundResource { get; set; }

        public void SetOnNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener)
        {
            selectedListener = listener;
        }

        public void SetOnNavigationItemReselectedListener(IOnNavigationItemReselectedListener listener)
        {
            reselectedListener = listener;
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected
        {
            add => AndroidStandIn.EventForwarder.Add(ref selectedListener, () => new SelectedForwarder(this), value);
            remove => AndroidStandIn.EventForwarder.Remove<SelectedForwarder, NavigationItemSelectedEventArgs>(selectedListener, value);
        }

        public event EventHandler<NavigationItemReselectedEventArgs> NavigationItemReselected
        {
            add => AndroidStandIn.EventForwarder.Add(ref reselectedListener, () => new ReselectedForwarder(this), value);
            remove => AndroidStandIn.EventForwarder.Remove<ReselectedForwarder, NavigationItemReselectedEventArgs>(reselectedListener, value);
        }

        // A tap on an item: reselect, or ask the listener; true means "handled, do not check the item" (the menu's callback contract).
        bool PerformItemAction(IMenuItem item, bool fromTap)
        {
            if (item is AndroidStandIn.MenuItemImpl impl && impl.InvokeClickListener())
            {
                return true;
            }
            if (fromTap && reselectedListener != null && item.ItemId == SelectedItemId)
            {
                reselectedListener.OnNavigationItemReselected(item);
                return true;
            }
            return selectedListener != null && !selectedListener.OnNavigationItemSelected(item);
        }

        /// <summary>The device taps the item with this id: the listener is asked and the item checked if it agrees. False if there is no such item.</summary>
        public bool SelectItem(int itemId)
        {
            var item = menu.FindItem(itemId);
            if (item == null || !item.IsEnabled || !item.IsVisible)
            {
                return false;
            }
            if (!PerformItemAction(item, true))
            {
                item.SetChecked(true);
            }
            return true;
        }

        public partial interface IOnNavigationItemSelectedListener : IJavaObject
        {
            bool OnNavigationItemSelected(IMenuItem item);
        }

        public partial interface IOnNavigationItemReselectedListener : IJavaObject
        {
            void OnNavigationItemReselected(IMenuItem item);
        }

        public partial class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }

        public partial class NavigationItemReselectedEventArgs : EventArgs
        {
            public NavigationItemReselectedEventArgs(IMenuItem item)
            {
                Item = item;
            }

            public IMenuItem Item { get; }
        }

        sealed class SelectedForwarder : AndroidStandIn.EventForwarder<NavigationItemSelectedEventArgs>, IOnNavigationItemSelectedListener
        {
            public SelectedForwarder(BottomNavigationView owner) : base(owner)
            {
            }

            public bool OnNavigationItemSelected(IMenuItem item) => Raise(new NavigationItemSelectedEventArgs(true, item)).Handled;
        }

        sealed class ReselectedForwarder : AndroidStandIn.EventForwarder<NavigationItemReselectedEventArgs>, IOnNavigationItemReselectedListener
        {
            public ReselectedForwarder(BottomNavigationView owner) : base(owner)
            {
            }

            public void OnNavigationItemReselected(IMenuItem item) => Raise(new NavigationItemReselectedEventArgs(item));
        }
    }

    [AndroidStandIn.JavaName("android.support.design.widget.NavigationView")]
    public partial class NavigationView : FrameLayout
    {
        readonly AndroidStandIn.MenuImpl menu;
        IOnNavigationItemSelectedListener listener;

        public NavigationView(Context context) : this(context, null)
        {
        }

        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            menu = new AndroidStandIn.MenuImpl(context);
            if (attrs is AndroidStandIn.XmlAttributeSet xml)
            {
                var m = xml.Get("menu");
                if (!string.IsNullOrEmpty(m))
                {
                    int id = AndroidStandIn.Res.IdOf(m);
                    if (id != 0)
                    {
                        InflateMenu(id);
                    }
                }
                var header = xml.Get("headerLayout");
                if (!string.IsNullOrEmpty(header))
                {
                    int id = AndroidStandIn.Res.IdOf(header);
                    if (id != 0)
                    {
                        InflateHeaderView(id);
                    }
                }
            }
        }

        protected NavigationView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public IMenu Menu => menu;

        public void InflateMenu(int resId)
        {
            new MenuInflater(Context).Inflate(resId, menu);
        }

        readonly List<Android.Views.View> headers = new List<Android.Views.View>();

        public int HeaderCount => headers.Count;

        public Android.Views.View GetHeaderView(int index)
        {
            // An index out of range throws ArgumentOutOfRangeException here, whereas Android
            // returns null for a header index it does not have.
            return headers[index];
        }

        public Android.Views.View InflateHeaderView(int resId)
        {
            var view = LayoutInflater.From(Context).Inflate(resId, this, false);
            AddHeaderView(view);
            return view;
        }

        public void AddHeaderView(Android.Views.View view)
        {
            headers.Add(view);
            AddView(view);
        }

        public void SetCheckedItem(int id)
        {
            menu.FindItem(id)?.SetChecked(true);
        }

        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener l)
        {
            listener = l;
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        /// <summary>The device taps the item with this id.</summary>
        public bool SelectItem(int itemId)
        {
            var item = menu.FindItem(itemId);
            if (item == null)
            {
                return false;
            }
            bool check = false;
            if (listener != null)
            {
                check = listener.OnNavigationItemSelected(item);
            }
            var h = NavigationItemSelected;
            if (h != null)
            {
                var args = new NavigationItemSelectedEventArgs(true, item);
                h(this, args);
                check |= args.Handled;
            }
            if (check)
            {
                item.SetChecked(true);
            }
            return true;
        }

        public partial interface IOnNavigationItemSelectedListener : IJavaObject
        {
            bool OnNavigationItemSelected(IMenuItem menuItem);
        }

        public partial class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
            {
                Handled = handled;
                MenuItem = menuItem;
            }

            public bool Handled { get; set; }

            public IMenuItem MenuItem { get; }
        }
    }
}

namespace Android.Support.Design.Internal
{
    using Android.Support.Design.Widget;

    [AndroidStandIn.JavaName("android.support.design.internal.BottomNavigationMenuView")]
    public partial class BottomNavigationMenuView : ViewGroup
    {
        BottomNavigationView owner;

        public BottomNavigationMenuView(Context context) : base(context)
        {
        }

        public BottomNavigationMenuView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected BottomNavigationMenuView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal void Attach(BottomNavigationView navigationView)
        {
            owner = navigationView;
            owner.MenuImpl.Changed += (s, e) => UpdateMenuView();
        }

        /// <summary>The item views: one per visible menu item, with its title; tapping one selects it.</summary>
        public void UpdateMenuView()
        {
            if (owner == null)
            {
                return;
            }
            var items = owner.MenuImpl.Items;
            bool same = ChildCount == CountVisible(items);
            int index = 0;
            foreach (var item in items)
            {
                if (!item.IsVisible)
                {
                    continue;
                }
                if (same)
                {
                    var v = GetChildAt(index) as BottomNavigationItemView;
                    same = v != null && v.ItemId == item.ItemId;
                }
                index++;
            }
            if (same)
            {
                for (int i = 0; i < ChildCount; i++)
                {
                    ((BottomNavigationItemView)GetChildAt(i)).Refresh();
                }
                return;
            }
            RemoveAllViews();
            foreach (var item in items)
            {
                if (item.IsVisible)
                {
                    // Hidden items get no view here, so child positions follow the visible items
                    // only. Android builds a view for every menu item and hides the invisible
                    // ones.
                    AddView(new BottomNavigationItemView(Context, owner, item));
                }
            }
        }

        static int CountVisible(IList<AndroidStandIn.MenuItemImpl> items)
        {
            int n = 0;
            foreach (var item in items)
            {
                if (item.IsVisible)
                {
                    n++;
                }
            }
            return n;
        }
    }

    // One item of the bottom navigation bar (its title as text; a tap selects it).
    public sealed partial class BottomNavigationItemView : FrameLayout
    {
        readonly AndroidStandIn.MenuItemImpl item;
        readonly TextView label;

        internal BottomNavigationItemView(Context context, BottomNavigationView owner, AndroidStandIn.MenuItemImpl item) : base(context)
        {
            this.item = item;
            label = new TextView(context);
            AddView(label);
            Refresh();
            Click += (s, e) => owner.SelectItem(item.ItemId);
            label.Click += (s, e) => owner.SelectItem(item.ItemId);
        }

        public int ItemId => item?.ItemId ?? 0;

        public bool Checked => item != null && item.IsChecked;

        public AndroidStandIn.MenuItemImpl ItemData => item;

        // The shifting animation and the checked look are not shown; the checked state is the menu item's.
        public void SetShiftingMode(bool enabled)
        {
        }

        public void SetChecked(bool isChecked)
        {
        }

        internal void Refresh()
        {
            label.Text = item.Title;
            // Only the title and the enabled state reach the view in this stub, while Android also
            // shows the item's icon.
            Enabled = item.IsEnabled;
        }
    }
}

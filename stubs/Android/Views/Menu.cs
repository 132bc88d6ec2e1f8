// Stands in for Android.Views menus (IMenu, IMenuItem, MenuInflater reading Resources/menu) with the stand-in's MenuImpl/MenuItemImpl.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using AndroidStandIn;

namespace Android.Views
{
    /// <summary>
    /// MenuInflater reads a menu XML file from disk and adds its items to an IMenu. It recurses
    /// into group elements, which pass down their ID and their visible, enabled and checkable
    /// defaults, and into nested menu elements, which become sub menus. MenuImpl keeps its items
    /// sorted by Order under a lock, hands out copies for iteration, and raises Changed after adds,
    /// removals, and title, visibility, enabled and checked changes. MenuItemImpl holds each item's
    /// state and uses its owning menu to raise that event; when an item is checked in an exclusive
    /// group, it also unchecks the group's other items. SubMenuImpl is a MenuImpl tied to the item
    /// that opens it.
    /// </summary>
    [Flags]
    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4,
        CollapseActionView = 8,
    }

    public partial interface IMenu : IJavaObject
    {
        IMenuItem Add(string title);

        IMenuItem Add(int titleRes);

        IMenuItem Add(Java.Lang.ICharSequence title);

        IMenuItem Add(int groupId, int itemId, int order, string title);

        IMenuItem Add(int groupId, int itemId, int order, int titleRes);

        IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title);

        ISubMenu AddSubMenu(string title);

        ISubMenu AddSubMenu(int groupId, int itemId, int order, string title);

        void Clear();

        void Close();

        IMenuItem FindItem(int id);

        IMenuItem GetItem(int index);

        bool HasVisibleItems { get; }

        void RemoveGroup(int groupId);

        void RemoveItem(int id);

        void SetGroupCheckable(int group, bool checkable, bool exclusive);

        void SetGroupEnabled(int group, bool enabled);

        void SetGroupVisible(int group, bool visible);

        int Size();
    }

    public partial interface ISubMenu : IMenu
    {
        IMenuItem Item { get; }

        ISubMenu SetHeaderTitle(string title);

        ISubMenu SetIcon(int iconRes);
    }

    public partial interface IMenuItem : IJavaObject
    {
        int ItemId { get; }

        int GroupId { get; }

        int Order { get; }

        Java.Lang.ICharSequence TitleFormatted { get; }

        IMenuItem SetTitle(int title);

        IMenuItem SetTitle(Java.Lang.ICharSequence title);

        Drawable Icon { get; }

        IMenuItem SetIcon(int iconRes);

        IMenuItem SetIcon(Drawable icon);

        bool IsVisible { get; }

        IMenuItem SetVisible(bool visible);

        bool IsEnabled { get; }

        IMenuItem SetEnabled(bool enabled);

        bool IsCheckable { get; }

        IMenuItem SetCheckable(bool checkable);

        bool IsChecked { get; }

        IMenuItem SetChecked(bool @checked);

        View ActionView { get; }

        IMenuItem SetActionView(View view);

        IMenuItem SetActionView(int resId);

        void SetShowAsAction([GeneratedEnum] ShowAsAction actionEnum);

        IMenuItem SetShowAsActionFlags([GeneratedEnum] ShowAsAction actionEnum);

        bool HasSubMenu { get; }

        ISubMenu SubMenu { get; }

        Intent Intent { get; }

        IMenuItem SetIntent(Intent intent);

        IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener);

        bool ExpandActionView();

        bool CollapseActionView();

        bool IsActionViewExpanded { get; }
    }

    public partial interface IMenuItemOnMenuItemClickListener : IJavaObject
    {
        bool OnMenuItemClick(IMenuItem item);
    }

    public static partial class IMenuItemExtensions
    {
        public static IMenuItem SetTitle(this IMenuItem self, string title)
        {
            return self.SetTitle(title == null ? null : new Java.Lang.String(title));
        }
    }

    [JavaName("android.view.MenuInflater")]
    public partial class MenuInflater : Java.Lang.Object
    {
        const string AndroidNs = "http://schemas.android.com/apk/res/android";

        readonly Context context;

        public MenuInflater(Context context)
        {
            this.context = context;
        }

        protected MenuInflater(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>Adds the items of Resources/menu file <paramref name="menuRes"/> to <paramref name="menu"/>.</summary>
        public virtual void Inflate(int menuRes, IMenu menu)
        {
            string path = Res.FilePath(menuRes);
            if (path == null || !File.Exists(path))
            {
                throw new InvalidOperationException("Menu resource ID #0x" + menuRes.ToString("x") + " (" + Res.NameOf(menuRes) + ") has no file");
            }
            var doc = new XmlDocument();
            doc.Load(path);
            ReadMenu(doc.DocumentElement, menu, 0, true, true, false);
        }

        void ReadMenu(XmlElement menuElement, IMenu menu, int groupId, bool groupVisible, bool groupEnabled, bool groupCheckable)
        {
            foreach (XmlNode node in menuElement.ChildNodes)
            {
                if (!(node is XmlElement element))
                {
                    continue;
                }
                if (element.LocalName == "group")
                {
                    string behavior = Attr(element, "checkableBehavior");
                    ReadMenu(element, menu, IdOf(Attr(element, "id")),
                        Bool(Attr(element, "visible"), true), Bool(Attr(element, "enabled"), true),
                        behavior == "single" || behavior == "all");
                    if (behavior == "single" && menu is MenuImpl impl)
                    {
                        impl.SetGroupExclusive(IdOf(Attr(element, "id")));
                    }
                    continue;
                }
                if (element.LocalName != "item")
                {
                    continue;
                }
                int id = IdOf(Attr(element, "id"));
                // Items without orderInCategory get 0 here. Android falls back to the enclosing
                // group's orderInCategory and combines the order with menuCategory; this stub
                // ignores both.
                int order = Int(Attr(element, "orderInCategory"), 0);
                string title = Res.Resolve(Attr(element, "title") ?? "") ?? "";
                XmlElement subMenuElement = null;
                foreach (XmlNode child in element.ChildNodes)
                {
                    if (child is XmlElement c && c.LocalName == "menu")
                    {
                        subMenuElement = c;
                    }
                }
                IMenuItem item;
                if (subMenuElement != null)
                {
                    ISubMenu sub = menu.AddSubMenu(groupId, id, order, title);
                    item = sub.Item;
                    ReadMenu(subMenuElement, sub, 0, true, true, false);
                }
                else
                {
                    item = menu.Add(groupId, id, order, title);
                }
                // Visible and enabled are ANDed with the group's values here, so an item cannot
                // turn itself back on inside a hidden or disabled group. On Android the group's
                // value is only the default, and the item's own attribute overrides it.
                item.SetVisible(groupVisible && Bool(Attr(element, "visible"), true));
                item.SetEnabled(groupEnabled && Bool(Attr(element, "enabled"), true));
                item.SetCheckable(Bool(Attr(element, "checkable"), groupCheckable));
                if (Bool(Attr(element, "checked"), false))
                {
                    item.SetChecked(true);
                }
                string icon = Attr(element, "icon");
                if (!string.IsNullOrEmpty(icon) && item is MenuItemImpl mi)
                {
                    mi.IconResId = Res.IdOf(icon);
                }
                string showAsAction = Attr(element, "showAsAction");
                if (!string.IsNullOrEmpty(showAsAction))
                {
                    item.SetShowAsAction(ParseShowAsAction(showAsAction));
                }
                string actionLayout = Attr(element, "actionLayout");
                if (!string.IsNullOrEmpty(actionLayout))
                {
                    int layoutId = Res.IdOf(actionLayout);
                    if (layoutId != 0)
                    {
                        item.SetActionView(LayoutInflater.From(context).Inflate(layoutId, null, false));
                    }
                }
                // The action layout is applied first, and actionViewClass only fills in when no
                // view resulted. Android does the reverse: it uses actionViewClass when given and
                // ignores actionLayout in that case.
                string actionViewClass = Attr(element, "actionViewClass");
                if (!string.IsNullOrEmpty(actionViewClass) && item.ActionView == null)
                {
                    Type viewType = ViewTypes.Find(actionViewClass);
                    var ctor = viewType?.GetConstructor(new[] { typeof(Context) });
                    if (ctor != null)
                    {
                        item.SetActionView((View)ctor.Invoke(new object[] { context }));
                    }
                }
            }
        }

        static ShowAsAction ParseShowAsAction(string value)
        {
            ShowAsAction result = ShowAsAction.Never;
            foreach (string part in value.Split('|'))
            {
                switch (part.Trim())
                {
                    case "ifRoom":
                        result |= ShowAsAction.IfRoom;
                        break;
                    case "always":
                        result |= ShowAsAction.Always;
                        break;
                    case "withText":
                        result |= ShowAsAction.WithText;
                        break;
                    case "collapseActionView":
                        result |= ShowAsAction.CollapseActionView;
                        break;
                }
            }
            return result;
        }

        static string Attr(XmlElement element, string name)
        {
            foreach (XmlAttribute a in element.Attributes)
            {
                if (a.LocalName == name && a.Prefix != "xmlns")
                {
                    return a.Value;
                }
            }
            return null;
        }

        static int IdOf(string reference)
        {
            return string.IsNullOrEmpty(reference) ? 0 : Res.IdOf(reference);
        }

        static bool Bool(string value, bool fallback)
        {
            if (string.IsNullOrEmpty(value))
            {
                return fallback;
            }
            value = Res.Resolve(value);
            return bool.TryParse(value, out bool b) ? b : fallback;
        }

        static int Int(string value, int fallback)
        {
            if (string.IsNullOrEmpty(value))
            {
                return fallback;
            }
            value = Res.Resolve(value);
            return int.TryParse(value, out int i) ? i : fallback;
        }
    }
}

namespace AndroidStandIn
{
    using Android.Views;

    /// <summary>A menu (options, popup, navigation, sub menu): its items in order.</summary>
    public partial class MenuImpl : Java.Lang.Object, IMenu
    {
        readonly List<MenuItemImpl> items = new List<MenuItemImpl>();
        readonly HashSet<int> exclusiveGroups = new HashSet<int>();

        public MenuImpl(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>The items in order (a copy), for the device.</summary>
        public IList<MenuItemImpl> Items
        {
            get
            {
                lock (items)
                {
                    return items.ToArray();
                }
            }
        }

        /// <summary>Raised after an item is added, removed or changed (views showing the menu refresh).</summary>
        public event EventHandler Changed;

        internal void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public IMenuItem Add(string title)
        {
            return Add(0, 0, 0, title);
        }

        public IMenuItem Add(int titleRes)
        {
            return Add(0, 0, 0, Res.GetString(titleRes));
        }

        public IMenuItem Add(Java.Lang.ICharSequence title)
        {
            return Add(0, 0, 0, title?.ToString());
        }

        public IMenuItem Add(int groupId, int itemId, int order, int titleRes)
        {
            return Add(groupId, itemId, order, Res.GetString(titleRes));
        }

        public IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title)
        {
            return Add(groupId, itemId, order, title?.ToString());
        }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItemImpl(this, groupId, itemId, order, title);
            Insert(item);
            return item;
        }

        void Insert(MenuItemImpl item)
        {
            lock (items)
            {
                int index = items.Count;
                while (index > 0 && items[index - 1].Order > item.Order)
                {
                    index--;
                }
                items.Insert(index, item);
            }
            OnChanged();
        }

        public ISubMenu AddSubMenu(string title)
        {
            return AddSubMenu(0, 0, 0, title);
        }

        public ISubMenu AddSubMenu(int titleRes)
        {
            return AddSubMenu(0, 0, 0, Res.GetString(titleRes));
        }

        public ISubMenu AddSubMenu(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItemImpl(this, groupId, itemId, order, title);
            var sub = new SubMenuImpl(Context, item);
            item.SubMenuImpl = sub;
            Insert(item);
            return sub;
        }

        public void Clear()
        {
            lock (items)
            {
                items.Clear();
            }
            OnChanged();
        }

        /// <summary>
        /// Does nothing in this stub; on Android close() closes the menu if it is showing.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>The item with this id, here or in a sub menu.</summary>
        public IMenuItem FindItem(int id)
        {
            foreach (MenuItemImpl item in Items)
            {
                if (item.ItemId == id)
                {
                    return item;
                }
                if (item.SubMenuImpl != null)
                {
                    IMenuItem found = item.SubMenuImpl.FindItem(id);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public IMenuItem GetItem(int index)
        {
            lock (items)
            {
                if (index < 0 || index >= items.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index), "Index: " + index + ", Size: " + items.Count);
                }
                return items[index];
            }
        }

        public bool HasVisibleItems
        {
            get
            {
                foreach (MenuItemImpl item in Items)
                {
                    if (item.IsVisible)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void RemoveGroup(int groupId)
        {
            lock (items)
            {
                items.RemoveAll(i => i.GroupId == groupId);
            }
            OnChanged();
        }

        public void RemoveItem(int id)
        {
            lock (items)
            {
                int index = items.FindIndex(i => i.ItemId == id);
                if (index >= 0)
                {
                    items.RemoveAt(index);
                }
            }
            OnChanged();
        }

        public void SetGroupCheckable(int group, bool checkable, bool exclusive)
        {
            foreach (MenuItemImpl item in Items)
            {
                if (item.GroupId == group)
                {
                    item.SetCheckable(checkable);
                }
            }
            if (exclusive)
            {
                exclusiveGroups.Add(group);
            }
            else
            {
                exclusiveGroups.Remove(group);
            }
        }

        internal void SetGroupExclusive(int group)
        {
            exclusiveGroups.Add(group);
        }

        internal bool IsExclusiveGroup(int group)
        {
            return exclusiveGroups.Contains(group);
        }

        public void SetGroupEnabled(int group, bool enabled)
        {
            foreach (MenuItemImpl item in Items)
            {
                if (item.GroupId == group)
                {
                    item.SetEnabled(enabled);
                }
            }
        }

        public void SetGroupVisible(int group, bool visible)
        {
            foreach (MenuItemImpl item in Items)
            {
                if (item.GroupId == group)
                {
                    item.SetVisible(visible);
                }
            }
        }

        public int Size()
        {
            lock (items)
            {
                return items.Count;
            }
        }

        public override string ToString()
        {
            return "Menu[" + Size() + "]";
        }
    }

    /// <summary>A sub menu: a menu that belongs to an item of its parent menu.</summary>
    public partial class SubMenuImpl : MenuImpl, ISubMenu
    {
        public SubMenuImpl(Context context, MenuItemImpl item) : base(context)
        {
            Item = item;
        }

        public IMenuItem Item { get; }

        public string HeaderTitle { get; private set; }

        public ISubMenu SetHeaderTitle(string title)
        {
            HeaderTitle = title;
            return this;
        }

        public ISubMenu SetIcon(int iconRes)
        {
            Item.SetIcon(iconRes);
            return this;
        }
    }

    /// <summary>A menu item: id, group, title, icon, visible/enabled/checked state, action view and click listener.</summary>
    public partial class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        readonly MenuImpl menu;
        string title;
        bool visible = true;
        bool enabled = true;
        bool checkable;
        bool isChecked;
        View actionView;
        Drawable icon;
        IMenuItemOnMenuItemClickListener clickListener;

        public MenuItemImpl(MenuImpl menu, int groupId, int itemId, int order, string title)
        {
            this.menu = menu;
            GroupId = groupId;
            ItemId = itemId;
            Order = order;
            this.title = title;
        }

        public MenuImpl Menu => menu;

        public int ItemId { get; }

        public int GroupId { get; }

        public int Order { get; }

        /// <summary>The title as plain text (for the device).</summary>
        public string Title => title;

        public Java.Lang.ICharSequence TitleFormatted => title == null ? null : new Java.Lang.String(title);

        public IMenuItem SetTitle(int title)
        {
            this.title = Res.GetString(title);
            menu?.OnChanged();
            return this;
        }

        public IMenuItem SetTitle(Java.Lang.ICharSequence title)
        {
            this.title = title?.ToString();
            menu?.OnChanged();
            return this;
        }

        public int IconResId { get; internal set; }

        public Drawable Icon
        {
            get
            {
                if (icon == null && IconResId != 0)
                {
                    icon = StandInDrawables.FromResource(menu?.Context, IconResId);
                }
                return icon;
            }
        }

        public IMenuItem SetIcon(int iconRes)
        {
            IconResId = iconRes;
            icon = null;
            return this;
        }

        public IMenuItem SetIcon(Drawable icon)
        {
            IconResId = 0;
            this.icon = icon;
            return this;
        }

        public bool IsVisible => visible;

        public IMenuItem SetVisible(bool visible)
        {
            this.visible = visible;
            menu?.OnChanged();
            return this;
        }

        public bool IsEnabled => enabled;

        public IMenuItem SetEnabled(bool enabled)
        {
            this.enabled = enabled;
            menu?.OnChanged();
            return this;
        }

        public bool IsCheckable => checkable;

        public IMenuItem SetCheckable(bool checkable)
        {
            this.checkable = checkable;
            return this;
        }

        public bool IsChecked => isChecked;

        public IMenuItem SetChecked(bool @checked)
        {
            if (@checked && menu != null && menu.IsExclusiveGroup(GroupId))
            {
                foreach (MenuItemImpl other in menu.Items)
                {
                    if (other != this && other.GroupId == GroupId)
                    {
                        other.isChecked = false;
                    }
                }
            }
            isChecked = @checked;
            menu?.OnChanged();
            return this;
        }

        public View ActionView => actionView;

        public IMenuItem SetActionView(View view)
        {
            actionView = view;
            return this;
        }

        public IMenuItem SetActionView(int resId)
        {
            actionView = LayoutInflater.From(menu.Context).Inflate(resId, null, false);
            return this;
        }

        public ShowAsAction ShowAsAction { get; private set; }

        public void SetShowAsAction([GeneratedEnum] ShowAsAction actionEnum)
        {
            // Any flag combination is stored as given. Android throws IllegalArgumentException
            // when ifRoom and always are both set, and it also notifies the item's menu of the
            // change.
            ShowAsAction = actionEnum;
        }

        public IMenuItem SetShowAsActionFlags([GeneratedEnum] ShowAsAction actionEnum)
        {
            ShowAsAction = actionEnum;
            return this;
        }

        internal SubMenuImpl SubMenuImpl { get; set; }

        public bool HasSubMenu => SubMenuImpl != null;

        public ISubMenu SubMenu => SubMenuImpl;

        public Intent Intent { get; private set; }

        public IMenuItem SetIntent(Intent intent)
        {
            Intent = intent;
            return this;
        }

        public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener)
        {
            clickListener = menuItemClickListener;
            return this;
        }

        /// <summary>Calls the item's own click listener (as Android does before the activity's OnOptionsItemSelected); true if it handled the click.</summary>
        public bool InvokeClickListener()
        {
            return clickListener != null && clickListener.OnMenuItemClick(this);
        }

        public bool IsActionViewExpanded { get; private set; }

        /// <summary>
        /// Only needs an action view here. Android also requires the collapseActionView
        /// show-as-action flag and lets an expand listener veto the expansion.
        /// </summary>
        public bool ExpandActionView()
        {
            if (actionView == null)
            {
                return false;
            }
            IsActionViewExpanded = true;
            return true;
        }

        public bool CollapseActionView()
        {
            if (!IsActionViewExpanded)
            {
                return false;
            }
            IsActionViewExpanded = false;
            return true;
        }

        public override string ToString()
        {
            return title ?? "";
        }
    }
}

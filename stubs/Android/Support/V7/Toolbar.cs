// Stands in for android.support.v7.widget.Toolbar: title, subtitle, navigation button and its own menu.
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    [AndroidStandIn.JavaName("android.support.v7.widget.Toolbar")]
    public partial class Toolbar : ViewGroup
    {
        string title;
        string subtitle;
        IMenu menu;
        View.IOnClickListener navigationListener;
        IOnMenuItemClickListener menuItemClickListener;

        public Toolbar(Context context) : base(context)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is AndroidStandIn.XmlAttributeSet xml)
            {
                var t = xml.Get("title");
                if (!string.IsNullOrEmpty(t))
                {
                    title = AndroidStandIn.Res.Resolve(t);
                }
                var s = xml.Get("subtitle");
                if (!string.IsNullOrEmpty(s))
                {
                    subtitle = AndroidStandIn.Res.Resolve(s);
                }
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

        /// <summary>
        /// defStyleAttr is ignored here, so no style is applied; only the title, subtitle and menu
        /// attributes read by the two-argument constructor take effect.
        /// </summary>
        public Toolbar(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        protected Toolbar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Title
        {
            get => title;
            set => title = value;
        }

        public Java.Lang.ICharSequence TitleFormatted
        {
            get => title == null ? null : new Java.Lang.String(title);
            set => title = value?.ToString();
        }

        public void SetTitle(int resId)
        {
            title = Context.GetString(resId);
        }

        public string Subtitle
        {
            get => subtitle;
            set => subtitle = value;
        }

        public Java.Lang.ICharSequence SubtitleFormatted
        {
            get => subtitle == null ? null : new Java.Lang.String(subtitle);
            set => subtitle = value?.ToString();
        }

        public void SetSubtitle(int resId)
        {
            subtitle = Context.GetString(resId);
        }

        public int TitleTextColor { get; private set; }

        public void SetTitleTextColor(int color)
        {
            TitleTextColor = color;
        }

        /// <summary>
        /// The color is dropped in this stub, while the Android Toolbar applies it to the subtitle
        /// text.
        /// </summary>
        public void SetSubtitleTextColor(int color)
        {
        }

        public Drawable NavigationIcon { get; set; }

        /// <summary>The resource id given to SetNavigationIcon(int), 0 if none.</summary>
        public int NavigationIconResource { get; private set; }

        public void SetNavigationIcon(int resId)
        {
            NavigationIconResource = resId;
            NavigationIcon = resId == 0 ? null : Context.Resources.GetDrawable(resId);
        }

        public void SetNavigationIcon(Drawable icon)
        {
            NavigationIconResource = 0;
            NavigationIcon = icon;
        }

        public string NavigationContentDescription { get; set; }

        public Drawable Logo { get; set; }

        /// <summary>
        /// Logo is left as it was, unlike Android, which loads the drawable for resId and shows it.
        /// </summary>
        public void SetLogo(int resId)
        {
        }

        public Drawable OverflowIcon { get; set; }

        public int ContentInsetStartWithNavigation { get; set; }

        /// <summary>
        /// Both inset setters ignore their values here, while Android stores them and lays out the
        /// title and buttons with them.
        /// </summary>
        public void SetContentInsetsAbsolute(int contentInsetLeft, int contentInsetRight)
        {
        }

        public void SetContentInsetsRelative(int contentInsetStart, int contentInsetEnd)
        {
        }

        public IMenu Menu
        {
            get
            {
                if (menu == null)
                {
                    menu = new AndroidStandIn.MenuImpl(Context);
                }
                return menu;
            }
        }

        public void InflateMenu(int resId)
        {
            new MenuInflater(Context).Inflate(resId, Menu);
        }

        public void SetNavigationOnClickListener(View.IOnClickListener listener)
        {
            navigationListener = listener;
        }

        public event EventHandler<NavigationClickEventArgs> NavigationClick
        {
            add => AndroidStandIn.EventForwarder.Add(ref navigationListener, () => new NavigationClickForwarder(this), value);
            remove => AndroidStandIn.EventForwarder.Remove<NavigationClickForwarder, NavigationClickEventArgs>(navigationListener, value);
        }

        public bool HasNavigationListener => navigationListener != null;

        /// <summary>The device taps the navigation (up) button.</summary>
        public bool PerformNavigationClick()
        {
            var l = navigationListener;
            if (l == null)
            {
                return false;
            }
            l.OnClick(this);
            return true;
        }

        public void SetOnMenuItemClickListener(IOnMenuItemClickListener listener)
        {
            menuItemClickListener = listener;
        }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick
        {
            add => AndroidStandIn.EventForwarder.Add(ref menuItemClickListener, () => new MenuItemClickForwarder(this), value);
            remove => AndroidStandIn.EventForwarder.Remove<MenuItemClickForwarder, MenuItemClickEventArgs>(menuItemClickListener, value);
        }

        /// <summary>The device taps an item of the toolbar's own menu.</summary>
        public bool PerformMenuItemClick(IMenuItem item)
        {
            var l = menuItemClickListener;
            return l != null && l.OnMenuItemClick(item);
        }

        public bool PerformMenuItemClick(int itemId)
        {
            var item = Menu.FindItem(itemId);
            return item != null && PerformMenuItemClick(item);
        }

        /// <summary>
        /// Nothing is shown: this stub only reports whether a menu exists, and
        /// IsOverflowMenuShowing stays false, whereas Android opens the overflow popup.
        /// </summary>
        public bool ShowOverflowMenu()
        {
            return menu != null;
        }

        public bool HideOverflowMenu()
        {
            return false;
        }

        public bool IsOverflowMenuShowing => false;

        public void CollapseActionView()
        {
        }

        public void DismissPopupMenus()
        {
        }

        public partial interface IOnMenuItemClickListener : IJavaObject
        {
            bool OnMenuItemClick(IMenuItem item);
        }

        public partial class NavigationClickEventArgs : EventArgs
        {
            public NavigationClickEventArgs(View v)
            {
                View = v;
            }

            public View View { get; }
        }

        public partial class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }

        sealed class NavigationClickForwarder : AndroidStandIn.EventForwarder<NavigationClickEventArgs>, View.IOnClickListener
        {
            public NavigationClickForwarder(Toolbar owner) : base(owner)
            {
            }

            public void OnClick(View v) => Raise(new NavigationClickEventArgs(v));
        }

        sealed class MenuItemClickForwarder : AndroidStandIn.EventForwarder<MenuItemClickEventArgs>, IOnMenuItemClickListener
        {
            public MenuItemClickForwarder(Toolbar owner) : base(owner)
            {
            }

            public bool OnMenuItemClick(IMenuItem item) => Raise(new MenuItemClickEventArgs(true, item)).Handled;
        }
    }
}

namespace AndroidStandIn
{
    /// <summary>
    /// A C# event over a Java listener slot (Toolbar, BottomNavigationView): the event's handlers live in a forwarder that
    /// the first handler sets as the listener (replacing one set before, as Xamarin's events do).
    /// </summary>
    internal abstract class EventForwarder<TArgs> : Java.Lang.Object where TArgs : EventArgs
    {
        private readonly object _owner;
        internal EventHandler<TArgs> Handler;

        protected EventForwarder(object owner)
        {
            _owner = owner;
        }

        protected TArgs Raise(TArgs args)
        {
            Handler?.Invoke(_owner, args);
            return args;
        }
    }

    internal static class EventForwarder
    {
        internal static void Add<TListener, TForwarder, TArgs>(ref TListener slot, Func<TForwarder> make, EventHandler<TArgs> handler)
            where TForwarder : EventForwarder<TArgs>, TListener where TArgs : EventArgs
        {
            if (!(slot is TForwarder forwarder))
            {
                forwarder = make();
                slot = forwarder;
            }
            forwarder.Handler += handler;
        }

        internal static void Remove<TForwarder, TArgs>(object slot, EventHandler<TArgs> handler)
            where TForwarder : EventForwarder<TArgs> where TArgs : EventArgs
        {
            if (slot is TForwarder forwarder)
            {
                forwarder.Handler -= handler;
            }
        }
    }
}

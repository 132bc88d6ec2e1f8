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

        public void SetLogo(int resId)
        {
        }

        public Drawable OverflowIcon { get; set; }

        public int ContentInsetStartWithNavigation { get; set; }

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
            add
            {
                if (!(navigationListener is NavigationClickForwarder forwarder))
                {
                    forwarder = new NavigationClickForwarder(this);
                    navigationListener = forwarder;
                }
                forwarder.Handler += value;
            }
            remove
            {
                if (navigationListener is NavigationClickForwarder forwarder)
                {
                    forwarder.Handler -= value;
                }
            }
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
            add
            {
                if (!(menuItemClickListener is MenuItemClickForwarder forwarder))
                {
                    forwarder = new MenuItemClickForwarder(this);
                    menuItemClickListener = forwarder;
                }
                forwarder.Handler += value;
            }
            remove
            {
                if (menuItemClickListener is MenuItemClickForwarder forwarder)
                {
                    forwarder.Handler -= value;
                }
            }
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

        sealed class NavigationClickForwarder : Java.Lang.Object, View.IOnClickListener
        {
            readonly Toolbar owner;

            public NavigationClickForwarder(Toolbar owner)
            {
                this.owner = owner;
            }

            public EventHandler<NavigationClickEventArgs> Handler;

            public void OnClick(View v)
            {
                Handler?.Invoke(owner, new NavigationClickEventArgs(v));
            }
        }

        sealed class MenuItemClickForwarder : Java.Lang.Object, IOnMenuItemClickListener
        {
            readonly Toolbar owner;

            public MenuItemClickForwarder(Toolbar owner)
            {
                this.owner = owner;
            }

            public EventHandler<MenuItemClickEventArgs> Handler;

            public bool OnMenuItemClick(IMenuItem item)
            {
                var args = new MenuItemClickEventArgs(true, item);
                Handler?.Invoke(owner, args);
                return args.Handled;
            }
        }
    }
}

// Stands in for Android.Widget Toast (texts go to Host.Toasts), PopupMenu (menu from Resources/menu) and RemoteViews (notification layouts).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    /// <summary>
    /// Replaces on-screen widgets with records a device harness can read. Toast.Show appends text
    /// to Host.Toasts. PopupMenu.Show only marks the popup as showing and as Current until
    /// PerformItemClick or Dismiss. RemoteViews stores its values in dictionaries, which Apply
    /// writes into an inflated layout. Unlike Android, nothing is drawn.
    /// </summary>
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A toast: Show() adds its text to Host.Toasts for the device to print.</summary>
    public partial class Toast : Java.Lang.Object
    {
        readonly Context context;

        public Toast(Context context)
        {
            this.context = context;
        }

        protected Toast(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public static Toast MakeText(Context context, string text, [GeneratedEnum] ToastLength duration)
        {
            return new Toast(context) { Text = text ?? "", Duration = duration };
        }

        public static Toast MakeText(Context context, Java.Lang.ICharSequence text, [GeneratedEnum] ToastLength duration)
        {
            return MakeText(context, text?.ToString(), duration);
        }

        public static Toast MakeText(Context context, int resId, [GeneratedEnum] ToastLength duration)
        {
            return MakeText(context, Res.GetString(resId), duration);
        }

        /// <summary>The toast's text (for the device).</summary>
        public string Text { get; private set; }

        public ToastLength Duration { get; set; }

        public View View { get; set; }

        public bool Shown { get; private set; }

        public void SetText(string s)
        {
            Text = s ?? "";
        }

        public void SetText(int resId)
        {
            Text = Res.GetString(resId) ?? "";
        }

        public void SetText(Java.Lang.ICharSequence s)
        {
            Text = s?.ToString() ?? "";
        }

        /// <summary>
        /// Gravity and offsets are ignored in this stub; on Android they set where the toast
        /// appears on screen.
        /// </summary>
        public void SetGravity([GeneratedEnum] GravityFlags gravity, int xOffset, int yOffset)
        {
        }

        /// <summary>Adds the text (or the custom view's texts) to Host.Toasts.</summary>
        public void Show()
        {
            string shown = Text;
            if (string.IsNullOrEmpty(shown) && View != null)
            {
                shown = TextsOf(View);
            }
            lock (Host.Toasts)
            {
                Host.Toasts.Add(shown ?? "");
            }
            Shown = true;
        }

        static string TextsOf(View view)
        {
            if (view is TextView t)
            {
                return t.Text;
            }
            var parts = new List<string>();
            if (view is ViewGroup g)
            {
                for (int i = 0; i < g.ChildCount; i++)
                {
                    string s = TextsOf(g.GetChildAt(i));
                    if (!string.IsNullOrEmpty(s))
                    {
                        parts.Add(s);
                    }
                }
            }
            return string.Join(" ", parts);
        }

        /// <summary>
        /// Only clears Shown and leaves the text in Host.Toasts, whereas Android hides a toast that
        /// is showing.
        /// </summary>
        public void Cancel()
        {
            Shown = false;
        }
    }

    /// <summary>A popup menu anchored to a view: items from Resources/menu; the device picks one with PerformItemClick.</summary>
    public partial class PopupMenu : Java.Lang.Object
    {
        readonly Context context;
        readonly MenuImpl menu;
        IOnMenuItemClickListener itemClickListener;
        EventHandler<MenuItemClickEventArgs> itemClickHandlers;

        public PopupMenu(Context context, View anchor) : this(context, anchor, GravityFlags.NoGravity)
        {
        }

        public PopupMenu(Context context, View anchor, [GeneratedEnum] GravityFlags gravity)
        {
            this.context = context;
            Anchor = anchor;
            Gravity = gravity;
            menu = new MenuImpl(context);
        }

        /// <summary>The popup menu shown now, if any (for the device).</summary>
        public static PopupMenu Current { get; private set; }

        public View Anchor { get; }

        public GravityFlags Gravity { get; set; }

        public IMenu Menu => menu;

        public MenuInflater MenuInflater => new MenuInflater(context);

        public bool IsShowing { get; private set; }

        public void Inflate(int menuRes)
        {
            MenuInflater.Inflate(menuRes, menu);
        }

        public interface IOnMenuItemClickListener : IJavaObject
        {
            bool OnMenuItemClick(IMenuItem item);
        }

        public interface IOnDismissListener : IJavaObject
        {
            void OnDismiss(PopupMenu menu);
        }

        public partial class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; private set; }
        }

        public partial class DismissEventArgs : EventArgs
        {
            public DismissEventArgs(PopupMenu menu)
            {
                Menu = menu;
            }

            public PopupMenu Menu { get; private set; }
        }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick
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

        public event EventHandler<DismissEventArgs> DismissEvent;

        IOnDismissListener dismissListener;

        public void SetOnMenuItemClickListener(IOnMenuItemClickListener listener)
        {
            itemClickHandlers = null;
            itemClickListener = listener;
        }

        public void SetOnDismissListener(IOnDismissListener listener)
        {
            dismissListener = listener;
        }

        /// <summary>
        /// Nothing is displayed, and the anchor and gravity go unused; on Android this shows the
        /// popup anchored to its view. Items are picked only through PerformItemClick, which has no
        /// Android counterpart.
        /// </summary>
        public void Show()
        {
            IsShowing = true;
            Current = this;
        }

        public void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }
            IsShowing = false;
            if (Current == this)
            {
                Current = null;
            }
            dismissListener?.OnDismiss(this);
            DismissEvent?.Invoke(this, new DismissEventArgs(this));
        }

        /// <summary>The user picks an item: the item's own listener, then the popup's; the popup is dismissed.</summary>
        public bool PerformItemClick(int itemId)
        {
            IMenuItem item = menu.FindItem(itemId);
            if (item == null || !item.IsEnabled)
            {
                return false;
            }
            bool handled = item is MenuItemImpl impl && impl.InvokeClickListener();
            if (!handled)
            {
                if (itemClickListener != null)
                {
                    handled = itemClickListener.OnMenuItemClick(item);
                }
                else if (itemClickHandlers != null)
                {
                    var args = new MenuItemClickEventArgs(true, item);
                    itemClickHandlers(this, args);
                    handled = args.Handled;
                }
            }
            if (!item.HasSubMenu)
            {
                Dismiss();
            }
            return handled;
        }
    }

    /// <summary>A layout shown in another process (a custom notification): its layout id and the values set on its views.</summary>
    public partial class RemoteViews : Java.Lang.Object
    {
        readonly Dictionary<int, string> texts = new Dictionary<int, string>();
        readonly Dictionary<int, int> images = new Dictionary<int, int>();
        readonly Dictionary<int, ViewStates> visibilities = new Dictionary<int, ViewStates>();
        readonly Dictionary<int, Android.App.PendingIntent> clickIntents = new Dictionary<int, Android.App.PendingIntent>();

        public RemoteViews(string packageName, int layoutId)
        {
            Package = packageName;
            LayoutId = layoutId;
        }

        public string Package { get; }

        public int LayoutId { get; }

        public IDictionary<int, string> Texts => texts;

        public IDictionary<int, int> Images => images;

        public IDictionary<int, ViewStates> Visibilities => visibilities;

        public IDictionary<int, Android.App.PendingIntent> ClickIntents => clickIntents;

        public void SetTextViewText(int viewId, string text)
        {
            texts[viewId] = text;
        }

        public void SetTextViewText(int viewId, Java.Lang.ICharSequence text)
        {
            texts[viewId] = text?.ToString();
        }

        public void SetImageViewResource(int viewId, int srcId)
        {
            images[viewId] = srcId;
        }

        public void SetViewVisibility(int viewId, [GeneratedEnum] ViewStates visibility)
        {
            visibilities[viewId] = visibility;
        }

        public void SetOnClickPendingIntent(int viewId, Android.App.PendingIntent pendingIntent)
        {
            clickIntents[viewId] = pendingIntent;
        }

        /// <summary>Builds the layout's views with the values set (for the device to read).</summary>
        public View Apply(Context context, ViewGroup parent)
        {
            View root = LayoutInflater.From(context).Inflate(LayoutId, parent, false);
            foreach (var t in texts)
            {
                if (root.FindViewById(t.Key) is TextView tv)
                {
                    tv.Text = t.Value;
                }
            }
            foreach (var i in images)
            {
                if (root.FindViewById(i.Key) is ImageView iv)
                {
                    iv.SetImageResource(i.Value);
                }
            }
            foreach (var v in visibilities)
            {
                View view = root.FindViewById(v.Key);
                if (view != null)
                {
                    view.Visibility = v.Value;
                }
            }
            // Click intents set with SetOnClickPendingIntent are not attached to the views here,
            // unlike Android's RemoteViews.apply, which wires them to the views' clicks; they can
            // be read only through ClickIntents.
            return root;
        }
    }
}

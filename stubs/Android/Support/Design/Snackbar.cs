// Stands in for the design library's Snackbar and FloatingActionButton: the text shown goes to the host, the action can be tapped by the device.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    public sealed partial class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        static readonly object gate = new object();
        static Snackbar current;

        readonly List<Callback> callbacks = new List<Callback>();
        readonly LinearLayout layout;
        readonly TextView textView;
        readonly Button actionView;
        Action<Android.Views.View> actionHandler;
        bool shown;
        bool dismissed;
        int showCount;

        Snackbar(Android.Views.View parent, string text, int duration)
        {
            // The given view itself becomes the parent, where the library walks up from it to a
            // CoordinatorLayout or the window's content frame.
            Parent = parent;
            Context = parent.Context;
            Duration = duration;
            layout = new LinearLayout(Context);
            textView = new TextView(Context);
            actionView = new Button(Context);
            actionView.Visibility = ViewStates.Gone;
            layout.AddView(textView);
            layout.AddView(actionView);
            actionView.Click += (s, e) => PerformAction();
            Text = text;
        }

        /// <summary>The snackbar on the screen now, null if none (the device reads and taps it).</summary>
        public static Snackbar Current
        {
            get
            {
                lock (gate)
                {
                    return current;
                }
            }
        }

        public static Snackbar Make(Android.Views.View view, string text, int duration)
        {
            if (view == null)
            {
                throw new Java.Lang.IllegalArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            }
            return new Snackbar(view, text, duration);
        }

        public static Snackbar Make(Android.Views.View view, Java.Lang.ICharSequence text, int duration)
        {
            return Make(view, text?.ToString(), duration);
        }

        public static Snackbar Make(Android.Views.View view, int resId, int duration)
        {
            if (view == null)
            {
                throw new Java.Lang.IllegalArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            }
            return Make(view, view.Context.GetString(resId), duration);
        }

        public Android.Views.View Parent { get; }

        public Context Context { get; }

        public int Duration { get; set; }

        public Snackbar SetDuration(int duration)
        {
            Duration = duration;
            return this;
        }

        public string Text { get; private set; }

        public Snackbar SetText(string text)
        {
            Text = text;
            textView.Text = text;
            return this;
        }

        public Snackbar SetText(int resId)
        {
            return SetText(Context.GetString(resId));
        }

        public Snackbar SetText(Java.Lang.ICharSequence text)
        {
            return SetText(text?.ToString());
        }

        /// <summary>The action's label, null if none.</summary>
        public string ActionText { get; private set; }

        /// <summary>The snackbar's own view: the text and the action button.</summary>
        public Android.Views.View View => layout;

        public Snackbar SetAction(string text, Action<Android.Views.View> clickHandler)
        {
            if (string.IsNullOrEmpty(text) || clickHandler == null)
            {
                ActionText = null;
                actionHandler = null;
                actionView.Visibility = ViewStates.Gone;
                return this;
            }
            ActionText = text;
            actionHandler = clickHandler;
            actionView.Text = text;
            actionView.Visibility = ViewStates.Visible;
            return this;
        }

        public Snackbar SetAction(int resId, Action<Android.Views.View> clickHandler)
        {
            return SetAction(Context.GetString(resId), clickHandler);
        }

        public Snackbar SetAction(Java.Lang.ICharSequence text, Android.Views.View.IOnClickListener listener)
        {
            return SetAction(text?.ToString(), listener == null ? null : (Action<Android.Views.View>)listener.OnClick);
        }

        public Snackbar SetAction(int resId, Android.Views.View.IOnClickListener listener)
        {
            return SetAction(Context.GetString(resId), listener == null ? null : (Action<Android.Views.View>)listener.OnClick);
        }

        /// <summary>
        /// The colour is ignored, where the library sets it on the action button's text.
        /// </summary>
        public Snackbar SetActionTextColor(int color)
        {
            return this;
        }

        public Snackbar AddCallback(Callback callback)
        {
            if (callback != null)
            {
                callbacks.Add(callback);
            }
            return this;
        }

        public Snackbar RemoveCallback(Callback callback)
        {
            callbacks.Remove(callback);
            return this;
        }

        public Snackbar SetCallback(Callback callback)
        {
            callbacks.Clear();
            return AddCallback(callback);
        }

        public bool IsShown
        {
            get
            {
                lock (gate)
                {
                    return current == this;
                }
            }
        }

        /// <summary>
        /// No queue is kept: a snackbar counts only while it is the current one, so this equals
        /// IsShown.
        /// </summary>
        public bool IsShownOrQueued => IsShown;

        public void Show()
        {
            if (AndroidStandIn.Host.IsStarted && !AndroidStandIn.Host.IsMainThread)
            {
                AndroidStandIn.Host.Post(Show);
                return;
            }
            Snackbar previous;
            lock (gate)
            {
                previous = current == this ? null : current;
                current = this;
            }
            previous?.Dismissed(Callback.DismissEventConsecutive);
            dismissed = false;
            int myShow = ++showCount;
            AndroidStandIn.Host.Snackbars.Add(Text);
            if (!shown)
            {
                shown = true;
                foreach (var cb in callbacks.ToArray())
                {
                    cb.OnShown(this);
                }
            }
            long ms = Duration == LengthIndefinite ? -1 : Duration == LengthShort ? 1500 : Duration == LengthLong ? 2750 : Duration;
            if (ms > 0 && AndroidStandIn.Host.IsStarted)
            {
                AndroidStandIn.Host.PostDelayed(() =>
                {
                    if (myShow == showCount && IsShown)
                    {
                        Dismissed(Callback.DismissEventTimeout);
                    }
                }, ms);
            }
        }

        public void Dismiss()
        {
            if (AndroidStandIn.Host.IsStarted && !AndroidStandIn.Host.IsMainThread)
            {
                AndroidStandIn.Host.Post(Dismiss);
                return;
            }
            Dismissed(Callback.DismissEventManual);
        }

        /// <summary>The device taps the snackbar's action: the handler runs, then the snackbar goes with DismissEventAction. False without an action.</summary>
        public bool PerformAction()
        {
            var handler = actionHandler;
            if (handler == null || !IsShown)
            {
                return false;
            }
            handler(actionView);
            Dismissed(Callback.DismissEventAction);
            return true;
        }

        /// <summary>The device swipes the snackbar away.</summary>
        public void Swipe()
        {
            Dismissed(Callback.DismissEventSwipe);
        }

        void Dismissed(int @event)
        {
            lock (gate)
            {
                if (current != this)
                {
                    return;
                }
                current = null;
            }
            if (dismissed)
            {
                return;
            }
            dismissed = true;
            shown = false;
            foreach (var cb in callbacks.ToArray())
            {
                cb.OnDismissed(this, @event);
            }
        }

        public partial class Callback : Java.Lang.Object
        {
            public const int DismissEventSwipe = 0;
            public const int DismissEventAction = 1;
            public const int DismissEventTimeout = 2;
            public const int DismissEventManual = 3;
            public const int DismissEventConsecutive = 4;

            public Callback()
            {
            }

            protected Callback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public virtual void OnDismissed(Snackbar transientBottomBar, int @event)
            {
            }

            public virtual void OnShown(Snackbar sb)
            {
            }
        }
    }

    [AndroidStandIn.JavaName("android.support.design.widget.FloatingActionButton")]
    public partial class FloatingActionButton : ImageButton
    {
        public const int SizeAuto = -1;
        public const int SizeNormal = 0;
        public const int SizeMini = 1;

        public FloatingActionButton(Context context) : base(context)
        {
        }

        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FloatingActionButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        protected FloatingActionButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public void Show()
        {
            Visibility = ViewStates.Visible;
        }

        public void Hide()
        {
            Visibility = ViewStates.Gone;
        }

        public int Size { get; set; } = SizeAuto;

        public bool UseCompatPadding { get; set; }

        public float CompatElevation { get; set; }

        /// <summary>
        /// The ripple colour is ignored, where the library applies it to the button's ripple.
        /// </summary>
        public void SetRippleColor(int color)
        {
        }
    }
}

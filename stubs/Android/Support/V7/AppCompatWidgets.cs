// Stands in for the AppCompat widgets the app uses (CheckBox, RadioButton, ImageView), LinearLayoutCompat and SearchView of android.support.v7.widget (the framework widgets with a tint kept).
using System;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.Widget
{
    [AndroidStandIn.JavaName("android.support.v7.widget.AppCompatCheckBox")]
    public partial class AppCompatCheckBox : CheckBox
    {
        public AppCompatCheckBox(Context context) : base(context)
        {
        }

        public AppCompatCheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// defStyleAttr is dropped here, unlike AppCompatCheckBox, which passes it on for styling;
        /// the radio button and image view below do the same.
        /// </summary>
        public AppCompatCheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        protected AppCompatCheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Only stored: the button is not tinted, unlike AppCompatCheckBox, which tints its button
        /// drawable with it; the other tint lists here are also only stored.
        /// </summary>
        public ColorStateList SupportButtonTintList { get; set; }
    }

    [AndroidStandIn.JavaName("android.support.v7.widget.AppCompatRadioButton")]
    public partial class AppCompatRadioButton : RadioButton
    {
        public AppCompatRadioButton(Context context) : base(context)
        {
        }

        public AppCompatRadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AppCompatRadioButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        protected AppCompatRadioButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ColorStateList SupportButtonTintList { get; set; }
    }

    [AndroidStandIn.JavaName("android.support.v7.widget.AppCompatImageView")]
    public partial class AppCompatImageView : ImageView
    {
        public AppCompatImageView(Context context) : base(context)
        {
        }

        public AppCompatImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AppCompatImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        protected AppCompatImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ColorStateList SupportImageTintList { get; set; }
    }

    [AndroidStandIn.JavaName("android.support.v7.widget.LinearLayoutCompat")]
    public partial class LinearLayoutCompat : ViewGroup
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutCompat(Context context) : base(context)
        {
        }

        public LinearLayoutCompat(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is AndroidStandIn.XmlAttributeSet xml && xml.Get("orientation") == "vertical")
            {
                Orientation = Vertical;
            }
        }

        public LinearLayoutCompat(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        protected LinearLayoutCompat(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int Orientation { get; set; } = Horizontal;

        public int Gravity { get; set; }

        public void SetGravity(int gravity)
        {
            // Stored as given, while LinearLayoutCompat adds START and TOP when the horizontal or
            // vertical part of the gravity is missing.
            Gravity = gravity;
        }

        public float WeightSum { get; set; } = -1;

        public bool BaselineAligned { get; set; } = true;

        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public LayoutParams(ViewGroup.MarginLayoutParams source) : base(source)
            {
            }

            public float Weight { get; set; }

            public int Gravity { get; set; } = -1;
        }
    }

    [AndroidStandIn.JavaName("android.support.v7.widget.SearchView")]
    public partial class SearchView : LinearLayoutCompat
    {
        string query = "";
        IOnQueryTextListener queryTextListener;

        public SearchView(Context context) : base(context)
        {
        }

        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is AndroidStandIn.XmlAttributeSet xml)
            {
                var hint = xml.Get("queryHint");
                if (!string.IsNullOrEmpty(hint))
                {
                    QueryHint = AndroidStandIn.Res.Resolve(hint);
                }
            }
        }

        protected SearchView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Query => query;

        public Java.Lang.ICharSequence QueryFormatted => new Java.Lang.String(query);

        public string QueryHint { get; set; }

        /// <summary>
        /// A plain property here, unlike SearchView, where setting it expands or collapses the
        /// search box and, when set to true, runs the close-button handling.
        /// </summary>
        public bool Iconified { get; set; } = true;

        public bool IconifiedByDefault { get; set; } = true;

        public void SetIconifiedByDefault(bool iconified)
        {
            IconifiedByDefault = iconified;
            Iconified = iconified;
        }

        public bool SubmitButtonEnabled { get; set; }

        public int MaxWidth { get; set; }

        public int ImeOptions { get; set; }

        /// <summary>The device types into the search box (submit: the search key).</summary>
        public void SetQuery(string text, bool submit)
        {
            text = text ?? "";
            if (text != query)
            {
                query = text;
                if (!RaiseQueryTextChange(text))
                {
                    queryTextListener?.OnQueryTextChange(text);
                }
            }
            if (submit && text.Length > 0)
            {
                if (!RaiseQueryTextSubmit(text))
                {
                    queryTextListener?.OnQueryTextSubmit(text);
                }
            }
        }

        public void SetQuery(Java.Lang.ICharSequence text, bool submit)
        {
            SetQuery(text?.ToString(), submit);
        }

        public void SetOnQueryTextListener(IOnQueryTextListener listener)
        {
            queryTextListener = listener;
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public event EventHandler Close;

        bool RaiseQueryTextChange(string text)
        {
            var h = QueryTextChange;
            if (h == null)
            {
                return false;
            }
            var args = new QueryTextChangeEventArgs(true, text);
            h(this, args);
            return args.Handled;
        }

        bool RaiseQueryTextSubmit(string text)
        {
            var h = QueryTextSubmit;
            if (h == null)
            {
                return false;
            }
            var args = new QueryTextSubmitEventArgs(true, text);
            h(this, args);
            return args.Handled;
        }

        public void OnActionViewExpanded()
        {
            Iconified = false;
        }

        public void OnActionViewCollapsed()
        {
            SetQuery("", false);
            Iconified = true;
            // Close is raised on collapse here, while SearchView's onActionViewCollapsed calls no
            // close listener.
            Close?.Invoke(this, EventArgs.Empty);
        }

        public partial interface IOnQueryTextListener : IJavaObject
        {
            bool OnQueryTextChange(string newText);

            bool OnQueryTextSubmit(string query);
        }

        public partial class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }

            public string NewText { get; }
        }

        public partial class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query)
            {
                Handled = handled;
                Query = query;
            }

            public bool Handled { get; set; }

            public string Query { get; }
        }
    }
}

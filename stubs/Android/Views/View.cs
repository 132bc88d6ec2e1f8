// Stands in for Android.Views.View (Xamarin.Android): a headless view that keeps its state, events and listeners.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;
using AndroidStandIn;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = -2147483648,
    }

    public partial interface IViewParent : IJavaObject
    {
        IViewParent Parent { get; }

        void RequestLayout();

        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    [JavaName("android.view.View")]
    public partial class View : Java.Lang.Object
    {
        public const int NoId = -1;

        Context context;
        int id = NoId;
        Java.Lang.Object tag;
        Dictionary<int, Java.Lang.Object> keyedTags;
        ViewStates visibility = ViewStates.Visible;
        bool enabled = true;
        bool focusable;
        bool focused;
        bool selected;
        bool activated;
        bool clickable;
        bool longClickable;
        float alpha = 1f;
        ViewGroup.LayoutParams layoutParameters;
        internal IViewParent parent;
        ViewTreeObserver viewTreeObserver;
        Android.Views.Animations.Animation animation;
        Drawable background;
        int laidOutWidth = -1;
        int laidOutHeight = -1;
        int measuredWidth;
        int measuredHeight;
        int left, top;

        IOnClickListener clickListener;
        EventHandler clickHandlers;
        IOnLongClickListener longClickListener;
        EventHandler<LongClickEventArgs> longClickHandlers;
        IOnTouchListener touchListener;
        EventHandler<TouchEventArgs> touchHandlers;
        IOnFocusChangeListener focusChangeListener;
        EventHandler<FocusChangeEventArgs> focusChangeHandlers;
        IOnKeyListener keyListener;
        EventHandler<KeyEventArgs> keyHandlers;

        public View(Context context)
        {
            this.context = context;
            OnStandInInit();
        }

        public View(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
        {
            this.context = context;
            OnStandInInit();
            ApplyAttributes(attrs as XmlAttributeSet);
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            OnStandInInit();
        }

        /// <summary>Called by every constructor before the attributes are read (subclasses set their defaults here).</summary>
        internal virtual void OnStandInInit()
        {
        }

        void ApplyAttributes(XmlAttributeSet attrs)
        {
            if (attrs == null)
            {
                return;
            }
            string value = attrs.Get("id");
            if (!string.IsNullOrEmpty(value))
            {
                id = Res.IdOf(value);
            }
            value = attrs.Get("visibility");
            if (!string.IsNullOrEmpty(value))
            {
                switch (value.Trim().ToLowerInvariant())
                {
                    case "gone":
                    case "8":
                        visibility = ViewStates.Gone;
                        break;
                    case "invisible":
                    case "4":
                        visibility = ViewStates.Invisible;
                        break;
                    default:
                        visibility = ViewStates.Visible;
                        break;
                }
            }
            enabled = AttrBool(attrs, "enabled", enabled);
            focusable = AttrBool(attrs, "focusable", focusable);
            focusableInTouchMode = AttrBool(attrs, "focusableInTouchMode", focusableInTouchMode);
            if (focusableInTouchMode)
            {
                focusable = true;
            }
            clickable = AttrBool(attrs, "clickable", clickable);
            longClickable = AttrBool(attrs, "longClickable", longClickable);
            selected = AttrBool(attrs, "selected", selected);
            value = attrs.Get("tag");
            if (!string.IsNullOrEmpty(value))
            {
                tag = new Java.Lang.String(Res.Resolve(value));
            }
            value = attrs.Get("alpha");
            if (!string.IsNullOrEmpty(value) && float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float a))
            {
                alpha = a;
            }
            value = attrs.Get("contentDescription");
            if (!string.IsNullOrEmpty(value))
            {
                ContentDescription = Res.Resolve(value);
            }
        }

        internal static bool AttrBool(XmlAttributeSet attrs, string name, bool fallback)
        {
            string value = attrs?.Get(name);
            if (string.IsNullOrEmpty(value))
            {
                return fallback;
            }
            value = Res.Resolve(value);
            if (bool.TryParse(value, out bool b))
            {
                return b;
            }
            return fallback;
        }

        internal static int AttrInt(XmlAttributeSet attrs, string name, int fallback)
        {
            string value = attrs?.Get(name);
            if (string.IsNullOrEmpty(value))
            {
                return fallback;
            }
            value = Res.Resolve(value);
            if (int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int i))
            {
                return i;
            }
            return fallback;
        }

        internal static string AttrText(XmlAttributeSet attrs, string name)
        {
            string value = attrs?.Get(name);
            if (value == null)
            {
                return null;
            }
            return Res.Resolve(value);
        }

        /// <summary>A layout_width/height value in pixels (dp taken as px), or int.MinValue if none.</summary>
        internal static int LayoutSize(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return int.MinValue;
            }
            value = value.Trim();
            if (value == "match_parent" || value == "fill_parent")
            {
                return ViewGroup.LayoutParams.MatchParent;
            }
            if (value == "wrap_content")
            {
                return ViewGroup.LayoutParams.WrapContent;
            }
            if (value.StartsWith("@", StringComparison.Ordinal))
            {
                value = Res.Resolve(value) ?? "";
            }
            string digits = value.TrimEnd('d', 'p', 'i', 's', 'x', 't', 'm', 'n');
            if (float.TryParse(digits, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f))
            {
                return (int)f;
            }
            return int.MinValue;
        }

        // ---- identity ----

        public Context Context => context;

        public virtual int Id
        {
            get => id;
            set => id = value;
        }

        public virtual Java.Lang.Object Tag
        {
            get => tag;
            set => tag = value;
        }

        public virtual Java.Lang.Object GetTag(int key)
        {
            if (keyedTags != null && keyedTags.TryGetValue(key, out Java.Lang.Object value))
            {
                return value;
            }
            return null;
        }

        public virtual void SetTag(int key, Java.Lang.Object tag)
        {
            if (keyedTags == null)
            {
                keyedTags = new Dictionary<int, Java.Lang.Object>();
            }
            keyedTags[key] = tag;
        }

        public string ContentDescription { get; set; }

        public IViewParent Parent => parent;

        public View RootView
        {
            get
            {
                View v = this;
                while (v.parent is View p)
                {
                    v = p;
                }
                return v;
            }
        }

        public bool IsAttachedToWindow => RootView.AttachedWindow != null;

        internal Window AttachedWindow { get; set; }

        public Android.OS.IBinder WindowToken => IsAttachedToWindow ? StandInWindowToken.Instance : null;

        // ---- state ----

        public virtual ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility != value)
                {
                    visibility = value;
                    OnVisibilityChanged(this, value);
                    ScheduleGlobalLayout();
                }
            }
        }

        protected virtual void OnVisibilityChanged(View changedView, [GeneratedEnum] ViewStates visibility)
        {
        }

        public bool IsShown
        {
            get
            {
                View v = this;
                while (v != null)
                {
                    if (v.visibility != ViewStates.Visible)
                    {
                        return false;
                    }
                    v = v.parent as View;
                }
                return true;
            }
        }

        public virtual bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                RefreshDrawableState();
            }
        }

        public virtual bool Focusable
        {
            get => focusable;
            set => focusable = value;
        }

        bool focusableInTouchMode;

        public virtual bool FocusableInTouchMode
        {
            get => focusableInTouchMode;
            set
            {
                focusableInTouchMode = value;
                if (value)
                {
                    focusable = true;
                }
            }
        }

        public bool IsFocused => focused;

        public virtual bool HasFocus => focused || (this is ViewGroup g && g.FindFocus() != null);

        public virtual bool Selected
        {
            get => selected;
            set => selected = value;
        }

        public virtual bool Activated
        {
            get => activated;
            set => activated = value;
        }

        public virtual bool Clickable
        {
            get => clickable;
            set => clickable = value;
        }

        public virtual bool LongClickable
        {
            get => longClickable;
            set => longClickable = value;
        }

        public virtual bool HapticFeedbackEnabled { get; set; } = true;

        public virtual bool SoundEffectsEnabled { get; set; } = true;

        public virtual bool Pressed { get; set; }

        public virtual bool SaveEnabled { get; set; } = true;

        public virtual float Alpha
        {
            get => alpha;
            set => alpha = value;
        }

        public virtual float TranslationX { get; set; }

        public virtual float TranslationY { get; set; }

        public virtual float TranslationZ { get; set; }

        public virtual float Elevation { get; set; }

        public virtual float Rotation { get; set; }

        public virtual float RotationX { get; set; }

        public virtual float RotationY { get; set; }

        public virtual float ScaleX { get; set; } = 1f;

        public virtual float ScaleY { get; set; } = 1f;

        public virtual float PivotX { get; set; }

        public virtual float PivotY { get; set; }

        public virtual float GetX()
        {
            return left + TranslationX;
        }

        public virtual void SetX(float x)
        {
            TranslationX = x - left;
        }

        public virtual float GetY()
        {
            return top + TranslationY;
        }

        public virtual void SetY(float y)
        {
            TranslationY = y - top;
        }

        public virtual int ScrollX { get; set; }

        public virtual int ScrollY { get; set; }

        public virtual void ScrollTo(int x, int y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        public virtual void ScrollBy(int x, int y)
        {
            ScrollX += x;
            ScrollY += y;
        }

        public virtual bool VerticalScrollBarEnabled { get; set; } = true;

        public virtual bool HorizontalScrollBarEnabled { get; set; } = true;

        public virtual bool NestedScrollingEnabled { get; set; } = true;

        internal void SetLayoutParamsSilently(ViewGroup.LayoutParams p)
        {
            if (p != null)
            {
                layoutParameters = p;
            }
        }

        public virtual ViewGroup.LayoutParams LayoutParameters
        {
            get => layoutParameters;
            set
            {
                layoutParameters = value;
                RequestLayout();
            }
        }

        // ---- look (kept, not drawn) ----

        public virtual Drawable Background
        {
            get => background;
            set => background = value;
        }

        public int BackgroundResourceId { get; private set; }

        public Color BackgroundColor { get; private set; }

        public virtual void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            background = new ColorDrawable(color);
        }

        public virtual void SetBackgroundResource(int resid)
        {
            BackgroundResourceId = resid;
            background = resid == 0 ? null : StandInDrawables.FromResource(context, resid);
        }

        public virtual void SetBackgroundDrawable(Drawable d)
        {
            background = d;
        }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        /// <summary>
        /// Android takes PaddingStart and PaddingEnd from the left or right padding according to
        /// the layout direction, so they swap in right-to-left layouts; this stub always maps start
        /// to left and end to right.
        /// </summary>
        public int PaddingStart => PaddingLeft;

        public int PaddingEnd => PaddingRight;

        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public virtual void SetPaddingRelative(int start, int top, int end, int bottom)
        {
            // Start and end are always passed on as left and right, with no check of the layout
            // direction as Android makes.
            SetPadding(start, top, end, bottom);
        }

        public virtual int MinimumHeight { get; set; }

        public virtual int MinimumWidth { get; set; }

        public virtual void SetMinimumHeight(int minHeight)
        {
            MinimumHeight = minHeight;
        }

        public virtual void SetMinimumWidth(int minWidth)
        {
            MinimumWidth = minWidth;
        }

        public virtual void RefreshDrawableState()
        {
        }

        public virtual void Invalidate()
        {
        }

        public virtual void PostInvalidate()
        {
        }

        /// <summary>
        /// Android's BringToFront asks the parent to move this view to the end of its child order;
        /// here the body is empty, so the order of children stays as it is.
        /// </summary>
        public virtual void BringToFront()
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        public virtual void Draw(Canvas canvas)
        {
            OnDraw(canvas);
        }

        // ---- sizes ----

        /// <summary>The width: as laid out, else the layout params' fixed width, else the measured width, else 0.</summary>
        public int Width
        {
            get
            {
                // Android's Width is simply right minus left, so it is 0 before the first layout;
                // this stub instead falls back to a positive fixed layout-params width, then to
                // the measured width.
                if (laidOutWidth >= 0)
                {
                    return laidOutWidth;
                }
                if (layoutParameters != null && layoutParameters.Width > 0)
                {
                    return layoutParameters.Width;
                }
                return measuredWidth;
            }
        }

        public int Height
        {
            get
            {
                if (laidOutHeight >= 0)
                {
                    return laidOutHeight;
                }
                if (layoutParameters != null && layoutParameters.Height > 0)
                {
                    return layoutParameters.Height;
                }
                return measuredHeight;
            }
        }

        public int Left => left;

        public int Top => top;

        public int Right => left + Width;

        public int Bottom => top + Height;

        public int MeasuredWidth => measuredWidth;

        public int MeasuredHeight => measuredHeight;

        /// <summary>
        /// Android packs measured-state bits, such as the too-small flag, into the top of this
        /// value; here it is the plain measured width with no state bits.
        /// </summary>
        public int MeasuredWidthAndState => measuredWidth;

        public int MeasuredHeightAndState => measuredHeight;

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Android's Measure throws an IllegalStateException when OnMeasure never calls
            // SetMeasuredDimension, and it caches results per spec; this stub only calls
            // OnMeasure, so an override that skips SetMeasuredDimension keeps the old measured
            // size.
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The default sizing differs from Android, which uses the spec size for both Exactly
            // and AtMost and the minimum for Unspecified. Here AtMost takes the smaller of the
            // params' size (or the minimum) and the spec size, and Unspecified prefers a positive
            // params size. For example, with AtMost 500, a params width of 200 and a minimum of 0,
            // this gives 200 where Android gives 500.
            SetMeasuredDimension(SizeFor(widthMeasureSpec, layoutParameters?.Width ?? 0, MinimumWidth),
                SizeFor(heightMeasureSpec, layoutParameters?.Height ?? 0, MinimumHeight));
        }

        static int SizeFor(int spec, int wanted, int minimum)
        {
            int size = MeasureSpec.GetSize(spec);
            switch (MeasureSpec.GetMode(spec))
            {
                case MeasureSpecMode.Exactly:
                    return size;
                case MeasureSpecMode.AtMost:
                    return wanted > 0 ? Math.Min(wanted, size) : Math.Min(minimum, size);
                default:
                    return wanted > 0 ? wanted : minimum;
            }
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            this.measuredWidth = measuredWidth;
            this.measuredHeight = measuredHeight;
        }

        public virtual void Layout(int l, int t, int r, int b)
        {
            bool changed = l != left || t != top || r - l != laidOutWidth || b - t != laidOutHeight;
            left = l;
            top = t;
            laidOutWidth = r - l;
            laidOutHeight = b - t;
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        /// <summary>
        /// Android's RequestLayout marks the view and asks its parents up to the root for a new
        /// layout pass; here the body is empty, so nothing is laid out again unless code calls
        /// Measure and Layout itself.
        /// </summary>
        public virtual void RequestLayout()
        {
        }

        /// <summary>
        /// Android's ForceLayout marks the view to be laid out again on the next pass; here the
        /// body is empty.
        /// </summary>
        public virtual void ForceLayout()
        {
        }

        public bool IsLaidOut => laidOutWidth >= 0;

        public static partial class MeasureSpec
        {
            const int ModeMask = unchecked((int)0xC0000000);

            public static int MakeMeasureSpec(int size, [GeneratedEnum] MeasureSpecMode mode)
            {
                return (size & ~ModeMask) | ((int)mode & ModeMask);
            }

            public static MeasureSpecMode GetMode(int measureSpec)
            {
                return (MeasureSpecMode)(measureSpec & ModeMask);
            }

            public static int GetSize(int measureSpec)
            {
                return measureSpec & ~ModeMask;
            }
        }

        // ---- tree ----

        public View FindViewById(int id)
        {
            if (id == NoId)
            {
                return null;
            }
            return FindViewTraversal(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            View v = FindViewById(id);
            if (v == null)
            {
                return null;
            }
            if (v is T t)
            {
                return t;
            }
            throw new InvalidCastException("View " + Res.NameOf(id) + " is a " + v.GetType().FullName + ", not a " + typeof(T).FullName);
        }

        internal virtual View FindViewTraversal(int id)
        {
            return this.id == id ? this : null;
        }

        public View FindViewWithTag(Java.Lang.Object tag)
        {
            if (tag == null)
            {
                return null;
            }
            return FindViewWithTagTraversal(tag);
        }

        internal virtual View FindViewWithTagTraversal(Java.Lang.Object tag)
        {
            return this.tag != null && this.tag.Equals(tag) ? this : null;
        }

        public virtual View FocusSearch(FocusSearchDirection direction)
        {
            // Android's FocusSearch asks the parent chain and its focus finder for the next view
            // in the given direction; here it always returns null, so no neighbour view is found.
            return null;
        }

        internal void OnAttachedToParent(IViewParent newParent)
        {
            parent = newParent;
            if (viewTreeObserver != null)
            {
                ViewTreeObserver.Merge(viewTreeObserver);
                viewTreeObserver = null;
            }
            ScheduleGlobalLayout();
        }

        internal void OnDetachedFromParent()
        {
            parent = null;
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        protected virtual void OnFinishInflate()
        {
        }

        internal void DispatchFinishInflate()
        {
            OnFinishInflate();
        }

        // ---- click ----

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener : IJavaObject
        {
            bool OnLongClick(View v);
        }

        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnFocusChangeListener : IJavaObject
        {
            void OnFocusChange(View v, bool hasFocus);
        }

        public interface IOnKeyListener : IJavaObject
        {
            bool OnKey(View v, [GeneratedEnum] Keycode keyCode, KeyEvent e);
        }

        public partial class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public partial class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; private set; }
        }

        public partial class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; private set; }
        }

        public partial class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
            {
                Handled = handled;
                KeyCode = keyCode;
                Event = e;
            }

            public bool Handled { get; set; }

            public Keycode KeyCode { get; private set; }

            public KeyEvent Event { get; private set; }
        }

        public event EventHandler Click
        {
            add
            {
                clickListener = null;
                clickHandlers += value;
                clickable = true;
            }
            remove
            {
                clickHandlers -= value;
            }
        }

        public event EventHandler<LongClickEventArgs> LongClick
        {
            add
            {
                longClickListener = null;
                longClickHandlers += value;
                longClickable = true;
            }
            remove
            {
                longClickHandlers -= value;
            }
        }

        public event EventHandler<TouchEventArgs> Touch
        {
            add
            {
                touchListener = null;
                touchHandlers += value;
            }
            remove
            {
                touchHandlers -= value;
            }
        }

        public event EventHandler<FocusChangeEventArgs> FocusChange
        {
            add
            {
                focusChangeListener = null;
                focusChangeHandlers += value;
            }
            remove
            {
                focusChangeHandlers -= value;
            }
        }

        public event EventHandler<KeyEventArgs> KeyPress
        {
            add
            {
                keyListener = null;
                keyHandlers += value;
            }
            remove
            {
                keyHandlers -= value;
            }
        }

        public virtual void SetOnClickListener(IOnClickListener l)
        {
            clickHandlers = null;
            clickListener = l;
            if (l != null)
            {
                clickable = true;
            }
        }

        public virtual void SetOnLongClickListener(IOnLongClickListener l)
        {
            longClickHandlers = null;
            longClickListener = l;
            if (l != null)
            {
                longClickable = true;
            }
        }

        public virtual void SetOnTouchListener(IOnTouchListener l)
        {
            touchHandlers = null;
            touchListener = l;
        }

        public virtual void SetOnFocusChangeListener(IOnFocusChangeListener l)
        {
            focusChangeHandlers = null;
            focusChangeListener = l;
        }

        public virtual void SetOnKeyListener(IOnKeyListener l)
        {
            keyHandlers = null;
            keyListener = l;
        }

        public IOnFocusChangeListener OnFocusChangeListener
        {
            get => focusChangeListener;
            set => SetOnFocusChangeListener(value);
        }

        /// <summary>True if a click listener or Click handler is set.</summary>
        public bool HasOnClickListeners => clickListener != null || clickHandlers != null;

        internal bool HasLongClickListeners => longClickListener != null || longClickHandlers != null;

        /// <summary>Calls the click listener (Android's performClick); true if there was one.</summary>
        public virtual bool PerformClick()
        {
            if (clickListener != null)
            {
                clickListener.OnClick(this);
                return true;
            }
            if (clickHandlers != null)
            {
                clickHandlers(this, EventArgs.Empty);
                return true;
            }
            return false;
        }

        public virtual bool CallOnClick()
        {
            return PerformClick();
        }

        /// <summary>Calls the long-click listener (Android's performLongClick); true if it handled the click.</summary>
        public virtual bool PerformLongClick()
        {
            if (longClickListener != null)
            {
                return longClickListener.OnLongClick(this);
            }
            if (longClickHandlers != null)
            {
                var args = new LongClickEventArgs(true);
                longClickHandlers(this, args);
                return args.Handled;
            }
            return false;
        }

        /// <summary>Hands a touch to the touch listener, then to OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (enabled && touchListener != null && touchListener.OnTouch(this, e))
            {
                return true;
            }
            if (enabled && touchHandlers != null)
            {
                var args = new TouchEventArgs(true, e);
                touchHandlers(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        /// <summary>As Android: a touch released on a clickable view clicks it, except the first tap on a view focusable in touch mode (an EditText), which only focuses it.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            bool clickableNow = clickable || longClickable;
            if (!enabled || e == null)
            {
                return clickableNow;
            }
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    Pressed = clickableNow;
                    break;
                case MotionEventActions.Cancel:
                    Pressed = false;
                    break;
                case MotionEventActions.Up:
                    Pressed = false;
                    bool focusTaken = false;
                    if (focusable && focusableInTouchMode && !focused)
                    {
                        focusTaken = RequestFocus();
                    }
                    if (!focusTaken && clickable)
                    {
                        PerformClick();
                    }
                    break;
            }
            return clickableNow || focusableInTouchMode;
        }

        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (keyListener != null && keyListener.OnKey(this, e.KeyCode, e))
            {
                return true;
            }
            if (keyHandlers != null)
            {
                var args = new KeyEventArgs(true, e.KeyCode, e);
                keyHandlers(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            // After the listeners, Android's DispatchKeyEvent goes on to KeyEvent dispatch, which
            // calls OnKeyDown and OnKeyUp; this stub returns false there, so those callbacks are
            // never reached from here.
            return false;
        }

        // ---- focus ----

        public bool RequestFocus()
        {
            return RequestFocus(FocusSearchDirection.Down);
        }

        public virtual bool RequestFocus(FocusSearchDirection direction)
        {
            if (!focusable || visibility != ViewStates.Visible)
            {
                return false;
            }
            if (focused)
            {
                return true;
            }
            View root = RootView;
            View old = root.FindFocus();
            old?.SetFocused(false);
            SetFocused(true);
            return true;
        }

        public virtual void ClearFocus()
        {
            SetFocused(false);
        }

        internal virtual View FindFocus()
        {
            return focused ? this : null;
        }

        internal void SetFocused(bool value)
        {
            if (focused == value)
            {
                return;
            }
            focused = value;
            OnFocusChanged(value, FocusSearchDirection.Down, null);
            if (focusChangeListener != null)
            {
                focusChangeListener.OnFocusChange(this, value);
            }
            else
            {
                focusChangeHandlers?.Invoke(this, new FocusChangeEventArgs(value));
            }
        }

        protected virtual void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
        }

        // ---- posting ----

        public bool Post(Action action)
        {
            Host.Post(action);
            // The result is always true; in Android the return value reports whether the action
            // could be placed in the message queue.
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Host.PostDelayed(action, delayMillis);
            return true;
        }

        // ---- global layout ----

        /// <summary>The observer of the tree this view is in (shared by the whole tree, as on Android).</summary>
        public ViewTreeObserver ViewTreeObserver
        {
            get
            {
                View root = RootView;
                if (root.viewTreeObserver == null)
                {
                    root.viewTreeObserver = new ViewTreeObserver(root);
                }
                return root.viewTreeObserver;
            }
        }

        bool layoutScheduled;

        /// <summary>Posts one "layout pass" of the tree this view is in: the GlobalLayout listeners of every view of it are called.</summary>
        internal void ScheduleGlobalLayout()
        {
            View root = RootView;
            if (root.layoutScheduled)
            {
                return;
            }
            root.layoutScheduled = true;
            Host.Post(() =>
            {
                root.layoutScheduled = false;
                if (root.parent != null)
                {
                    // Attached since: attaching scheduled a pass of the tree's new root.
                    return;
                }
                root.DispatchGlobalLayout();
            });
        }

        internal virtual void DispatchGlobalLayout()
        {
            viewTreeObserver?.DispatchOnGlobalLayout();
        }

        // ---- animation ----

        public Android.Views.Animations.Animation Animation => animation;

        public virtual void StartAnimation(Android.Views.Animations.Animation animation)
        {
            this.animation = animation;
            animation?.StartOn(this);
        }

        public virtual void ClearAnimation()
        {
            animation?.Cancel();
            animation = null;
        }

        public virtual void SetAnimation(Android.Views.Animations.Animation animation)
        {
            this.animation = animation;
        }

        ViewPropertyAnimator animator;

        public ViewPropertyAnimator Animate()
        {
            if (animator == null)
            {
                animator = new ViewPropertyAnimator(this);
            }
            return animator;
        }

        // ---- misc ----

        static int nextGeneratedId = 0x00100000;

        /// <summary>A fresh id for views made in code (below the app's aapt ids' 0x7f range).</summary>
        public static int GenerateViewId()
        {
            // Interlocked.Increment returns the new value, so the first id handed out is
            // 0x00100001 and each later call adds one. Android starts its generated ids at 1 and
            // wraps them before the 0x01000000 range, which this counter never does.
            return System.Threading.Interlocked.Increment(ref nextGeneratedId);
        }

        public override string ToString()
        {
            // Android's View.ToString also includes the hash code, state flags and bounds. This
            // stub gives only the type name, with the id's resource name in braces when the view
            // has an id and the name is known.
            string name = id != NoId ? Res.NameOf(id) : null;
            return GetType().Name + (name != null ? "{" + name + "}" : "");
        }
    }

    public enum FocusSearchDirection
    {
        Backward = 1,
        Forward = 2,
        Left = 17,
        Up = 33,
        Right = 66,
        Down = 130,
    }

    /// <summary>The window token a view attached to a window hands out.</summary>
    sealed class StandInWindowToken : Java.Lang.Object, Android.OS.IBinder
    {
        /// <summary>
        /// Every attached view in every window hands out this same single token, whereas on Android
        /// each window has a token of its own.
        /// </summary>
        internal static readonly StandInWindowToken Instance = new StandInWindowToken();
    }
}

// Stands in for Android.Views.Window (Xamarin.Android): a decor view holding the content frame; the look is kept, not drawn.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Widget;
using AndroidStandIn;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        AllowLockWhileScreenOn = 1,
        DimBehind = 2,
        BlurBehind = 4,
        NotFocusable = 8,
        NotTouchable = 16,
        NotTouchModal = 32,
        KeepScreenOn = 128,
        LayoutInScreen = 256,
        LayoutNoLimits = 512,
        Fullscreen = 1024,
        ForceNotFullscreen = 2048,
        Secure = 8192,
        ShowWhenLocked = 524288,
        TurnScreenOn = 2097152,
        DismissKeyguard = 4194304,
        TranslucentStatus = 67108864,
        TranslucentNavigation = 134217728,
        DrawsSystemBarBackgrounds = -2147483648,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateUnchanged = 1,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        StateAlwaysVisible = 5,
        AdjustUnspecified = 0,
        AdjustResize = 16,
        AdjustPan = 32,
        AdjustNothing = 48,
    }

    public enum WindowFeatures
    {
        OptionsPanel = 0,
        NoTitle = 1,
        Progress = 2,
        LeftIcon = 3,
        RightIcon = 4,
        IndeterminateProgress = 5,
        ContextMenu = 6,
        CustomTitle = 7,
        ActionBar = 8,
        ActionBarOverlay = 9,
        ActionModeOverlay = 10,
        ContentTransitions = 12,
    }

    public partial class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }

        public WindowManagerFlags Flags { get; set; }

        public SoftInput SoftInputMode { get; set; }

        public GravityFlags Gravity { get; set; }

        /// <summary>
        /// DimAmount starts at 0 in this stub. Android's WindowManager.LayoutParams starts it at
        /// 1.0, so DimBehind without SetDimAmount dims fully on a device but reads as no dimming
        /// here.
        /// </summary>
        public float DimAmount { get; set; }

        public float ScreenBrightness { get; set; } = -1f;

        public int X { get; set; }

        public int Y { get; set; }

        public int WindowAnimations { get; set; }
    }

    [JavaName("android.view.Window")]
    public partial class Window : Java.Lang.Object
    {
        readonly Context context;
        readonly FrameLayout decorView;
        readonly FrameLayout contentParent;
        readonly WindowManagerLayoutParams attributes = new WindowManagerLayoutParams();
        readonly System.Collections.Generic.HashSet<WindowFeatures> features = new System.Collections.Generic.HashSet<WindowFeatures>();

        public Window(Context context)
        {
            this.context = context;
            decorView = new FrameLayout(context);
            decorView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            decorView.AttachedWindow = this;
            contentParent = new FrameLayout(context);
            contentParent.Id = Android.Resource.Id.Content;
            decorView.AddView(contentParent, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        protected Window(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context Context => context;

        /// <summary>The top view of the window: a FrameLayout holding the content frame (id android.R.id.content).</summary>
        public View DecorView => decorView;

        /// <summary>The content frame (id android.R.id.content) that SetContentView fills.</summary>
        public ViewGroup ContentParent => contentParent;

        /// <summary>
        /// This stub always returns the decor view, which the constructor builds at once. On
        /// Android, peekDecorView gives null until the decor has been created, as by getDecorView
        /// or setContentView.
        /// </summary>
        public View PeekDecorView()
        {
            return decorView;
        }

        /// <summary>
        /// This overload keeps a layout the view already has. Android's setContentView(View) always
        /// lays the view out with MatchParent width and height.
        /// </summary>
        public virtual void SetContentView(View view)
        {
            contentParent.RemoveAllViews();
            if (view != null)
            {
                contentParent.AddView(view, view.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            }
        }

        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            contentParent.RemoveAllViews();
            if (view != null)
            {
                contentParent.AddView(view, @params);
            }
        }

        public virtual void SetContentView(int layoutResID)
        {
            contentParent.RemoveAllViews();
            LayoutInflater.From(context).Inflate(layoutResID, contentParent, true);
        }

        public virtual void AddContentView(View view, ViewGroup.LayoutParams @params)
        {
            contentParent.AddView(view, @params);
        }

        public View FindViewById(int id)
        {
            return decorView.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return decorView.FindViewById<T>(id);
        }

        public View CurrentFocus => decorView.FindFocus();

        public WindowManagerLayoutParams Attributes
        {
            get => attributes;
            set
            {
                if (value != null)
                {
                    attributes.Flags = value.Flags;
                    attributes.SoftInputMode = value.SoftInputMode;
                    attributes.Gravity = value.Gravity;
                    attributes.Width = value.Width;
                    attributes.Height = value.Height;
                    attributes.DimAmount = value.DimAmount;
                    attributes.ScreenBrightness = value.ScreenBrightness;
                    attributes.X = value.X;
                    attributes.Y = value.Y;
                    attributes.WindowAnimations = value.WindowAnimations;
                }
            }
        }

        public WindowManagerFlags Flags => attributes.Flags;

        public void AddFlags([GeneratedEnum] WindowManagerFlags flags)
        {
            attributes.Flags |= flags;
        }

        public void ClearFlags([GeneratedEnum] WindowManagerFlags flags)
        {
            attributes.Flags &= ~flags;
        }

        public void SetFlags([GeneratedEnum] WindowManagerFlags flags, [GeneratedEnum] WindowManagerFlags mask)
        {
            attributes.Flags = (attributes.Flags & ~mask) | (flags & mask);
        }

        public void SetSoftInputMode([GeneratedEnum] SoftInput mode)
        {
            attributes.SoftInputMode = mode;
        }

        /// <summary>
        /// This stub records any feature at any time and returns true. On Android, requesting a
        /// feature after the content has been set throws AndroidRuntimeException.
        /// </summary>
        public bool RequestFeature([GeneratedEnum] WindowFeatures featureId)
        {
            features.Add(featureId);
            return true;
        }

        public bool HasFeature([GeneratedEnum] WindowFeatures feature)
        {
            return features.Contains(feature);
        }

        public void SetLayout(int width, int height)
        {
            attributes.Width = width;
            attributes.Height = height;
        }

        public void SetGravity([GeneratedEnum] GravityFlags gravity)
        {
            attributes.Gravity = gravity;
        }

        public void SetDimAmount(float amount)
        {
            attributes.DimAmount = amount;
        }

        public void SetWindowAnimations(int resId)
        {
            attributes.WindowAnimations = resId;
        }

        public Drawable BackgroundDrawable { get; private set; }

        public void SetBackgroundDrawable(Drawable drawable)
        {
            BackgroundDrawable = drawable;
        }

        public void SetBackgroundDrawableResource(int resId)
        {
            BackgroundDrawable = StandInDrawables.FromResource(context, resId);
        }

        public Color StatusBarColor { get; set; }

        public Color NavigationBarColor { get; set; }

        public void SetStatusBarColor(Color color)
        {
            StatusBarColor = color;
        }

        public void SetNavigationBarColor(Color color)
        {
            NavigationBarColor = color;
        }

        public string Title { get; private set; }

        public void SetTitle(string title)
        {
            Title = title;
        }
    }
}

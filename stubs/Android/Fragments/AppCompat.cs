// Stands in for Android.Support.V7.App.AppCompatActivity and ActionBar (appcompat-v7): the action bar keeps its title, subtitle and home button.
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidStandIn;

namespace Android.Support.V7.App
{
    public partial class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        private ActionBar _supportActionBar;

        public AppCompatActivity()
        {
        }

        public AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The window's action bar (made on first use, showing the activity's title), or the toolbar's after SetSupportActionBar.</summary>
        public virtual ActionBar SupportActionBar
        {
            get
            {
                if (_supportActionBar == null && !NoActionBar)
                {
                    _supportActionBar = new ActionBar(this, null);
                }
                return _supportActionBar;
            }
        }

        /// <summary>True after SupportRequestWindowFeature(NoTitle) without a toolbar: the activity has no action bar.</summary>
        public bool NoActionBar { get; private set; }

        public virtual void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            if (toolbar == null)
            {
                _supportActionBar = null;
                return;
            }
            NoActionBar = false;
            var title = _supportActionBar?.TitleOrNull;
            _supportActionBar = new ActionBar(this, toolbar);
            if (title != null)
            {
                _supportActionBar.Title = title;
            }
            else
            {
                _supportActionBar.Title = _supportActionBar.Title;
            }
        }

        public virtual bool SupportRequestWindowFeature(int featureId)
        {
            if (featureId == (int)WindowFeatures.NoTitle)
            {
                NoActionBar = true;
                _supportActionBar = null;
            }
            return true;
        }

        /// <summary>Up: the stand-in finishes this activity, which brings back the one below (its parent in this app's flows).</summary>
        public virtual bool OnSupportNavigateUp()
        {
            Finish();
            return true;
        }

        public virtual void SupportInvalidateOptionsMenu(bool unused)
        {
            InvalidateOptionsMenu();
        }
    }

    /// <summary>The action bar: title, subtitle, home-as-up, shown or hidden; the device taps home through PerformHomeClick.</summary>
    public partial class ActionBar : Java.Lang.Object
    {
        public const int DisplayHomeAsUp = 4;
        public const int DisplayShowHome = 2;
        public const int DisplayShowTitle = 8;
        public const int DisplayShowCustom = 16;
        public const int DisplayUseLogo = 1;

        private readonly Activity _activity;
        private string _title;
        private string _subtitle;

        internal ActionBar(Activity activity, Android.Support.V7.Widget.Toolbar toolbar)
        {
            _activity = activity;
            Toolbar = toolbar;
            DisplayOptions = DisplayShowTitle | DisplayShowHome;
            IsShowing = true;
            // as ToolbarWidgetWrapper: the toolbar's navigation (up) button is the home item of the options menu
            toolbar?.SetNavigationOnClickListener(new HomeClickListener(this));
        }

        private sealed class HomeClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly ActionBar _bar;

            public HomeClickListener(ActionBar bar)
            {
                _bar = bar;
            }

            public void OnClick(View v) => _bar.PerformHomeClick();
        }

        /// <summary>The toolbar standing as this action bar (null for the window's own).</summary>
        public Android.Support.V7.Widget.Toolbar Toolbar { get; }

        internal string TitleOrNull => _title;

        public virtual string Title
        {
            get => _title ?? _activity.Title;
            set
            {
                _title = value;
                if (Toolbar != null)
                {
                    Toolbar.Title = value;
                }
            }
        }

        public virtual Java.Lang.ICharSequence TitleFormatted
        {
            get => Title == null ? null : new Java.Lang.String(Title);
            set => Title = value?.ToString();
        }

        public virtual string Subtitle
        {
            get => _subtitle;
            set
            {
                _subtitle = value;
                if (Toolbar != null)
                {
                    Toolbar.Subtitle = value;
                }
            }
        }

        public virtual void SetTitle(int resId)
        {
            Title = _activity.GetString(resId);
        }

        public virtual void SetTitle(string title)
        {
            Title = title;
        }

        public virtual void SetSubtitle(int resId)
        {
            Subtitle = _activity.GetString(resId);
        }

        public virtual void SetSubtitle(string subtitle)
        {
            Subtitle = subtitle;
        }

        public virtual int DisplayOptions { get; set; }

        public bool HomeAsUpEnabled => (DisplayOptions & DisplayHomeAsUp) != 0;

        public bool HomeButtonEnabled { get; private set; }

        public bool ShowTitleEnabled => (DisplayOptions & DisplayShowTitle) != 0;

        private void SetOption(int option, bool on)
        {
            DisplayOptions = on ? DisplayOptions | option : DisplayOptions & ~option;
        }

        public virtual void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            SetOption(DisplayHomeAsUp, showHomeAsUp);
        }

        public virtual void SetHomeButtonEnabled(bool enabled)
        {
            HomeButtonEnabled = enabled;
        }

        public virtual void SetDisplayShowTitleEnabled(bool showTitle)
        {
            SetOption(DisplayShowTitle, showTitle);
        }

        public virtual void SetDisplayShowHomeEnabled(bool showHome)
        {
            SetOption(DisplayShowHome, showHome);
        }

        public virtual void SetDisplayShowCustomEnabled(bool showCustom)
        {
            SetOption(DisplayShowCustom, showCustom);
        }

        public virtual void SetDisplayUseLogoEnabled(bool useLogo)
        {
            SetOption(DisplayUseLogo, useLogo);
        }

        /// <summary>Icons and colours only change the looks: kept, not drawn.</summary>
        public int HomeAsUpIndicator { get; private set; }

        public virtual void SetHomeAsUpIndicator(int resId)
        {
            HomeAsUpIndicator = resId;
        }

        /// <summary>
        /// The drawable is dropped without being kept, unlike the resource-id overload, whereas
        /// appcompat shows it as the up indicator.
        /// </summary>
        public virtual void SetHomeAsUpIndicator(Android.Graphics.Drawables.Drawable indicator)
        {
        }

        /// <summary>
        /// This is ignored, whereas appcompat sets the bar's icon.
        /// </summary>
        public virtual void SetIcon(int resId)
        {
        }

        /// <summary>
        /// This is ignored, whereas appcompat sets the bar's logo.
        /// </summary>
        public virtual void SetLogo(int resId)
        {
        }

        /// <summary>
        /// This is ignored, whereas appcompat paints the bar's background.
        /// </summary>
        public virtual void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d)
        {
        }

        /// <summary>
        /// The value is only kept, whereas appcompat applies it as the bar's shadow depth.
        /// </summary>
        public virtual float Elevation { get; set; }

        public virtual View CustomView { get; private set; }

        public virtual void SetCustomView(View view)
        {
            CustomView = view;
        }

        public virtual void SetCustomView(int resId)
        {
            CustomView = LayoutInflater.From(_activity).Inflate(resId, null);
        }

        public virtual bool IsShowing { get; private set; }

        public virtual void Show()
        {
            IsShowing = true;
            if (Toolbar != null)
            {
                Toolbar.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Without a toolbar only IsShowing changes, whereas appcompat also hides the window's own
        /// bar from view.
        /// </summary>
        public virtual void Hide()
        {
            IsShowing = false;
            if (Toolbar != null)
            {
                Toolbar.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>The device taps the home/up button: OnOptionsItemSelected(Android.Resource.Id.Home), then the fragments.</summary>
        public bool PerformHomeClick()
        {
            var menu = new MenuImpl(_activity);
            var item = menu.Add(0, Android.Resource.Id.Home, 0, Title ?? "");
            if (_activity.OnOptionsItemSelected(item))
            {
                return true;
            }
            if (FragmentHooks.OptionsItemSelected(_activity, item))
            {
                return true;
            }
            if (_activity is AppCompatActivity compat && HomeAsUpEnabled)
            {
                return compat.OnSupportNavigateUp();
            }
            return false;
        }
    }
}

// Stands in for Android.App.Activity: a screen with its window, lifecycle, options menu, results and permissions, driven by the host's back stack.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidStandIn;

namespace Android.App
{
    [Register("android/app/Activity")]
    public partial class Activity : ContextThemeWrapper
    {
        Window window;
        Intent intent;
        FragmentManager fragmentManager;
        string title;
        bool firstMenuBuilt;

        public Activity()
        {
        }

        public Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>Where the activity is in its lifecycle (for the device).</summary>
        public ActivityState State { get; internal set; } = ActivityState.Initialized;

        /// <summary>The options menu built after the first resume and on InvalidateOptionsMenu (null before).</summary>
        public MenuImpl OptionsMenu { get; private set; }

        /// <summary>The activity that started this one for a result, and the request code (-1 when none).</summary>
        internal Activity ResultTo { get; set; }
        internal int RequestCode { get; set; } = -1;
        internal Result ResultCode { get; private set; } = Result.Canceled;
        internal Intent ResultData { get; private set; }

        /// <summary>The result this activity set (for the device).</summary>
        public Result PendingResultCode => ResultCode;

        public virtual Intent Intent
        {
            get { return intent; }
            set { intent = value; }
        }

        public Application Application => Host.Application;

        public virtual Window Window
        {
            get
            {
                if (window == null)
                {
                    window = new Window(this);
                }
                return window;
            }
        }

        public virtual MenuInflater MenuInflater => new MenuInflater(this);

        public virtual LayoutInflater LayoutInflater => new LayoutInflater(this);

        public virtual FragmentManager FragmentManager
        {
            get
            {
                if (fragmentManager == null)
                {
                    fragmentManager = new FragmentManager(this);
                }
                return fragmentManager;
            }
        }

        public string Title
        {
            get { return title ?? Components.LabelOf(GetType()); }
            set { title = value; }
        }

        public Java.Lang.ICharSequence TitleFormatted
        {
            get { return Title == null ? null : new Java.Lang.String(Title); }
            set { title = value?.ToString(); }
        }

        public void SetTitle(int titleId)
        {
            Title = GetString(titleId);
        }

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed => State == ActivityState.Destroyed;

        /// <summary>
        /// Always false in this stub, even while Recreate tears the activity down. On Android it is
        /// true when the activity is being destroyed to be re-created for a configuration change.
        /// </summary>
        public bool IsChangingConfigurations => false;

        public bool HasWindowFocus => Host.TopActivity == this && State == ActivityState.Resumed;

        public View CurrentFocus => Window.CurrentFocus;

        public ComponentName ComponentName => new ComponentName(this, GetType());

        public ComponentName CallingActivity => ResultTo?.ComponentName;

        public virtual void SetContentView(int layoutResID)
        {
            Window.SetContentView(layoutResID);
        }

        public virtual void SetContentView(View view)
        {
            Window.SetContentView(view);
        }

        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            Window.SetContentView(view, @params);
        }

        public virtual void AddContentView(View view, ViewGroup.LayoutParams @params)
        {
            Window.AddContentView(view, @params);
        }

        public View FindViewById(int id)
        {
            return Window.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Window.FindViewById<T>(id);
        }

        /// <summary>
        /// The feature is ignored and the answer is always true here. On Android the result says
        /// whether the feature is supported, and asking after content has been added throws.
        /// </summary>
        public bool RequestWindowFeature([GeneratedEnum] WindowFeatures featureId)
        {
            return true;
        }

        public void SetFinishOnTouchOutside(bool finish)
        {
            FinishOnTouchOutside = finish;
        }

        public bool FinishOnTouchOutside { get; private set; }

        public void RunOnUiThread(Action action)
        {
            if (Host.IsMainThread)
            {
                action();
            }
            else
            {
                Host.Post(action);
            }
        }

        public override void StartActivity(Intent intent)
        {
            ActivityStack.Start(this, this, intent, -1, null);
        }

        /// <summary>
        /// The options bundle is dropped in this stub. Android applies it to the launch, for
        /// example as custom transition animations.
        /// </summary>
        public override void StartActivity(Intent intent, Bundle options)
        {
            StartActivity(intent);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            ActivityStack.Start(this, this, intent, requestCode, null);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode, Bundle options)
        {
            StartActivityForResult(intent, requestCode);
        }

        public void StartActivityForResult(Type activityType, int requestCode)
        {
            StartActivityForResult(new Intent(this, activityType), requestCode);
        }

        /// <summary>Starts on behalf of a fragment: the result comes back through the activity with the fragment's code.</summary>
        internal void StartActivityFromFragment(Intent intent, int requestCode, object fragment)
        {
            ActivityStack.Start(this, this, intent, requestCode, fragment);
        }

        public void SetResult([GeneratedEnum] Result resultCode)
        {
            ResultCode = resultCode;
            ResultData = null;
        }

        public void SetResult([GeneratedEnum] Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            ActivityStack.Finish(this);
        }

        /// <summary>
        /// Finishes every activity on the stack in this stub, including those above this one.
        /// Android's FinishAffinity finishes this activity and those directly below it in the
        /// current task that share its affinity.
        /// </summary>
        public void FinishAffinity()
        {
            ActivityStack.FinishAll();
        }

        public void FinishAndRemoveTask()
        {
            ActivityStack.FinishAll();
        }

        /// <summary>
        /// Only records the call and returns true, with no change to any lifecycle. Android moves
        /// the task behind others and stops its activities. With nonRoot false, Android does
        /// nothing and returns false unless this activity is the root of its task.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            Host.Record("move task to back");
            return true;
        }

        public virtual void Recreate()
        {
            ActivityStack.Recreate(this);
        }

        public virtual void InvalidateOptionsMenu()
        {
            if (firstMenuBuilt)
            {
                Host.Post(() =>
                {
                    if (State != ActivityState.Destroyed)
                    {
                        BuildOptionsMenu();
                    }
                });
            }
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Permissions.Request(this, permissions, requestCode);
        }

        /// <summary>
        /// Always false here. Android returns true after the user has denied the permission without
        /// choosing not to be asked again.
        /// </summary>
        public virtual bool ShouldShowRequestPermissionRationale(string permission)
        {
            return false;
        }

        public virtual Intent ParentActivityIntent
        {
            get
            {
                Type parent = Components.ParentOf(GetType());
                return parent == null ? null : new Intent(this, parent);
            }
        }

        public virtual bool NavigateUpTo(Intent upIntent)
        {
            return ActivityStack.NavigateUpTo(this, upIntent);
        }

        public virtual bool ShouldUpRecreateTask(Intent targetIntent)
        {
            return false;
        }

        public virtual bool OnNavigateUp()
        {
            Intent up = ParentActivityIntent;
            if (up == null)
            {
                return false;
            }
            NavigateUpTo(up);
            return true;
        }

        public ISharedPreferences GetPreferences(FileCreationMode mode)
        {
            return GetSharedPreferences(GetType().Name, mode);
        }

        // ---- lifecycle ----

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPostResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
        {
        }

        protected virtual void OnUserLeaveHint()
        {
        }

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }

        public virtual void OnAttachedToWindow()
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // The stub calls OnBackPressed on key down. For apps targeting recent versions,
            // Android only starts tracking on key down and calls OnBackPressed on the matching key
            // up.
            if (keyCode == Keycode.Back)
            {
                OnBackPressed();
                return true;
            }
            return false;
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnPrepareOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                return OnNavigateUp();
            }
            return false;
        }

        public virtual void OnOptionsMenuClosed(IMenu menu)
        {
        }

        // ---- what the host calls ----

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            State = ActivityState.Created;
            Dispatch("create");
            ActivityStack.Callbacks(c => c.OnActivityCreated(this, savedInstanceState));
            // This stub restores state and calls OnPostCreate before OnStart runs, since
            // PerformStart comes afterwards. On Android, OnRestoreInstanceState and OnPostCreate
            // follow OnStart.
            if (savedInstanceState != null)
            {
                OnRestoreInstanceState(savedInstanceState);
            }
            OnPostCreate(savedInstanceState);
        }

        internal void PerformStart()
        {
            OnStart();
            State = ActivityState.Started;
            Dispatch("start");
            ActivityStack.Callbacks(c => c.OnActivityStarted(this));
        }

        internal void PerformRestart()
        {
            OnRestart();
        }

        internal void PerformResume()
        {
            OnResume();
            State = ActivityState.Resumed;
            Dispatch("resume");
            ActivityStack.Callbacks(c => c.OnActivityResumed(this));
            OnPostResume();
            if (!firstMenuBuilt)
            {
                firstMenuBuilt = true;
                BuildOptionsMenu();
            }
        }

        internal void PerformPause()
        {
            OnPause();
            State = ActivityState.Paused;
            Dispatch("pause");
            ActivityStack.Callbacks(c => c.OnActivityPaused(this));
        }

        internal void PerformStop()
        {
            var outState = new Bundle();
            OnSaveInstanceState(outState);
            SavedState = outState;
            ActivityStack.Callbacks(c => c.OnActivitySaveInstanceState(this, outState));
            OnStop();
            State = ActivityState.Stopped;
            Dispatch("stop");
            ActivityStack.Callbacks(c => c.OnActivityStopped(this));
        }

        internal void PerformDestroy()
        {
            OnDestroy();
            State = ActivityState.Destroyed;
            Dispatch("destroy");
            ActivityStack.Callbacks(c => c.OnActivityDestroyed(this));
            Host.ForgetDialogsOf(this);
        }

        internal void PerformNewIntent(Intent newIntent)
        {
            OnNewIntent(newIntent);
        }

        internal void DispatchActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // a fragment's request (its index in the upper bits) goes to the fragment; a FragmentActivity routes it itself
            if (!(this is Android.Support.V4.App.FragmentActivity) && FragmentHooks.DeliverActivityResult(this, requestCode, resultCode, data))
            {
                return;
            }
            OnActivityResult(requestCode, resultCode, data);
        }

        internal void DispatchPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        internal void PerformBackPressed()
        {
            OnBackPressed();
        }

        /// <summary>The state saved at the last stop (what Android would hand back after a re-creation).</summary>
        public Bundle SavedState { get; private set; }

        internal void MarkFinishing()
        {
            IsFinishing = true;
        }

        void Dispatch(string step)
        {
            if (fragmentManager != null)
            {
                fragmentManager.Dispatch(step);
            }
        }

        /// <summary>Builds the options menu afresh: OnCreateOptionsMenu then OnPrepareOptionsMenu.</summary>
        internal void BuildOptionsMenu()
        {
            var menu = new MenuImpl(this);
            bool show = OnCreateOptionsMenu(menu);
            FragmentHooks.CreateOptionsMenu(this, menu);
            if (show || menu.Size() > 0)
            {
                OnPrepareOptionsMenu(menu);
                FragmentHooks.PrepareOptionsMenu(this, menu);
                OptionsMenu = menu;
            }
            else
            {
                OptionsMenu = null;
            }
        }

        /// <summary>A tap on the options menu item with this id (Android.Resource.Id.Home: the up button).</summary>
        internal bool PerformOptionsItemSelected(int id)
        {
            IMenuItem item = OptionsMenu?.FindItem(id);
            if (item == null)
            {
                if (id != Android.Resource.Id.Home)
                {
                    return false;
                }
                item = new MenuItemImpl(new MenuImpl(this), 0, id, 0, "Home");
            }
            if (!item.IsEnabled)
            {
                return false;
            }
            if (item is MenuItemImpl impl && impl.InvokeClickListener())
            {
                return true;
            }
            return OnOptionsItemSelected(item) || FragmentHooks.OptionsItemSelected(this, item);
        }
    }
}

namespace AndroidStandIn
{
    public enum ActivityState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed,
    }
}

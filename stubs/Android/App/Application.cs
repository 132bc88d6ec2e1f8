// Stands in for Android.App.Application (the app's process-wide context with its activity lifecycle callbacks) and the Result codes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidStandIn;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    [Register("android/app/Application")]
    public partial class Application : ContextWrapper
    {
        readonly List<IActivityLifecycleCallbacks> lifecycleCallbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The running application (Android's Application.Context).</summary>
        public static Context Context => Host.Application;

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (lifecycleCallbacks)
            {
                lifecycleCallbacks.Add(callback);
            }
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (lifecycleCallbacks)
            {
                lifecycleCallbacks.Remove(callback);
            }
        }

        internal IActivityLifecycleCallbacks[] LifecycleCallbacks
        {
            get
            {
                lock (lifecycleCallbacks)
                {
                    return lifecycleCallbacks.ToArray();
                }
            }
        }

        internal void AttachToHost()
        {
            Attach(null);
        }

        public partial interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityDestroyed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityStarted(Activity activity);

            void OnActivityStopped(Activity activity);
        }
    }

    /// <summary>The system's view of running apps: this one process, in the foreground while an activity is resumed.</summary>
    public partial class ActivityManager : Java.Lang.Object
    {
        /// <summary>
        /// This is fixed to false here, while Android reports whether the device is a low-RAM one.
        /// </summary>
        public bool IsLowRamDevice => false;

        /// <summary>
        /// Only this one process is listed, and its importance is only ever Foreground or Cached;
        /// Android also reports importances such as Visible, Perceptible or Service.
        /// </summary>
        public IList<RunningAppProcessInfo> RunningAppProcesses
        {
            get
            {
                var info = new RunningAppProcessInfo
                {
                    ProcessName = Host.PackageName,
                    Pid = System.Environment.ProcessId,
                    Importance = Host.TopActivity != null && Host.TopActivity.State == ActivityState.Resumed ? Importance.Foreground : Importance.Cached,
                };
                return new List<RunningAppProcessInfo> { info };
            }
        }

        public partial class RunningAppProcessInfo : Java.Lang.Object
        {
            public string ProcessName { get; set; }
            public int Pid { get; set; }
            public Importance Importance { get; set; }
        }
    }

    public enum Importance
    {
        Foreground = 100,
        ForegroundService = 125,
        Visible = 200,
        Perceptible = 230,
        Service = 300,
        Cached = 400,
        Gone = 1000,
    }

    public enum TrimMemory
    {
        Complete = 80,
        Moderate = 60,
        Background = 40,
        UiHidden = 20,
        RunningCritical = 15,
        RunningLow = 10,
        RunningModerate = 5,
    }
}

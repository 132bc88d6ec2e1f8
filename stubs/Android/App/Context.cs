// Stands in for Android.Content.Context, ContextWrapper and ContextThemeWrapper: the app's door to resources, storage, activities, services, broadcasts and the system services.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using AndroidStandIn;

namespace Android.Content
{
    public partial class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string AlarmService = "alarm";
        public const string AudioService = "audio";
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string VibratorService = "vibrator";
        public const string WindowService = "window";
        public const string FingerprintService = "fingerprint";
        public const string JobSchedulerService = "jobscheduler";
        public const string KeyguardService = "keyguard";
        public const string TelephonyService = "phone";
        public const string LocationService = "location";

        Resources resources;
        AssetManager assets;
        readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

        public Context()
        {
        }

        public Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual Resources Resources
        {
            get
            {
                if (resources == null)
                {
                    resources = new Resources(this);
                }
                return resources;
            }
        }

        public virtual AssetManager Assets
        {
            get
            {
                if (assets == null)
                {
                    assets = SystemServices.Make<AssetManager>(this);
                }
                return assets;
            }
        }

        public virtual Context ApplicationContext => Host.Application;

        public virtual string PackageName => Host.PackageName;

        public virtual ApplicationInfo ApplicationInfo => PackageManager.AppInfo;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual ContentResolver ContentResolver => new ContentResolver(this);

        public virtual Looper MainLooper => Looper.MainLooper;

        public virtual string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public string GetString(int resId, params Java.Lang.Object[] formatArgs)
        {
            return Resources.GetString(resId, formatArgs);
        }

        public Android.Graphics.Drawables.Drawable GetDrawable(int id)
        {
            return Resources.GetDrawable(id);
        }

        /// <summary>The platform's managers: one per context and name (LayoutInflater new per call as the contract says).</summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            if (name == LayoutInflaterService)
            {
                return new Android.Views.LayoutInflater(this);
            }
            lock (services)
            {
                Java.Lang.Object service;
                if (!services.TryGetValue(name, out service))
                {
                    service = SystemServices.Create(name, this);
                    services[name] = service;
                }
                return service;
            }
        }

        public Java.Lang.Object GetSystemService(Java.Lang.Class serviceClass)
        {
            return GetSystemService(SystemServices.NameOf(serviceClass));
        }

        public virtual void StartActivity(Intent intent)
        {
            ActivityStack.Start(this, null, intent, -1, null);
        }

        /// <summary>
        /// The options bundle is ignored in this stub; Android applies it to the launch, for
        /// example its transition animations.
        /// </summary>
        public virtual void StartActivity(Intent intent, Bundle options)
        {
            StartActivity(intent);
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        public virtual void StartActivities(Intent[] intents)
        {
            foreach (Intent intent in intents)
            {
                StartActivity(intent);
            }
        }

        public virtual ComponentName StartService(Intent service)
        {
            return ServiceRunner.Start(this, service);
        }

        public virtual ComponentName StartForegroundService(Intent service)
        {
            // Started the same way as StartService here; Android also expects the service to call
            // StartForeground soon after, or the system ends it.
            return ServiceRunner.Start(this, service);
        }

        public virtual bool StopService(Intent service)
        {
            return ServiceRunner.Stop(service);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            Broadcasts.Send(this, intent);
        }

        public virtual void SendBroadcast(Intent intent, string receiverPermission)
        {
            // The permission is ignored in this stub, so every matching receiver gets the intent;
            // Android delivers it only to receivers that hold that permission.
            Broadcasts.Send(this, intent);
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Broadcasts.Register(receiver, filter, false);
            // Always null in this stub; Android returns a sticky broadcast matching the filter
            // when one exists.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            Broadcasts.Unregister(receiver, false);
        }

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferencesImpl.Get(name);
        }

        public virtual Java.IO.File FilesDir => Dir("files");

        public virtual Java.IO.File CacheDir => Dir("cache");

        public virtual Java.IO.File NoBackupFilesDir => Dir("no_backup");

        public virtual Java.IO.File ExternalCacheDir => Dir(Path.Combine("external", "cache"));

        public virtual Java.IO.File GetDir(string name, FileCreationMode mode)
        {
            return Dir("app_" + name);
        }

        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            return Dir(type == null ? Path.Combine("external", "files") : Path.Combine("external", "files", type));
        }

        static Java.IO.File Dir(string relative)
        {
            string path = Path.Combine(Host.DataDir ?? Path.GetTempPath(), relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        [return: GeneratedEnum]
        public virtual Permission CheckSelfPermission(string permission)
        {
            // Every permission counts as granted in this stub; Android answers Denied for any
            // permission the app has not been granted.
            return Permission.Granted;
        }

        public virtual void SetTheme(int resid)
        {
            ThemeResId = resid;
        }

        /// <summary>The theme style set with SetTheme or the [Activity(Theme=...)] attribute (0 when none).</summary>
        public int ThemeResId { get; set; }
    }

    public partial class ContextWrapper : Context
    {
        Context baseContext;

        public ContextWrapper()
        {
        }

        public ContextWrapper(Context @base)
        {
            baseContext = @base;
        }

        public ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// With no base context attached this falls back to Host.Application; Android's
        /// ContextWrapper returns null then.
        /// </summary>
        public Context BaseContext => baseContext ?? Host.Application;

        protected virtual void AttachBaseContext(Context @base)
        {
            baseContext = @base;
        }

        internal void Attach(Context @base)
        {
            AttachBaseContext(@base);
        }
    }
}

namespace Android.Views
{
    public partial class ContextThemeWrapper : Android.Content.ContextWrapper
    {
        public ContextThemeWrapper()
        {
        }

        public ContextThemeWrapper(Android.Content.Context @base, int themeResId) : base(@base)
        {
            ThemeResId = themeResId;
        }

        public ContextThemeWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}

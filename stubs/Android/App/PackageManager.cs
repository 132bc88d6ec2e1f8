// Stands in for Android.Content.PM (PackageManager, PackageInfo, ActivityInfo, ResolveInfo, permissions), the system-service lookup, ContentResolver and the clipboard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using AndroidStandIn;

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 0x1,
        Receivers = 0x2,
        Services = 0x4,
        Providers = 0x8,
        Instrumentation = 0x10,
        IntentFilters = 0x20,
        Signatures = 0x40,
        ResolvedFilter = 0x40,
        MetaData = 0x80,
        Gids = 0x100,
        DisabledComponents = 0x200,
        SharedLibraryFiles = 0x400,
        UriPermissionPatterns = 0x800,
        Permissions = 0x1000,
        UninstalledPackages = 0x2000,
        Configurations = 0x4000,
        MatchDefaultOnly = 0x10000,
    }

    public partial class PackageItemInfo : Java.Lang.Object
    {
        public string Name { get; set; }
        public string PackageName { get; set; }
        public int LabelRes { get; set; }
        public string NonLocalizedLabel { get; set; }
        public int Icon { get; set; }
        public Android.OS.Bundle MetaData { get; set; }
    }

    public partial class ApplicationInfo : PackageItemInfo
    {
        /// <summary>
        /// Uid, target SDK and minimum SDK start at fixed numbers in this stub; on Android the
        /// system fills them from the installed package.
        /// </summary>
        public int Uid { get; set; } = 10123;
        public string DataDir { get; set; }
        public string SourceDir { get; set; }
        public int TargetSdkVersion { get; set; } = 27;
        public int MinSdkVersion { get; set; } = 21;
        public bool Enabled { get; set; } = true;
        public ApplicationInfoFlags Flags { get; set; }
    }

    [Flags]
    public enum ApplicationInfoFlags
    {
        System = 1,
        Debuggable = 2,
    }

    public partial class ComponentInfo : PackageItemInfo
    {
        public ApplicationInfo ApplicationInfo { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
    }

    public partial class ActivityInfo : ComponentInfo
    {
        public ActivityInfo()
        {
        }

        internal ActivityInfo(ComponentName component)
        {
            Name = component.ClassName;
            PackageName = component.PackageName;
            Type type = component.Resolve();
            ApplicationInfo = Android.App.Application.Context?.ApplicationInfo;
            if (type != null)
            {
                var attribute = Components.ActivityInfoOf(type);
                // Android exports an activity with intent filters unless told otherwise
                Exported = attribute != null && (attribute.Exported || Components.FiltersOf(type).Any());
                LaunchMode = attribute?.LaunchMode ?? LaunchMode.Multiple;
                ScreenOrientation = attribute?.ScreenOrientation ?? ScreenOrientation.Unspecified;
                ParentActivityName = attribute?.ParentActivity == null ? null : Java.Lang.Class.FromType(attribute.ParentActivity).Name;
            }
            else
            {
                // another app's activity answers it
                Exported = true;
            }
        }

        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string ParentActivityName { get; set; }
        public string TargetActivity { get; set; }
        public string TaskAffinity { get; set; }
    }

    public partial class ServiceInfo : ComponentInfo
    {
    }

    public partial class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
        public ServiceInfo ServiceInfo { get; set; }
        public int Priority { get; set; }
        public bool IsDefault { get; set; }

        /// <summary>
        /// The package manager argument is ignored and no label resource is read: only the
        /// non-localized label, then the class name, is returned. Android also tries the label
        /// resource and the application's label.
        /// </summary>
        public string LoadLabel(PackageManager pm)
        {
            return ActivityInfo?.NonLocalizedLabel ?? ActivityInfo?.Name;
        }
    }

    public partial class Signature : Java.Lang.Object
    {
        readonly byte[] bytes;

        public Signature(byte[] signature)
        {
            bytes = signature;
        }

        public Signature(string signature)
        {
            bytes = Enumerable.Range(0, signature.Length / 2).Select(i => Convert.ToByte(signature.Substring(i * 2, 2), 16)).ToArray();
        }

        public byte[] ToByteArray() => (byte[])bytes.Clone();

        public string ToCharsString() => string.Concat(bytes.Select(b => b.ToString("x2")));
    }

    public partial class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long LongVersionCode => VersionCode;
        public long FirstInstallTime { get; set; }
        public long LastUpdateTime { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
        public IList<Signature> Signatures { get; set; } = new List<Signature>();
        public IList<ActivityInfo> Activities { get; set; } = new List<ActivityInfo>();
        public string[] RequestedPermissions { get; set; }
    }

    /// <summary>The phone's package manager: this app (from its manifest and attributes), the phone's features, the other apps answering intents.</summary>
    public partial class PackageManager : Java.Lang.Object
    {
        public const string FeatureCamera = "android.hardware.camera";
        public const string FeatureCameraAny = "android.hardware.camera.any";
        public const string FeatureCameraAutofocus = "android.hardware.camera.autofocus";
        public const string FeatureCameraFlash = "android.hardware.camera.flash";
        public const string FeatureCameraFront = "android.hardware.camera.front";
        public const string FeatureFingerprint = "android.hardware.fingerprint";
        public const string FeatureMicrophone = "android.hardware.microphone";
        public const string FeatureTelephony = "android.hardware.telephony";
        public const string FeatureWifi = "android.hardware.wifi";
        public const string FeatureTouchscreen = "android.hardware.touchscreen";
        public const string FeatureLocation = "android.hardware.location";
        public const string FeatureLocationGps = "android.hardware.location.gps";
        public const string FeatureNfc = "android.hardware.nfc";
        public const string FeatureBluetooth = "android.hardware.bluetooth";

        static readonly PackageManager instance = new PackageManager();
        static ApplicationInfo appInfo;

        /// <summary>The phone's hardware features (the device may take some away).</summary>
        public static HashSet<string> Features { get; } = new HashSet<string>
        {
            FeatureCamera, FeatureCameraAny, FeatureCameraAutofocus, FeatureCameraFlash, FeatureCameraFront, FeatureFingerprint,
            FeatureMicrophone, FeatureTelephony, FeatureWifi, FeatureTouchscreen, FeatureLocation, FeatureLocationGps, FeatureBluetooth,
        };

        /// <summary>Other apps installed on the phone (package names).</summary>
        public static List<string> OtherPackages { get; } = new List<string> { "com.android.chrome", "com.google.android.gm", "com.google.android.apps.maps", "com.android.camera2" };

        internal static PackageManager Instance => instance;

        internal static ApplicationInfo AppInfo
        {
            get
            {
                if (appInfo == null)
                {
                    appInfo = new ApplicationInfo
                    {
                        PackageName = Host.PackageName,
                        Name = Components.ApplicationType == null ? null : Java.Lang.Class.FromType(Components.ApplicationType).Name,
                        DataDir = Host.DataDir,
                        SourceDir = Host.AppAssembly?.Location,
                        NonLocalizedLabel = AndroidStandIn.Res.Resolve("@string/app_name"),
                    };
                }
                return appInfo;
            }
        }

        public PackageInfo GetPackageInfo(string packageName, [GeneratedEnum] PackageInfoFlags flags)
        {
            if (packageName == Host.PackageName)
            {
                var info = new PackageInfo
                {
                    PackageName = Host.PackageName,
                    VersionName = Host.VersionName,
                    VersionCode = Host.VersionCode,
                    ApplicationInfo = AppInfo,
                    RequestedPermissions = AppManifest.Permissions.ToArray(),
                };
                string assembly = Host.AppAssembly?.Location;
                if (!string.IsNullOrEmpty(assembly) && File.Exists(assembly))
                {
                    info.FirstInstallTime = new DateTimeOffset(File.GetCreationTimeUtc(assembly)).ToUnixTimeMilliseconds();
                    info.LastUpdateTime = new DateTimeOffset(File.GetLastWriteTimeUtc(assembly)).ToUnixTimeMilliseconds();
                }
                if ((flags & PackageInfoFlags.Signatures) != 0)
                {
                    // the stand-in's own signing certificate: a fixed digest of the package name
                    byte[] digest = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(Host.PackageName));
                    info.Signatures.Add(new Signature(digest));
                }
                if ((flags & PackageInfoFlags.Activities) != 0)
                {
                    foreach (Type type in Components.Activities)
                    {
                        info.Activities.Add(new ActivityInfo(new ComponentName(Host.PackageName, Java.Lang.Class.FromType(type).Name)));
                    }
                }
                return info;
            }
            if (OtherPackages.Contains(packageName))
            {
                return new PackageInfo { PackageName = packageName, VersionName = "1.0", VersionCode = 1, ApplicationInfo = new ApplicationInfo { PackageName = packageName, Name = packageName, NonLocalizedLabel = packageName } };
            }
            throw new NameNotFoundException(packageName);
        }

        public IList<PackageInfo> GetInstalledPackages([GeneratedEnum] PackageInfoFlags flags)
        {
            var list = new List<PackageInfo> { GetPackageInfo(Host.PackageName, flags) };
            list.AddRange(OtherPackages.Select(p => GetPackageInfo(p, flags)));
            return list;
        }

        public string GetApplicationLabel(ApplicationInfo info)
        {
            return info?.NonLocalizedLabel ?? info?.PackageName;
        }

        public ApplicationInfo GetApplicationInfo(string packageName, [GeneratedEnum] PackageInfoFlags flags)
        {
            return GetPackageInfo(packageName, flags).ApplicationInfo;
        }

        public bool HasSystemFeature(string name)
        {
            lock (Features)
            {
                return Features.Contains(name);
            }
        }

        /// <summary>The activities answering an intent: the app's own (by its filters), or an outside app's.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, [GeneratedEnum] PackageInfoFlags flags)
        {
            var list = new List<ResolveInfo>();
            foreach (Type type in Components.QueryActivities(intent))
            {
                list.Add(new ResolveInfo { ActivityInfo = new ActivityInfo(new ComponentName(Host.PackageName, Java.Lang.Class.FromType(type).Name)), IsDefault = true });
            }
            if (list.Count == 0 && intent.Component == null && Components.OutsideAppHandles(intent))
            {
                list.Add(new ResolveInfo { ActivityInfo = new ActivityInfo(new ComponentName(Components.OutsidePackage, intent.Action)), IsDefault = true });
            }
            return list;
        }

        public ResolveInfo ResolveActivity(Intent intent, [GeneratedEnum] PackageInfoFlags flags)
        {
            return QueryIntentActivities(intent, flags).FirstOrDefault();
        }

        /// <summary>
        /// Only this app gets a launch intent here, so other listed packages give null. Android
        /// returns one for any installed package with a launcher activity and sets the new-task
        /// flag, which this stub leaves off.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName != Host.PackageName || Components.MainLauncher == null)
            {
                return null;
            }
            var intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryLauncher);
            intent.SetClassName(Host.PackageName, Java.Lang.Class.FromType(Components.MainLauncher).Name);
            return intent;
        }

        /// <summary>
        /// The package name is ignored and the check covers only this app's permissions. Android
        /// checks the named package.
        /// </summary>
        [return: GeneratedEnum]
        public Permission CheckPermission(string permName, string pkgName)
        {
            return Permissions.Check(permName);
        }

        public partial class NameNotFoundException : Android.Util.AndroidException
        {
            public NameNotFoundException()
            {
            }

            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Content
{
    /// <summary>Opens content and file URIs as files in the data folder.</summary>
    public partial class ContentResolver : Java.Lang.Object
    {
        readonly Context context;

        public ContentResolver(Context context)
        {
            this.context = context;
        }

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            return new FileStream(FileOf(uri), FileMode.Open, FileAccess.Read);
        }

        public Stream OpenOutputStream(Android.Net.Uri uri)
        {
            string path = FileOf(uri);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        public Android.OS.ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode)
        {
            string path = FileOf(uri);
            if (!mode.Contains("w") && !File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(path);
            }
            return new Android.OS.ParcelFileDescriptor(path, mode);
        }

        /// <summary>
        /// Only these extensions get a type and any other gives null. Android's FileProvider
        /// reports application/octet-stream for an unknown extension.
        /// </summary>
        public string GetType(Android.Net.Uri uri)
        {
            string extension = Path.GetExtension(FileOf(uri)).ToLowerInvariant();
            switch (extension)
            {
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".3gp": return "audio/3gpp";
                case ".pdf": return "application/pdf";
                default: return null;
            }
        }

        /// <summary>The file behind a file:// URI or a FileProvider content:// URI.</summary>
        public static string FileOf(Android.Net.Uri uri)
        {
            string text = uri?.ToString() ?? throw new ArgumentNullException(nameof(uri));
            string scheme = UriParts.Scheme(text);
            string path = UriParts.Path(text);
            if (scheme == "content")
            {
                return Android.Support.V4.Content.FileProvider.PathOf(UriParts.Host(text), path);
            }
            return path ?? text;
        }
    }

    public partial class ClipData : Java.Lang.Object
    {
        ClipData(string label, string text)
        {
            Label = label;
            Text = text;
        }

        public string Label { get; }

        public string Text { get; }

        /// <summary>
        /// Always one item, since this stub keeps only one text. Android's ClipData can hold
        /// several items.
        /// </summary>
        public int ItemCount => 1;

        public static ClipData NewPlainText(string label, string text)
        {
            return new ClipData(label, text);
        }

        public static ClipData NewPlainText(Java.Lang.ICharSequence label, Java.Lang.ICharSequence text)
        {
            return new ClipData(label?.ToString(), text?.ToString());
        }

        /// <summary>
        /// Gives the bare text. Android's ClipData returns a descriptive summary instead.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>The phone's clipboard (one for the whole phone).</summary>
    public partial class ClipboardManager : Java.Lang.Object
    {
        static ClipData clip;

        public ClipData PrimaryClip
        {
            get { return clip; }
            set
            {
                clip = value;
                Host.Record("clipboard: " + value?.Text);
            }
        }

        public bool HasPrimaryClip => clip != null;

        public string Text
        {
            get { return clip?.Text; }
            // The clip gets the label "text". Android's deprecated setText makes a plain-text clip
            // with a null label.
            set { PrimaryClip = ClipData.NewPlainText("text", value); }
        }
    }
}

namespace Android.OS
{
    /// <summary>An open file handed out by a ContentResolver.</summary>
    public partial class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(string path, string mode)
        {
            FilePath = path;
            Mode = mode;
        }

        public string FilePath { get; }

        public string Mode { get; }

        public Java.IO.FileDescriptor FileDescriptor => Java.IO.FileDescriptor.ForPath(FilePath);

        public long StatSize => File.Exists(FilePath) ? new FileInfo(FilePath).Length : -1;

        /// <summary>
        /// An empty body: nothing is held open, so there is nothing to release. Android closes the
        /// descriptor here.
        /// </summary>
        public void Close()
        {
        }
    }
}

namespace AndroidStandIn
{
    /// <summary>The platform's managers behind Context.GetSystemService.</summary>
    public static partial class SystemServices
    {
        static readonly Dictionary<string, Type> known = new Dictionary<string, Type>
        {
            { Context.ActivityService, typeof(Android.App.ActivityManager) },
            { Context.AlarmService, typeof(Android.App.AlarmManager) },
            { Context.NotificationService, typeof(Android.App.NotificationManager) },
            { Context.PowerService, typeof(Android.OS.PowerManager) },
            { Context.VibratorService, typeof(Android.OS.Vibrator) },
            { Context.ClipboardService, typeof(ClipboardManager) },
        };

        /// <summary>Managers other parts of the stand-in own: name → full type name, made by reflection with a (Context) or () constructor.</summary>
        static readonly Dictionary<string, string> others = new Dictionary<string, string>
        {
            { Context.AudioService, "Android.Media.AudioManager" },
            { Context.ConnectivityService, "Android.Net.ConnectivityManager" },
            { Context.InputMethodService, "Android.Views.InputMethods.InputMethodManager" },
            { Context.WindowService, "Android.Views.WindowManagerImpl" },
        };

        public static Java.Lang.Object Create(string name, Context context)
        {
            Type type;
            if (known.TryGetValue(name, out type))
            {
                return (Java.Lang.Object)Make(type, context);
            }
            string typeName;
            if (others.TryGetValue(name, out typeName))
            {
                type = typeof(Java.Lang.Object).Assembly.GetType(typeName);
                if (type != null)
                {
                    return (Java.Lang.Object)Make(type, context);
                }
            }
            return null;
        }

        public static T Make<T>(Context context)
        {
            return (T)Make(typeof(T), context);
        }

        static object Make(Type type, Context context)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            ConstructorInfo withContext = type.GetConstructor(flags, null, new[] { typeof(Context) }, null);
            if (withContext != null)
            {
                return withContext.Invoke(new object[] { context });
            }
            return Activator.CreateInstance(type, true);
        }

        /// <summary>
        /// An unlisted class falls back to its own class name. Android's getSystemServiceName gives
        /// null for a class it doesn't know.
        /// </summary>
        public static string NameOf(Java.Lang.Class serviceClass)
        {
            foreach (var pair in known)
            {
                if (pair.Value == serviceClass.Type)
                {
                    return pair.Key;
                }
            }
            foreach (var pair in others)
            {
                if (pair.Value == serviceClass.Type.FullName)
                {
                    return pair.Key;
                }
            }
            return serviceClass.Name;
        }
    }
}

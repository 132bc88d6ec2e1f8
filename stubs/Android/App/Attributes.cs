// Stands in for Xamarin.Android's manifest attributes ([Application], [Activity], [Service], [BroadcastReceiver], [IntentFilter], [MetaData]); the stand-in reads them instead of AndroidManifest.xml.
using System;
using Android.Content.PM;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public sealed partial class ApplicationAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool AllowBackup { get; set; }
        public bool Debuggable { get; set; }
        public bool LargeHeap { get; set; }
        public bool SupportsRtl { get; set; }
        public bool HardwareAccelerated { get; set; }
        public bool UsesCleartextTraffic { get; set; }
        public string NetworkSecurityConfig { get; set; }
        public Type BackupAgent { get; set; }
        public string Description { get; set; }
        public bool Persistent { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed partial class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; } = true;
        public bool NoHistory { get; set; }
        public bool ExcludeFromRecents { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public bool ClearTaskOnLaunch { get; set; }
        public bool FinishOnTaskLaunch { get; set; }
        public bool HardwareAccelerated { get; set; }
        public bool Immersive { get; set; }
        public bool ResizeableActivity { get; set; }
        public string Permission { get; set; }
        public string Process { get; set; }
        public string TaskAffinity { get; set; }
        public string Description { get; set; }
        public Type ParentActivity { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
        public ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public DocumentLaunchMode DocumentLaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed partial class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public bool IsolatedProcess { get; set; }
        public string Permission { get; set; }
        public string Process { get; set; }
        public bool DirectBootAware { get; set; }
        public ForegroundService ForegroundServiceType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed partial class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions ?? new string[0];
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPort { get; set; }
        public string DataPath { get; set; }
        public string DataPathPattern { get; set; }
        public string DataPathPrefix { get; set; }
        public string DataMimeType { get; set; }
        public string[] DataSchemes { get; set; }
        public string[] DataHosts { get; set; }
        public string[] DataPorts { get; set; }
        public string[] DataPaths { get; set; }
        public string[] DataPathPatterns { get; set; }
        public string[] DataPathPrefixes { get; set; }
        public string[] DataMimeTypes { get; set; }
        public bool AutoVerify { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public int Priority { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true, Inherited = false)]
    public sealed partial class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Value { get; set; }
        public string Resource { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true, Inherited = false)]
    public sealed partial class UsesPermissionAttribute : Attribute
    {
        public UsesPermissionAttribute()
        {
        }

        public UsesPermissionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public int MaxSdkVersion { get; set; }
    }

    /// <summary>
    /// This stub has only four types. Android also defines connectedDevice (16), mediaProjection
    /// (32), camera (64) and microphone (128).
    /// </summary>
    [Flags]
    public enum ForegroundService
    {
        TypeNone = 0,
        TypeDataSync = 1,
        TypeMediaPlayback = 2,
        TypePhoneCall = 4,
        TypeLocation = 8,
    }
}

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed partial class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Permission { get; set; }
        public string Process { get; set; }
        public bool DirectBootAware { get; set; }
        public string Description { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum DocumentLaunchMode
    {
        None = 0,
        IntoExisting = 1,
        Always = 2,
        Never = 3,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        SensorLandscape = 6,
        SensorPortrait = 7,
        ReverseLandscape = 8,
        ReversePortrait = 9,
        FullSensor = 10,
        UserLandscape = 11,
        UserPortrait = 12,
        FullUser = 13,
        Locked = 14,
    }

    /// <summary>
    /// Android's ColorMode change (0x4000) has no member here.
    /// </summary>
    [Flags]
    public enum ConfigChanges
    {
        Mcc = 0x1,
        Mnc = 0x2,
        Locale = 0x4,
        Touchscreen = 0x8,
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Navigation = 0x40,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
        LayoutDirection = 0x2000,
        FontScale = 0x40000000,
    }
}

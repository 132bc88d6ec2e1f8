// Stands in for Android.Manifest (permission names), Android.Provider (MediaStore, Settings), Android.Annotation.TargetApi, Android.Content.Res.ColorStateList, and the namespaces the app imports without using a type (Android.Database, Android.Opengl, Javax.Security.Auth).
using System;
using Android.Runtime;

namespace Android
{
    public sealed partial class Manifest
    {
        public sealed partial class Permission
        {
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string BindJobService = "android.permission.BIND_JOB_SERVICE";
            public const string Camera = "android.permission.CAMERA";
            public const string Internet = "android.permission.INTERNET";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string ReceiveBootCompleted = "android.permission.RECEIVE_BOOT_COMPLETED";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
            public const string Vibrate = "android.permission.VIBRATE";
            public const string WakeLock = "android.permission.WAKE_LOCK";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Provider
{
    public sealed partial class MediaStore : Java.Lang.Object
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }

    public sealed partial class Settings : Java.Lang.Object
    {
        public const string ActionIgnoreBatteryOptimizationSettings = "android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS";
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionAppNotificationSettings = "android.settings.APP_NOTIFICATION_SETTINGS";
        public const string ExtraAppPackage = "android.provider.extra.APP_PACKAGE";
        public const string ExtraChannelId = "android.provider.extra.CHANNEL_ID";
    }
}

namespace Android.Annotation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed partial class TargetApiAttribute : Attribute
    {
        public int Value { get; set; }
    }
}

namespace Android.Content.Res
{
    /// <summary>Colours per view state; the default colour is what a view in its plain state shows.</summary>
    public partial class ColorStateList : Java.Lang.Object
    {
        readonly int[][] states;
        readonly int[] colors;

        public ColorStateList(int[][] states, int[] colors)
        {
            this.states = states ?? new int[0][];
            this.colors = colors ?? new int[0];
        }

        public ColorStateList(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            states = new int[0][];
            colors = new int[0];
        }

        public static ColorStateList ValueOf(Android.Graphics.Color color)
        {
            return new ColorStateList(new[] { new int[0] }, new[] { color.ToArgb() });
        }

        /// <summary>The colour (state list) resource: a plain colour, or the items of a color/*.xml selector.</summary>
        public static ColorStateList FromResource(int id)
        {
            return new ColorStateList(new[] { new int[0] }, new[] { AndroidStandIn.Res.GetColor(id) });
        }

        public int DefaultColor
        {
            get
            {
                for (int i = 0; i < states.Length && i < colors.Length; i++)
                {
                    if (states[i].Length == 0)
                    {
                        return colors[i];
                    }
                }
                return colors.Length > 0 ? colors[0] : unchecked((int)0xFF000000);
            }
        }

        /// <summary>
        /// Here a list counts as stateful when it has more than one colour. Android instead checks
        /// whether the first item names any state, so a single colour tied to a state differs.
        /// </summary>
        public bool IsStateful
        {
            get { return colors.Length > 1; }
        }

        public int GetColorForState(int[] stateSet, int defaultColor)
        {
            for (int i = 0; i < states.Length && i < colors.Length; i++)
            {
                bool match = true;
                foreach (int s in states[i])
                {
                    bool wanted = s > 0;
                    bool has = stateSet != null && Array.IndexOf(stateSet, Math.Abs(s)) >= 0;
                    match &= wanted == has;
                }
                if (match)
                {
                    return colors[i];
                }
            }
            return defaultColor;
        }
    }
}

namespace Android.Database
{
    /// <summary>Makes the namespace exist (the app imports it without naming a type).</summary>
    internal static class DatabaseNamespace
    {
    }
}

namespace Android.Opengl
{
    /// <summary>Makes the namespace exist (the app imports it without naming a type).</summary>
    internal static class OpenglNamespace
    {
    }
}

namespace Javax.Security.Auth
{
    /// <summary>Makes the namespace exist (the app imports it without naming a type).</summary>
    internal static class AuthNamespace
    {
    }
}

// Stands in for the support-library helpers around activities and contexts (ContextCompat, ActivityCompat, NavUtils, FileProvider, FragmentCompat), Android.App.TaskStackBuilder and the fingerprint reader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidStandIn;

namespace Android.Support.V4.Content
{
    public partial class ContextCompat : Java.Lang.Object
    {
        [return: GeneratedEnum]
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            // The context is ignored and the answer comes from Permissions.Check, where the
            // support library asks the given context whether it holds the permission.
            return Permissions.Check(permission);
        }

        public static int GetColor(Context context, int id)
        {
            return Res.GetColor(id);
        }

        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id)
        {
            return context.Resources.GetDrawable(id);
        }

        public static Android.Content.Res.ColorStateList GetColorStateList(Context context, int id)
        {
            // Every state gets the one colour of id, whereas the support library loads a colour
            // state list resource, which can give each state its own colour.
            return Android.Content.Res.ColorStateList.ValueOf(new Android.Graphics.Color(Res.GetColor(id)));
        }

        public static void StartForegroundService(Context context, Intent intent)
        {
            context.StartForegroundService(intent);
        }

        public static bool StartActivities(Context context, Intent[] intents)
        {
            context.StartActivities(intents);
            return true;
        }

        public static Java.IO.File[] GetExternalFilesDirs(Context context, string type)
        {
            // Only the primary external directory is returned, whereas on Android the array holds
            // one entry per shared storage volume.
            return new[] { context.GetExternalFilesDir(type) };
        }
    }

    /// <summary>Hands out content:// URIs for files and maps them back (ContentResolver.FileOf).</summary>
    public partial class FileProvider : ContentProvider
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            string path = Path.GetFullPath(file.AbsolutePath);
            string root = Path.GetFullPath(Host.DataDir);
            string relative = path.StartsWith(root) ? path.Substring(root.Length).TrimStart('/') : "root" + path;
            string encoded = string.Join("/", relative.Split('/').Select(Uri.EscapeDataString));
            return Android.Net.Uri.Parse("content://" + authority + "/" + encoded);
        }

        internal static string PathOf(string authority, string path)
        {
            string relative = (path ?? "").TrimStart('/');
            if (relative.StartsWith("root/"))
            {
                return relative.Substring(4);
            }
            return Path.Combine(Host.DataDir, relative);
        }
    }
}

namespace Android.Content
{
    public abstract partial class ContentProvider : Java.Lang.Object
    {
        public Context Context => Host.Application;
    }
}

namespace Android.Support.V4.App
{
    public partial class ActivityCompat : Android.Support.V4.Content.ContextCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            activity.RequestPermissions(permissions, requestCode);
        }

        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission)
        {
            return activity.ShouldShowRequestPermissionRationale(permission);
        }

        public static void FinishAffinity(Activity activity)
        {
            activity.FinishAffinity();
        }

        public static void InvalidateOptionsMenu(Activity activity)
        {
            activity.InvalidateOptionsMenu();
        }

        public static void StartActivityForResult(Activity activity, Intent intent, int requestCode, Bundle options)
        {
            activity.StartActivityForResult(intent, requestCode);
        }
    }

    public sealed partial class NavUtils : Java.Lang.Object
    {
        public static Intent GetParentActivityIntent(Activity sourceActivity)
        {
            return sourceActivity.ParentActivityIntent;
        }

        public static string GetParentActivityName(Activity sourceActivity)
        {
            return sourceActivity.ParentActivityIntent?.Component?.ClassName;
        }

        public static void NavigateUpFromSameTask(Activity sourceActivity)
        {
            Intent up = GetParentActivityIntent(sourceActivity);
            if (up == null)
            {
                throw new ArgumentException("Activity " + sourceActivity.GetType().Name + " does not have a parent activity name specified.");
            }
            NavigateUpTo(sourceActivity, up);
        }

        public static void NavigateUpTo(Activity sourceActivity, Intent upIntent)
        {
            sourceActivity.NavigateUpTo(upIntent);
        }

        public static bool ShouldUpRecreateTask(Activity sourceActivity, Intent targetIntent)
        {
            return sourceActivity.ShouldUpRecreateTask(targetIntent);
        }
    }
}

namespace Android.App
{
    /// <summary>Builds a back stack of intents (the parents of an activity) and starts them in order.</summary>
    public partial class TaskStackBuilder : Java.Lang.Object
    {
        readonly Context context;
        readonly List<Intent> intents = new List<Intent>();

        TaskStackBuilder(Context context)
        {
            this.context = context;
        }

        public static TaskStackBuilder Create(Context context)
        {
            return new TaskStackBuilder(context);
        }

        public int IntentCount => intents.Count;

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            intents.Add(nextIntent);
            return this;
        }

        public TaskStackBuilder AddParentStack(Type sourceActivityClass)
        {
            var parents = new List<Intent>();
            Type parent = Components.ParentOf(sourceActivityClass);
            // This stops after 20 parents, whereas Android follows the parent chain until it ends.
            while (parent != null && parents.Count < 20)
            {
                parents.Insert(0, new Intent(context, parent));
                parent = Components.ParentOf(parent);
            }
            intents.InsertRange(intents.Count, parents);
            return this;
        }

        public TaskStackBuilder AddParentStack(Activity sourceActivity)
        {
            return AddParentStack(sourceActivity.GetType());
        }

        public TaskStackBuilder AddNextIntentWithParentStack(Intent nextIntent)
        {
            Type target = Components.ResolveActivity(nextIntent);
            if (target != null)
            {
                AddParentStack(target);
            }
            intents.Add(nextIntent);
            return this;
        }

        public Intent EditIntentAt(int index)
        {
            return intents[index];
        }

        /// <summary>Starts the stack afresh: the task is cleared and the intents started bottom first.</summary>
        public void StartActivities()
        {
            // An empty list does nothing here, whereas Android throws IllegalStateException. Each
            // intent is also started on its own, whereas Android passes the whole array to one
            // startActivities call and adds TaskOnHome to the first.
            for (int i = 0; i < intents.Count; i++)
            {
                var intent = new Intent(intents[i]);
                if (i == 0)
                {
                    intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                }
                context.StartActivity(intent);
            }
        }

        public PendingIntent GetPendingIntent(int requestCode, [GeneratedEnum] PendingIntentFlags flags)
        {
            // Only the last intent is wrapped, so the stack below it is lost and an empty builder
            // throws ArgumentOutOfRangeException. Android builds the pending intent from all of
            // them with getActivities and throws IllegalStateException when the list is empty.
            return PendingIntent.GetActivity(context, requestCode, intents[intents.Count - 1], flags);
        }
    }
}

namespace Android.Support.V13.App
{
    public partial class FragmentCompat : Java.Lang.Object
    {
        /// <summary>Asks for permissions for a framework fragment: granted, answered on the main queue to the fragment.</summary>
        public static void RequestPermissions(Android.App.Fragment fragment, string[] permissions, int requestCode)
        {
            Host.Record("permissions asked: " + string.Join(", ", permissions ?? new string[0]));
            Host.Post(() => fragment.OnRequestPermissionsResult(requestCode, permissions, Permissions.Answer(permissions)));
        }

        public static bool ShouldShowRequestPermissionRationale(Android.App.Fragment fragment, string permission)
        {
            // This is always false here, whereas the support library asks the framework, which can
            // answer true after the user has refused once.
            return false;
        }
    }
}

namespace Android.Hardware.Fingerprint
{
    public enum FingerprintState
    {
        AcquiredGood = 0,
        AcquiredPartial = 1,
        AcquiredInsufficient = 2,
        AcquiredImagerDirty = 3,
        AcquiredTooSlow = 4,
        AcquiredTooFast = 5,
        ErrorHwUnavailable = 1,
        ErrorUnableToProcess = 2,
        ErrorTimeout = 3,
        ErrorNoSpace = 4,
        ErrorCanceled = 5,
        ErrorLockout = 7,
        ErrorVendor = 8,
        ErrorLockoutPermanent = 9,
        ErrorUserCanceled = 10,
    }
}

namespace Android.Support.V4.Hardware.Fingerprint
{
    /// <summary>The phone's fingerprint reader: Authenticate waits for the device's answer (Host.Fingerprint).</summary>
    public sealed partial class FingerprintManagerCompat : Java.Lang.Object
    {
        static AuthenticationCallback pending;
        static CancellationSignal pendingCancel;

        /// <summary>Whether the phone has a reader and a finger enrolled (the device may change them).</summary>
        public static bool HardwareDetected { get; set; } = true;
        public static bool FingerprintsEnrolled { get; set; } = true;

        FingerprintManagerCompat()
        {
        }

        public static FingerprintManagerCompat From(Context context)
        {
            return new FingerprintManagerCompat();
        }

        public bool IsHardwareDetected => HardwareDetected;

        public bool HasEnrolledFingerprints => FingerprintsEnrolled;

        /// <summary>True while an authentication waits for a finger.</summary>
        public static bool IsListening => pending != null;

        public void Authenticate(CryptoObject crypto, int flags, CancellationSignal cancel, AuthenticationCallback callback, Handler handler)
        {
            pending = callback;
            pendingCancel = cancel;
            if (cancel != null)
            {
                cancel.OnCancel(() =>
                {
                    if (pending == callback)
                    {
                        pending = null;
                        Host.Post(() => callback.OnAuthenticationError((int)Android.Hardware.Fingerprint.FingerprintState.ErrorCanceled, new Java.Lang.String("Fingerprint operation canceled.")));
                    }
                });
            }
        }

        /// <summary>The device's finger: recognised → succeeded (the wait ends); not → failed (it keeps waiting, as Android does).</summary>
        internal static bool Answer(bool recognized)
        {
            AuthenticationCallback callback = pending;
            if (callback == null || (pendingCancel != null && pendingCancel.IsCanceled))
            {
                return false;
            }
            if (recognized)
            {
                pending = null;
                // Authenticate's crypto, flags and handler are all ignored, so the result carries
                // no CryptoObject, whereas Android returns the one passed in.
                callback.OnAuthenticationSucceeded(new AuthenticationResult(null));
            }
            else
            {
                callback.OnAuthenticationFailed();
            }
            return true;
        }

        public abstract partial class AuthenticationCallback : Java.Lang.Object
        {
            protected AuthenticationCallback()
            {
            }

            public virtual void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationHelp(int helpMsgId, Java.Lang.ICharSequence helpString)
            {
            }

            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }
        }

        public sealed partial class AuthenticationResult : Java.Lang.Object
        {
            public AuthenticationResult(CryptoObject crypto)
            {
                CryptoObject = crypto;
            }

            public CryptoObject CryptoObject { get; }
        }

        public partial class CryptoObject : Java.Lang.Object
        {
        }
    }
}

namespace Android.Support.V4.OS
{
    // The namespace the app imports; the cancellation signal it uses is the framework's (Android.OS).
    internal static partial class OperationCanceled
    {
    }
}

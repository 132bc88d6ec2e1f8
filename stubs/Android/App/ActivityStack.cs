// Stands in for Android's activity manager: starting activities (explicit, by intent filter, or in another app), launch modes and flags, the back stack, finishing, results and permission answers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace AndroidStandIn
{
    internal static partial class ActivityStack
    {
        static List<Activity> Stack => Host.Activities;

        static Activity Top
        {
            get
            {
                lock (Stack)
                {
                    return Stack.Count == 0 ? null : Stack[Stack.Count - 1];
                }
            }
        }

        static List<Activity> Snapshot()
        {
            lock (Stack)
            {
                return Stack.ToList();
            }
        }

        internal static void Callbacks(Action<Application.IActivityLifecycleCallbacks> call)
        {
            Application app = Host.Application;
            if (app == null)
            {
                return;
            }
            foreach (var callback in app.LifecycleCallbacks)
            {
                call(callback);
            }
        }

        /// <summary>Starts an activity as Android does: checks at once that someone answers (else ActivityNotFoundException), then launches on the main queue.</summary>
        internal static void Start(Context from, Activity source, Intent intent, int requestCode, object fragment)
        {
            if (intent == null)
            {
                throw new ArgumentNullException(nameof(intent));
            }
            intent = new Intent(intent);
            Type type = Components.ResolveActivity(intent);
            if (type == null)
            {
                bool outside = intent.Component == null ? Components.OutsideAppHandles(intent.ChooserTarget) : intent.Component.PackageName != Host.PackageName;
                if (!outside)
                {
                    throw new ActivityNotFoundException("No Activity found to handle " + intent);
                }
                // An intent that no activity of this app answers is only printed and recorded
                // here. A request for a result waits in PendingExternals, and nothing in this file
                // answers it. Android hands such an intent to the other app.
                StartOutside(source, intent, requestCode, fragment);
                return;
            }
            if (!typeof(Activity).IsAssignableFrom(type))
            {
                throw new ActivityNotFoundException("Unable to find explicit activity class " + type.FullName);
            }
            Host.Post(() => Launch(type, source, intent, requestCode));
        }

        static void StartOutside(Activity source, Intent intent, int requestCode, object fragment)
        {
            lock (Host.ExternalIntents)
            {
                Host.ExternalIntents.Add(intent);
            }
            Host.Print("[outside app] " + Describe(intent) + (requestCode >= 0 ? " (for result " + requestCode + ")" : ""));
            if (requestCode >= 0 && source != null)
            {
                lock (Host.PendingExternals)
                {
                    Host.PendingExternals.Add(new PendingExternal { Activity = source, Fragment = fragment, RequestCode = requestCode, Intent = intent.ChooserTarget });
                }
            }
        }

        static string Describe(Intent intent)
        {
            Intent target = intent.ChooserTarget;
            string text = target.ToString();
            string title = intent.GetStringExtra(Intent.ExtraTitle);
            if (target != intent && title != null)
            {
                text = "chooser \"" + title + "\": " + text;
            }
            return text;
        }

        static void Launch(Type type, Activity source, Intent intent, int requestCode)
        {
            ActivityFlags flags = intent.Flags;
            LaunchMode mode = Components.LaunchModeOf(type);
            List<Activity> stack = Snapshot().Where(a => !a.IsFinishing).ToList();
            Activity existing = stack.LastOrDefault(a => a.GetType() == type);
            Activity top = stack.LastOrDefault();

            // NewTask is heeded only together with ClearTask. The stub keeps a single stack, so
            // tasks and affinities play no part in a launch.
            if ((flags & ActivityFlags.ClearTask) != 0 && (flags & ActivityFlags.NewTask) != 0)
            {
                Activity created = Create(type, source, intent, requestCode);
                foreach (Activity old in stack)
                {
                    Destroy(old);
                }
                return;
            }
            // SingleInstance is handled like SingleTask on the one shared stack here. Android
            // keeps a singleInstance activity alone in its own task.
            if (existing != null && (mode == LaunchMode.SingleTask || mode == LaunchMode.SingleInstance || (flags & ActivityFlags.ClearTop) != 0))
            {
                bool reuse = mode != LaunchMode.Multiple || (flags & ActivityFlags.SingleTop) != 0;
                List<Activity> above = stack.Skip(stack.IndexOf(existing) + 1).ToList();
                if (reuse)
                {
                    BringToFront(existing, intent, above);
                    return;
                }
                Activity created = Create(type, source, intent, requestCode, above.Concat(new[] { existing }).ToList());
                return;
            }
            if (top != null && top.GetType() == type && (mode == LaunchMode.SingleTop || (flags & ActivityFlags.SingleTop) != 0))
            {
                BringToFront(top, intent, new List<Activity>());
                return;
            }
            if (existing != null && (flags & ActivityFlags.ReorderToFront) != 0)
            {
                BringToFront(existing, intent, new List<Activity>());
                return;
            }
            Create(type, source, intent, requestCode);
        }

        /// <summary>Makes a new activity on top: the old top pauses, the new one is created, started and resumed, then the old one stops (those in replace are destroyed).</summary>
        static Activity Create(Type type, Activity source, Intent intent, int requestCode, List<Activity> replace = null)
        {
            Activity previous = Top;
            if (previous != null && previous.State == ActivityState.Resumed)
            {
                previous.PerformPause();
            }
            var activity = (Activity)Components.Construct(type);
            activity.Attach(Host.Application);
            activity.Intent = intent;
            ActivityAttribute info = Components.ActivityInfoOf(type);
            if (info?.Theme != null)
            {
                activity.ThemeResId = Res.IdOf(info.Theme);
            }
            if (requestCode >= 0 && source != null)
            {
                activity.ResultTo = source;
                activity.RequestCode = requestCode;
            }
            lock (Stack)
            {
                Stack.Add(activity);
            }
            try
            {
                activity.PerformCreate(null);
                if (!activity.IsFinishing)
                {
                    activity.PerformStart();
                }
                if (!activity.IsFinishing)
                {
                    activity.PerformResume();
                }
            }
            finally
            {
                if (replace != null)
                {
                    foreach (Activity old in replace)
                    {
                        Destroy(old);
                    }
                }
                if (activity.IsFinishing)
                {
                    // finished in OnCreate/OnStart/OnResume: it leaves as any finishing top does (the one below is resumed)
                    Leave(activity);
                }
                if (previous != null && !previous.IsDestroyed && Top != previous)
                {
                    if (previous.State == ActivityState.Paused)
                    {
                        previous.PerformStop();
                    }
                    if (Components.ActivityInfoOf(previous.GetType())?.NoHistory == true || (previous.Intent != null && (previous.Intent.Flags & ActivityFlags.NoHistory) != 0))
                    {
                        previous.MarkFinishing();
                        Destroy(previous);
                    }
                }
            }
            return activity;
        }

        /// <summary>Brings an existing activity to the top with a new intent (launch modes, CLEAR_TOP, REORDER_TO_FRONT); those above it in clear are destroyed.</summary>
        static void BringToFront(Activity target, Intent intent, List<Activity> clear)
        {
            Activity previous = Top;
            if (previous == target)
            {
                if (target.State == ActivityState.Resumed)
                {
                    target.PerformPause();
                }
                target.PerformNewIntent(intent);
                ResumeAgain(target);
                return;
            }
            if (previous != null && previous.State == ActivityState.Resumed)
            {
                previous.PerformPause();
            }
            foreach (Activity old in clear)
            {
                old.MarkFinishing();
            }
            lock (Stack)
            {
                Stack.Remove(target);
                Stack.Add(target);
            }
            target.PerformNewIntent(intent);
            ResumeAgain(target);
            foreach (Activity old in clear.AsEnumerable().Reverse())
            {
                Destroy(old);
            }
            if (previous != null && !previous.IsDestroyed && previous.State == ActivityState.Paused)
            {
                previous.PerformStop();
            }
        }

        static void ResumeAgain(Activity activity)
        {
            if (activity.State == ActivityState.Stopped)
            {
                activity.PerformRestart();
                activity.PerformStart();
            }
            if (activity.State != ActivityState.Resumed && !activity.IsFinishing)
            {
                activity.PerformResume();
            }
        }

        /// <summary>Pauses, stops and destroys an activity and takes it off the stack (its result goes to whom it was started by).</summary>
        static void Destroy(Activity activity)
        {
            if (activity.IsDestroyed)
            {
                return;
            }
            if (activity.State == ActivityState.Resumed)
            {
                activity.PerformPause();
            }
            if (activity.State == ActivityState.Paused || activity.State == ActivityState.Started)
            {
                activity.PerformStop();
            }
            Remove(activity);
        }

        static void Remove(Activity activity)
        {
            lock (Stack)
            {
                Stack.Remove(activity);
            }
            if (!activity.IsDestroyed)
            {
                activity.PerformDestroy();
            }
            DeliverResult(activity);
        }

        static void DeliverResult(Activity activity)
        {
            Activity to = activity.ResultTo;
            if (to != null && !to.IsDestroyed && activity.RequestCode >= 0)
            {
                activity.ResultTo = null;
                to.DispatchActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            }
        }

        /// <summary>Finish(): on the main queue the activity leaves; the one below comes back (result first, then resume).</summary>
        internal static void Finish(Activity activity)
        {
            Host.Post(() => Leave(activity));
        }

        static void Leave(Activity activity)
        {
            bool wasTop;
            lock (Stack)
            {
                if (!Stack.Contains(activity))
                {
                    return;
                }
                wasTop = Stack[Stack.Count - 1] == activity;
            }
            if (!wasTop)
            {
                Destroy(activity);
                return;
            }
            if (activity.State == ActivityState.Resumed)
            {
                activity.PerformPause();
            }
            lock (Stack)
            {
                Stack.Remove(activity);
            }
            Activity below = Top;
            if (below != null)
            {
                if (below.State == ActivityState.Stopped)
                {
                    below.PerformRestart();
                    below.PerformStart();
                }
                if (activity.ResultTo == below)
                {
                    DeliverResult(activity);
                }
                if (below.State != ActivityState.Resumed && !below.IsFinishing)
                {
                    below.PerformResume();
                }
            }
            if (activity.State == ActivityState.Paused || activity.State == ActivityState.Started)
            {
                activity.PerformStop();
            }
            if (!activity.IsDestroyed)
            {
                activity.PerformDestroy();
            }
            DeliverResult(activity);
        }

        internal static void FinishAll()
        {
            foreach (Activity activity in Snapshot())
            {
                activity.MarkFinishing();
            }
            Host.Post(() =>
            {
                foreach (Activity activity in Snapshot().AsEnumerable().Reverse())
                {
                    Destroy(activity);
                }
            });
        }

        internal static void Recreate(Activity activity)
        {
            Host.Post(() =>
            {
                int index;
                lock (Stack)
                {
                    index = Stack.IndexOf(activity);
                }
                if (index < 0)
                {
                    return;
                }
                bool wasResumed = activity.State == ActivityState.Resumed;
                if (wasResumed)
                {
                    activity.PerformPause();
                }
                if (activity.State != ActivityState.Stopped)
                {
                    activity.PerformStop();
                }
                Bundle saved = activity.SavedState;
                activity.PerformDestroy();
                var fresh = (Activity)Components.Construct(activity.GetType());
                fresh.Attach(Host.Application);
                fresh.Intent = activity.Intent;
                fresh.ThemeResId = activity.ThemeResId;
                fresh.ResultTo = activity.ResultTo;
                fresh.RequestCode = activity.RequestCode;
                lock (Stack)
                {
                    Stack[index] = fresh;
                }
                fresh.PerformCreate(saved);
                fresh.PerformStart();
                if (wasResumed)
                {
                    fresh.PerformResume();
                }
                else
                {
                    fresh.PerformPause();
                    fresh.PerformStop();
                }
            });
        }

        internal static bool NavigateUpTo(Activity activity, Intent upIntent)
        {
            Type parent = Components.ResolveActivity(upIntent);
            bool inStack = parent != null && Snapshot().Any(a => a != activity && a.GetType() == parent && !a.IsFinishing);
            if (inStack)
            {
                var intent = new Intent(upIntent);
                intent.AddFlags(ActivityFlags.ClearTop);
                activity.MarkFinishing();
                Host.Post(() => Launch(parent, null, intent, -1));
                return true;
            }
            activity.Finish();
            if (parent != null)
            {
                Host.Post(() => Launch(parent, null, new Intent(upIntent), -1));
            }
            return false;
        }
    }

    /// <summary>Every permission is granted: requests are answered on the main queue with Granted.</summary>
    public static partial class Permissions
    {
        /// <summary>Permissions the device has refused (empty: all granted).</summary>
        public static HashSet<string> Denied { get; } = new HashSet<string>();

        public static Permission Check(string permission)
        {
            lock (Denied)
            {
                return Denied.Contains(permission) ? Permission.Denied : Permission.Granted;
            }
        }

        internal static Permission[] Answer(string[] permissions)
        {
            return (permissions ?? new string[0]).Select(Check).ToArray();
        }

        /// <summary>
        /// Requests are answered without any prompt, on the main queue. Each permission gets Denied
        /// if it is in Denied, and Granted otherwise. Android instead asks the user about those not
        /// yet granted.
        /// </summary>
        internal static void Request(Activity activity, string[] permissions, int requestCode)
        {
            Host.Record("permissions asked: " + string.Join(", ", permissions ?? new string[0]));
            Host.Post(() => activity.DispatchPermissionsResult(requestCode, permissions, Answer(permissions)));
        }
    }
}

namespace Android.Content
{
    public partial class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException()
        {
        }

        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }
}

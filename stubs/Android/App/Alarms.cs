// Stands in for Android.App.PendingIntent and AlarmManager: intents kept for later (notifications, alarms) and the alarms set, which the device fires.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using AndroidStandIn;

namespace Android.App
{
    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000,
        Mutable = 0x2000000,
    }

    /// <summary>What a PendingIntent does when sent.</summary>
    public enum PendingIntentKind
    {
        Activity,
        Broadcast,
        Service,
        ForegroundService,
    }

    public sealed partial class PendingIntent : Java.Lang.Object
    {
        static readonly List<PendingIntent> live = new List<PendingIntent>();

        PendingIntent(PendingIntentKind kind, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            Kind = kind;
            RequestCode = requestCode;
            Intent = intent;
            Flags = flags;
        }

        public PendingIntentKind Kind { get; }

        public int RequestCode { get; }

        /// <summary>The intent it sends (extras replaced by a later UpdateCurrent).</summary>
        public Intent Intent { get; private set; }

        public PendingIntentFlags Flags { get; private set; }

        public bool IsCanceled { get; private set; }

        public IntentSender IntentSender => new IntentSender(this);

        public string CreatorPackage => Host.PackageName;

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags)
        {
            return Get(PendingIntentKind.Activity, requestCode, intent, flags);
        }

        /// <summary>
        /// The options bundle is ignored here, while Android applies it when it starts the
        /// activity.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags, Android.OS.Bundle options)
        {
            return Get(PendingIntentKind.Activity, requestCode, intent, flags);
        }

        /// <summary>
        /// Only the last intent of the array is kept and sent, whereas Android starts the whole
        /// array as a back stack of activities.
        /// </summary>
        public static PendingIntent GetActivities(Context context, int requestCode, Intent[] intents, [GeneratedEnum] PendingIntentFlags flags)
        {
            return Get(PendingIntentKind.Activity, requestCode, intents[intents.Length - 1], flags);
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags)
        {
            return Get(PendingIntentKind.Broadcast, requestCode, intent, flags);
        }

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags)
        {
            return Get(PendingIntentKind.Service, requestCode, intent, flags);
        }

        public static PendingIntent GetForegroundService(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags)
        {
            return Get(PendingIntentKind.ForegroundService, requestCode, intent, flags);
        }

        /// <summary>Android's identity: the same kind, request code and filter-equal intent give the same PendingIntent.</summary>
        static PendingIntent Get(PendingIntentKind kind, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (live)
            {
                PendingIntent existing = live.FirstOrDefault(p => p.Kind == kind && p.RequestCode == requestCode && p.Intent.FilterEquals(intent));
                if (existing != null)
                {
                    if ((flags & PendingIntentFlags.CancelCurrent) != 0)
                    {
                        existing.Cancel();
                        existing = null;
                    }
                    else
                    {
                        if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                        {
                            existing.Intent = new Intent(intent);
                        }
                        return existing;
                    }
                }
                if ((flags & PendingIntentFlags.NoCreate) != 0)
                {
                    return null;
                }
                var created = new PendingIntent(kind, requestCode, new Intent(intent), flags);
                live.Add(created);
                return created;
            }
        }

        public void Cancel()
        {
            lock (live)
            {
                IsCanceled = true;
                live.Remove(this);
            }
        }

        /// <summary>Does what the intent was kept for: starts the activity or service, or sends the broadcast.</summary>
        public void Send()
        {
            Send(null);
        }

        /// <summary>
        /// Only the fill-in's extras are merged here, and the Immutable flag is not checked; in
        /// Android, a fill-in can also set an unset action, data, type or categories, and it is
        /// dropped for an immutable PendingIntent.
        /// </summary>
        public void Send(Intent fillIn)
        {
            if (IsCanceled)
            {
                throw new CanceledException();
            }
            var intent = new Intent(Intent);
            if (fillIn != null)
            {
                intent.PutExtras(fillIn);
            }
            if ((Flags & PendingIntentFlags.OneShot) != 0)
            {
                Cancel();
            }
            Context context = Host.Application;
            switch (Kind)
            {
                case PendingIntentKind.Activity:
                    intent.AddFlags(ActivityFlags.NewTask);
                    context.StartActivity(intent);
                    break;
                case PendingIntentKind.Broadcast:
                    context.SendBroadcast(intent);
                    break;
                // ForegroundService is started here with StartService, where Android calls
                // startForegroundService.
                default:
                    context.StartService(intent);
                    break;
            }
        }

        /// <summary>
        /// The code is dropped here; Android passes it to the target as the result code.
        /// </summary>
        public void Send(int code)
        {
            Send();
        }

        public override bool Equals(object obj)
        {
            return obj is PendingIntent other && (ReferenceEquals(this, other) || (other.Kind == Kind && other.RequestCode == RequestCode && other.Intent.FilterEquals(Intent)));
        }

        public override int GetHashCode()
        {
            return (int)Kind * 31 + RequestCode;
        }

        public override string ToString()
        {
            return "PendingIntent{" + Kind + " " + RequestCode + ": " + Intent + "}";
        }

        public partial class CanceledException : Java.Lang.Exception
        {
            public CanceledException()
            {
            }
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3,
    }

    /// <summary>Keeps the alarms set in Host.Alarms; the device fires them (Host.FireAlarm).</summary>
    public partial class AlarmManager : Java.Lang.Object
    {
        public const long IntervalFifteenMinutes = 900000L;
        public const long IntervalHalfHour = 1800000L;
        public const long IntervalHour = 3600000L;
        public const long IntervalHalfDay = 43200000L;
        public const long IntervalDay = 86400000L;

        void Add(AlarmType type, long triggerAtMillis, long interval, PendingIntent operation, string how, AlarmClockInfo clock = null)
        {
            if (operation == null)
            {
                throw new ArgumentNullException(nameof(operation));
            }
            lock (Host.Alarms)
            {
                Host.Alarms.RemoveAll(a => a.Operation.Equals(operation));
                Host.Alarms.Add(new AlarmEntry(type, triggerAtMillis, interval, operation, how, clock));
                Host.Alarms.Sort((a, b) => a.Time.CompareTo(b.Time));
            }
        }

        public void Set([GeneratedEnum] AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Add(type, triggerAtMillis, 0, operation, "set");
        }

        public void SetExact([GeneratedEnum] AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Add(type, triggerAtMillis, 0, operation, "exact");
        }

        public void SetExactAndAllowWhileIdle([GeneratedEnum] AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Add(type, triggerAtMillis, 0, operation, "exact-idle");
        }

        public void SetAndAllowWhileIdle([GeneratedEnum] AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Add(type, triggerAtMillis, 0, operation, "idle");
        }

        /// <summary>
        /// The window length is ignored, so the alarm is kept at the window start, whereas Android
        /// may deliver it at any time within the window.
        /// </summary>
        public void SetWindow([GeneratedEnum] AlarmType type, long windowStartMillis, long windowLengthMillis, PendingIntent operation)
        {
            Add(type, windowStartMillis, 0, operation, "window");
        }

        public void SetRepeating([GeneratedEnum] AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            Add(type, triggerAtMillis, intervalMillis, operation, "repeating");
        }

        /// <summary>
        /// Android may shift inexact repeating alarms so that it can batch them; here the first
        /// trigger time and the interval are kept exactly as given.
        /// </summary>
        public void SetInexactRepeating([GeneratedEnum] AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            Add(type, triggerAtMillis, intervalMillis, operation, "inexact-repeating");
        }

        public void SetAlarmClock(AlarmClockInfo info, PendingIntent operation)
        {
            Add(AlarmType.RtcWakeup, info.TriggerTime, 0, operation, "alarm-clock", info);
        }

        public void Cancel(PendingIntent operation)
        {
            if (operation == null)
            {
                return;
            }
            lock (Host.Alarms)
            {
                Host.Alarms.RemoveAll(a => a.Operation.Equals(operation));
            }
        }

        public AlarmClockInfo NextAlarmClock
        {
            get
            {
                lock (Host.Alarms)
                {
                    return Host.Alarms.Where(a => a.ClockInfo != null).OrderBy(a => a.Time).Select(a => a.ClockInfo).FirstOrDefault();
                }
            }
        }

        public sealed partial class AlarmClockInfo : Java.Lang.Object
        {
            public AlarmClockInfo(long triggerTime, PendingIntent showIntent)
            {
                TriggerTime = triggerTime;
                ShowIntent = showIntent;
            }

            public long TriggerTime { get; }

            public PendingIntent ShowIntent { get; }
        }
    }
}

namespace AndroidStandIn
{
    /// <summary>An alarm set with AlarmManager.</summary>
    public partial class AlarmEntry
    {
        internal AlarmEntry(Android.App.AlarmType type, long triggerAtMillis, long interval, Android.App.PendingIntent operation, string how, Android.App.AlarmManager.AlarmClockInfo clock)
        {
            Type = type;
            TriggerAtMillis = triggerAtMillis;
            IntervalMs = interval;
            Operation = operation;
            How = how;
            ClockInfo = clock;
        }

        public Android.App.AlarmType Type { get; }

        /// <summary>Epoch milliseconds (RTC types) or host uptime milliseconds (elapsed-realtime types).</summary>
        public long TriggerAtMillis { get; internal set; }

        public long IntervalMs { get; }

        public Android.App.PendingIntent Operation { get; }

        /// <summary>"set", "exact", "exact-idle", "repeating", "alarm-clock"...</summary>
        public string How { get; }

        public Android.App.AlarmManager.AlarmClockInfo ClockInfo { get; }

        /// <summary>When it goes off, local time.</summary>
        public DateTime Time
        {
            get
            {
                if (Type == Android.App.AlarmType.Rtc || Type == Android.App.AlarmType.RtcWakeup)
                {
                    return DateTimeOffset.FromUnixTimeMilliseconds(TriggerAtMillis).LocalDateTime;
                }
                return DateTime.Now.AddMilliseconds(TriggerAtMillis - Host.Uptime);
            }
        }

        public override string ToString()
        {
            return Time.ToString("yyyy-MM-dd HH:mm:ss") + " " + How + (IntervalMs > 0 ? " every " + IntervalMs / 60000 + " min" : "") + " -> " + Operation;
        }
    }
}

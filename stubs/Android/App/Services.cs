// Stands in for Android's services and broadcasts: Service, IntentService, JobIntentService, BroadcastReceiver, WakefulBroadcastReceiver, LocalBroadcastManager, PendingIntent and AlarmManager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.App;
using Android.Runtime;
using AndroidStandIn;

namespace Android.App
{
    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3,
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    [Flags]
    public enum StopForegroundFlags
    {
        Remove = 1,
        Detach = 2,
    }

    [Register("android/app/Service")]
    public abstract partial class Service : ContextWrapper
    {
        protected Service()
        {
        }

        protected Service(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Application Application => Host.Application;

        /// <summary>The id of the notification shown by StartForeground (0 when not in the foreground).</summary>
        public int ForegroundId { get; private set; }

        public bool IsDestroyed { get; internal set; }

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual bool OnUnbind(Intent intent)
        {
            return false;
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnTaskRemoved(Intent rootIntent)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            ForegroundId = id;
            NotificationManager.Post(null, id, notification, true);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && ForegroundId != 0)
            {
                NotificationManager.Remove(null, ForegroundId);
            }
            ForegroundId = 0;
        }

        public void StopForeground([GeneratedEnum] StopForegroundFlags flags)
        {
            StopForeground((flags & StopForegroundFlags.Remove) != 0);
        }

        public void StopSelf()
        {
            ServiceRunner.StopInstance(this);
        }

        /// <summary>
        /// The startId is ignored and the service always stops, whereas Android stops it only when
        /// startId is the most recent start id.
        /// </summary>
        public void StopSelf(int startId)
        {
            ServiceRunner.StopInstance(this);
        }

        /// <summary>
        /// Always returns true after stopping, whereas Android returns false, and leaves the
        /// service running, when startId is not the most recent one.
        /// </summary>
        public bool StopSelfResult(int startId)
        {
            ServiceRunner.StopInstance(this);
            return true;
        }
    }

    /// <summary>Handles each started intent on its own worker thread, one at a time, then stops itself.</summary>
    public abstract partial class IntentService : Service
    {
        readonly Queue<Intent> pending = new Queue<Intent>();
        bool working;

        protected IntentService()
        {
        }

        protected IntentService(string name)
        {
            Name = name;
        }

        protected IntentService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Name { get; }

        /// <summary>
        /// Empty: OnStartCommand always returns NotSticky, whereas Android's IntentService returns
        /// RedeliverIntent after this is called with true.
        /// </summary>
        public void SetIntentRedelivery(bool enabled)
        {
        }

        protected abstract void OnHandleIntent(Intent intent);

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            lock (pending)
            {
                pending.Enqueue(intent);
                if (working)
                {
                    return StartCommandResult.NotSticky;
                }
                working = true;
            }
            Host.RunWorker("IntentService[" + (Name ?? GetType().Name) + "]", Work);
            return StartCommandResult.NotSticky;
        }

        void Work()
        {
            while (true)
            {
                Intent intent;
                lock (pending)
                {
                    if (pending.Count == 0)
                    {
                        working = false;
                        break;
                    }
                    intent = pending.Dequeue();
                }
                try
                {
                    OnHandleIntent(intent);
                }
                catch (Exception ex)
                {
                    Host.ReportCrash(GetType().Name, ex);
                }
            }
            Host.Post(() =>
            {
                lock (pending)
                {
                    if (working || pending.Count > 0)
                    {
                        return;
                    }
                }
                StopSelf();
            });
        }
    }
}

namespace Android.Content
{
    public abstract partial class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver()
        {
        }

        protected BroadcastReceiver(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract void OnReceive(Context context, Intent intent);

        public int ResultCode { get; set; }

        public string ResultData { get; set; }

        /// <summary>
        /// Fixed at false, whereas Android reports whether the broadcast being handled is ordered.
        /// </summary>
        public bool IsOrderedBroadcast => false;

        public PendingResult GoAsync()
        {
            return new PendingResult();
        }

        public partial class PendingResult : Java.Lang.Object
        {
            /// <summary>
            /// Does nothing here; on Android it completes the broadcast that GoAsync left pending.
            /// </summary>
            public void Finish()
            {
            }
        }
    }

    public enum FileCreationMode
    {
        Private = 0,
        WorldReadable = 1,
        WorldWriteable = 2,
        Append = 32768,
        MultiProcess = 4,
        EnableWriteAheadLogging = 8,
    }
}

namespace Android.Support.V4.Content
{
    /// <summary>A receiver that starts a service holding a wake lock (the stand-in never sleeps: it just starts it).</summary>
    public abstract partial class WakefulBroadcastReceiver : BroadcastReceiver
    {
        protected WakefulBroadcastReceiver()
        {
        }

        public static ComponentName StartWakefulService(Context context, Intent intent)
        {
            return context.StartService(intent);
        }

        /// <summary>
        /// Always returns true, whereas Android returns false for an intent that carries no wake
        /// lock from StartWakefulService.
        /// </summary>
        public static bool CompleteWakefulIntent(Intent intent)
        {
            return true;
        }
    }

    /// <summary>In-process broadcasts to receivers registered here.</summary>
    public sealed partial class LocalBroadcastManager : Java.Lang.Object
    {
        static readonly LocalBroadcastManager instance = new LocalBroadcastManager();

        public static LocalBroadcastManager GetInstance(Context context)
        {
            return instance;
        }

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Broadcasts.Register(receiver, filter, true);
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            Broadcasts.Unregister(receiver, true);
        }

        public bool SendBroadcast(Intent intent)
        {
            return Broadcasts.SendLocal(intent);
        }

        public void SendBroadcastSync(Intent intent)
        {
            Host.Run(() =>
            {
                foreach (RegisteredReceiver r in Broadcasts.Matching(intent, true))
                {
                    r.Receiver.OnReceive(Host.Application, intent);
                }
            });
        }
    }
}

namespace Android.Support.V4.App
{
    /// <summary>Queued work run on a worker thread (OnHandleWork), one item after another, per service class.</summary>
    public abstract partial class JobIntentService : Android.App.Service
    {
        readonly Queue<Intent> pending = new Queue<Intent>();
        bool working;

        protected JobIntentService()
        {
        }

        protected JobIntentService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public bool IsStopped { get; private set; }

        /// <summary>
        /// The jobId is ignored by all three overloads, whereas Android uses it to identify the job
        /// the work is scheduled under.
        /// </summary>
        public static void EnqueueWork(Context context, Java.Lang.Class cls, int jobId, Intent work)
        {
            Enqueue(context, cls.Type, work);
        }

        public static void EnqueueWork(Context context, Type cls, int jobId, Intent work)
        {
            Enqueue(context, cls, work);
        }

        public static void EnqueueWork(Context context, ComponentName component, int jobId, Intent work)
        {
            Type type = component.Resolve();
            if (type == null)
            {
                throw new ArgumentException("No JobIntentService " + component.ClassName);
            }
            Enqueue(context, type, work);
        }

        static void Enqueue(Context context, Type type, Intent work)
        {
            if (work == null)
            {
                throw new ArgumentNullException(nameof(work), "work must not be null");
            }
            if (!typeof(JobIntentService).IsAssignableFrom(type))
            {
                throw new ArgumentException(type.FullName + " is not a JobIntentService");
            }
            work = new Intent(work);
            ServiceRunner.Run(type, service => ((JobIntentService)service).Add(work));
        }

        void Add(Intent work)
        {
            lock (pending)
            {
                pending.Enqueue(work);
                if (working)
                {
                    return;
                }
                working = true;
            }
            Host.RunWorker("JobIntentService[" + GetType().Name + "]", Work);
        }

        void Work()
        {
            while (true)
            {
                Intent intent;
                lock (pending)
                {
                    if (pending.Count == 0)
                    {
                        working = false;
                        break;
                    }
                    intent = pending.Dequeue();
                }
                try
                {
                    OnHandleWork(intent);
                }
                catch (Exception ex)
                {
                    Host.ReportCrash(GetType().Name, ex);
                }
            }
            Host.Post(() =>
            {
                lock (pending)
                {
                    if (working || pending.Count > 0)
                    {
                        return;
                    }
                }
                StopSelf();
            });
        }

        protected abstract void OnHandleWork(Intent intent);

        public virtual bool OnStopCurrentWork()
        {
            return true;
        }

        /// <summary>
        /// Empty: the flag has no effect here, whereas Android uses it to decide whether running
        /// work is interrupted when the job is stopped.
        /// </summary>
        public void SetInterruptIfStopped(bool interruptIfStopped)
        {
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            if (intent != null)
            {
                Add(intent);
            }
            return StartCommandResult.NotSticky;
        }
    }
}

namespace AndroidStandIn
{
    /// <summary>Starts and stops the app's services on the main thread.</summary>
    internal static partial class ServiceRunner
    {
        static int startId;

        internal static ComponentName Start(Context from, Intent intent)
        {
            Type type = Components.ResolveService(intent);
            if (type == null || !typeof(Android.App.Service).IsAssignableFrom(type))
            {
                Host.Print("[no service] " + intent);
                return null;
            }
            var copy = new Intent(intent);
            Run(type, service => service.OnStartCommand(copy, 0, System.Threading.Interlocked.Increment(ref startId)));
            return new ComponentName(Host.PackageName, Java.Lang.Class.FromType(type).Name);
        }

        /// <summary>On the main queue: the running instance of the class (made and OnCreated when none), then the action.</summary>
        internal static void Run(Type type, Action<Android.App.Service> action)
        {
            Host.Post(() =>
            {
                Android.App.Service service;
                lock (Host.Services)
                {
                    service = Host.Services.FirstOrDefault(s => s.GetType() == type);
                }
                if (service == null)
                {
                    service = (Android.App.Service)Components.Construct(type);
                    service.Attach(Host.Application);
                    lock (Host.Services)
                    {
                        Host.Services.Add(service);
                    }
                    service.OnCreate();
                }
                action(service);
            });
        }

        internal static bool Stop(Intent intent)
        {
            Type type = Components.ResolveService(intent);
            Android.App.Service service;
            lock (Host.Services)
            {
                service = Host.Services.FirstOrDefault(s => s.GetType() == type);
            }
            if (service == null)
            {
                return false;
            }
            StopInstance(service);
            return true;
        }

        internal static void StopInstance(Android.App.Service service)
        {
            Host.Post(() =>
            {
                bool removed;
                lock (Host.Services)
                {
                    removed = Host.Services.Remove(service);
                }
                if (removed && !service.IsDestroyed)
                {
                    service.IsDestroyed = true;
                    service.OnDestroy();
                }
            });
        }
    }

    /// <summary>Delivers broadcasts to the manifest receivers ([BroadcastReceiver] classes) and the registered ones.</summary>
    internal static partial class Broadcasts
    {
        internal static void Send(Context from, Intent intent)
        {
            var copy = new Intent(intent);
            Host.Post(() => Deliver(copy));
        }

        internal static void Deliver(Intent intent)
        {
            List<Type> receivers = Components.ResolveReceivers(intent);
            foreach (Type type in receivers)
            {
                var receiver = (BroadcastReceiver)Components.Construct(type);
                receiver.OnReceive(Host.Application, intent);
            }
            if (intent.Component == null)
            {
                foreach (RegisteredReceiver r in Matching(intent, false))
                {
                    r.Receiver.OnReceive(Host.Application, intent);
                }
            }
            if (receivers.Count == 0 && intent.Component == null && Matching(intent, false).Count == 0)
            {
                Host.Record("broadcast nobody received: " + intent);
            }
        }

        internal static bool SendLocal(Intent intent)
        {
            List<RegisteredReceiver> targets = Matching(intent, true);
            if (targets.Count == 0)
            {
                return false;
            }
            var copy = new Intent(intent);
            Host.Post(() =>
            {
                foreach (RegisteredReceiver r in targets)
                {
                    r.Receiver.OnReceive(Host.Application, copy);
                }
            });
            return true;
        }

        internal static List<RegisteredReceiver> Matching(Intent intent, bool local)
        {
            lock (Host.RegisteredReceivers)
            {
                return Host.RegisteredReceivers.Where(r => r.Local == local && r.Filter != null && r.Filter.Matches(intent)).ToList();
            }
        }

        internal static void Register(BroadcastReceiver receiver, IntentFilter filter, bool local)
        {
            lock (Host.RegisteredReceivers)
            {
                Host.RegisteredReceivers.Add(new RegisteredReceiver { Receiver = receiver, Filter = filter, Local = local });
            }
        }

        internal static void Unregister(BroadcastReceiver receiver, bool local)
        {
            lock (Host.RegisteredReceivers)
            {
                Host.RegisteredReceivers.RemoveAll(r => r.Receiver == receiver && r.Local == local);
            }
        }
    }
}

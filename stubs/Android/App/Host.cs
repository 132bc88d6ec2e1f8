// Stands in for the Android system process around the app: main looper, application, activity back stack and what the phone keeps (dialogs, toasts, notifications, alarms, outside apps).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;

namespace AndroidStandIn
{
    /// <summary>The runtime the device drives. Lists are changed on the main thread; read them there (Host.Run) or after WaitIdle.</summary>
    public static partial class Host
    {
        static readonly MainQueue queue = new MainQueue();
        static int workers;
        static readonly object workerGate = new object();

        public static Assembly AppAssembly { get; private set; }
        public static string AppDir { get; private set; }
        public static string AssetsDir { get; set; }
        public static string ResourcesDir { get; set; }
        public static string DataDir { get; private set; }
        public static string PackageName { get; set; } = "nl.gartaNia.selmeTia";
        public static string VersionName { get; set; } = "1.0";
        public static int VersionCode { get; set; } = 1;
        public static Application Application { get; private set; }

        /// <summary>The back stack: the top (visible) activity last.</summary>
        public static List<Activity> Activities { get; } = new List<Activity>();
        /// <summary>Dialogs shown and not dismissed, the top last.</summary>
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();
        public static List<string> Toasts { get; } = new List<string>();
        public static List<string> Snackbars { get; } = new List<string>();
        public static List<PostedNotification> Notifications { get; } = new List<PostedNotification>();
        public static Dictionary<string, NotificationChannel> NotificationChannels { get; } = new Dictionary<string, NotificationChannel>();
        public static List<AlarmEntry> Alarms { get; } = new List<AlarmEntry>();
        /// <summary>Intents the app sent to other apps (browser, camera, share, dialer...).</summary>
        public static List<Intent> ExternalIntents { get; } = new List<Intent>();
        /// <summary>Outside activities started for a result, waiting for AnswerExternal.</summary>
        public static List<PendingExternal> PendingExternals { get; } = new List<PendingExternal>();
        /// <summary>Broadcast receivers registered at run time (RegisterReceiver, LocalBroadcastManager).</summary>
        public static List<RegisteredReceiver> RegisteredReceivers { get; } = new List<RegisteredReceiver>();
        /// <summary>Services started and not stopped.</summary>
        public static List<Service> Services { get; } = new List<Service>();
        /// <summary>Unhandled exceptions on the main thread or a worker (the app would have crashed).</summary>
        public static List<Exception> Crashes { get; } = new List<Exception>();
        /// <summary>Things the app asked for that a phone only shows or does (vibrate, wake locks, clipboard, sounds...).</summary>
        public static List<string> Log { get; } = new List<string>();
        /// <summary>Where Host prints what goes to outside apps and crashes; null is silent.</summary>
        public static TextWriter Out { get; set; } = Console.Error;

        public static bool IsStarted => Application != null;

        public static bool IsMainThread => Thread.CurrentThread == queue.Thread;

        public static Thread MainThread => queue.Thread;

        internal static MainQueue Queue => queue;

        /// <summary>Milliseconds since the host started (the clock of PostDelayed and the alarms' SystemClock).</summary>
        public static long Uptime => queue.Now;

        /// <summary>Starts the main looper, loads the resources, makes the [Application] class and OnCreates it.</summary>
        public static void Start(Assembly app, string appDir, string dataDir)
        {
            AppAssembly = app;
            AppDir = Path.GetFullPath(appDir);
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            if (AssetsDir == null)
            {
                AssetsDir = Path.Combine(AppDir, "Assets");
            }
            if (ResourcesDir == null)
            {
                ResourcesDir = Path.Combine(AppDir, "Resources");
            }
            AppManifest.Load(Path.Combine(AppDir, "Properties", "AndroidManifest.xml"));
            Components.Load(app);
            poolWorkBefore = PoolWork();
            ListenToRequests();
            // the app's threads, and the work they start, carry the mark by which the app's own requests are known
            ofThisApp.Value = true;
            queue.Start();
            ofThisApp.Value = false;
            Run(() =>
            {
                Res.Load(app, ResourcesDir);
                Type appType = Components.ApplicationType;
                Application application;
                if (appType != null)
                {
                    application = (Application)Components.Construct(appType);
                }
                else
                {
                    application = new Application();
                }
                Application = application;
                application.AttachToHost();
                application.OnCreate();
            });
        }

        /// <summary>Starts the activity marked MainLauncher (or the one named) as a launcher would.</summary>
        public static void Launch(Type activity = null)
        {
            Run(() =>
            {
                Type type = activity ?? Components.MainLauncher;
                if (type == null)
                {
                    throw new InvalidOperationException("no MainLauncher activity");
                }
                var intent = new Intent(Application, type);
                intent.SetAction(Intent.ActionMain);
                intent.AddCategory(Intent.CategoryLauncher);
                intent.AddFlags(ActivityFlags.NewTask);
                ActivityStack.Start(Application, null, intent, -1, null);
            });
        }

        /// <summary>Ends the app's process, as Android does to an app in the background: its main thread stops and nothing posted to it runs any more.</summary>
        public static void Stop()
        {
            queue.Stop();
        }

        /// <summary>Opens a URI as another app would (a tapped link): ACTION_VIEW matched against the app's intent filters.</summary>
        public static void OpenUri(string uri)
        {
            Run(() =>
            {
                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri));
                intent.AddFlags(ActivityFlags.NewTask);
                ActivityStack.Start(Application, null, intent, -1, null);
            });
        }

        /// <summary>Starts any intent from outside the app (e.g. a notification's content intent).</summary>
        public static void StartActivity(Intent intent)
        {
            Run(() => ActivityStack.Start(Application, null, intent, -1, null));
        }

        public static void Post(Action action)
        {
            queue.Post(action);
        }

        public static void PostDelayed(Action action, long ms)
        {
            queue.Post(action, ms);
        }

        internal static void PostDelayed(Action action, long ms, object token)
        {
            queue.Post(action, ms, token);
        }

        internal static void RemoveCallbacks(Action action, object token)
        {
            queue.Remove(action, token);
        }

        internal static void RemoveToken(object token)
        {
            queue.RemoveToken(token);
        }

        /// <summary>Runs the action on the main thread and waits for it; exceptions come back to the caller.</summary>
        public static void Run(Action action)
        {
            if (IsMainThread || queue.Thread == null)
            {
                action();
                return;
            }
            if (queue.IsStopped)
            {
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                queue.Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
            {
                // An exception on the main thread comes back to the caller here, where on Android
                // it would crash the app.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public static T Run<T>(Func<T> func)
        {
            T result = default(T);
            Run(() => { result = func(); });
            return result;
        }

        /// <summary>
        /// Waits until the main queue has nothing due within a second, no worker runs, no HTTP request of the app is in
        /// flight (the quiet windows below count from its answer), the async void work begun on
        /// the main thread has finished (or, when some waits on something that never comes, such as a dialog answer, the
        /// queue has been quiet for AsyncQuietMs), and the thread pool runs no more than before the app started (the app's
        /// Task.Run work, such as connecting the databases at start, is done; or the queue has been quiet for PoolQuietMs).
        /// </summary>
        public static void WaitIdle()
        {
            WaitIdle(60000);
        }

        /// <summary>How long the queue must be quiet before unfinished async void work no longer counts as busy.</summary>
        public static int AsyncQuietMs { get; set; } = 5000;

        /// <summary>How long the queue must be quiet before thread-pool work still running no longer counts as busy.</summary>
        public static int PoolQuietMs { get; set; } = 10000;

        /// <summary>As WaitIdle(); false when still busy after timeoutMs.</summary>
        public static bool WaitIdle(int timeoutMs)
        {
            if (IsMainThread)
            {
                return false;
            }
            var watch = System.Diagnostics.Stopwatch.StartNew();
            int quiet = 0;
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                bool idle = queue.IsIdle(1000, false) && Workers == 0 && requests.IsEmpty
                    && (queue.PendingAsyncOperations <= 0 || queue.Now - queue.LastActivity > AsyncQuietMs)
                    && (PoolWork() <= poolWorkBefore || queue.Now - queue.LastActivity > PoolQuietMs);
                if (idle)
                {
                    // idle a few times in a row, a little apart, so a continuation about to be posted from the thread pool is seen
                    quiet++;
                    if (quiet >= 3)
                    {
                        return true;
                    }
                    Thread.Sleep(15);
                }
                else
                {
                    quiet = 0;
                    queue.WaitForChange(20);
                }
            }
            return false;
        }

        static readonly AsyncLocal<bool> ofThisApp = new AsyncLocal<bool>();
        // The app's HTTP requests in flight: a user waits for their answers, however quiet the phone is meanwhile.
        static readonly System.Collections.Concurrent.ConcurrentDictionary<System.Diagnostics.Activity, bool> requests =
            new System.Collections.Concurrent.ConcurrentDictionary<System.Diagnostics.Activity, bool>();

        static void ListenToRequests()
        {
            System.Diagnostics.ActivitySource.AddActivityListener(new System.Diagnostics.ActivityListener
            {
                ShouldListenTo = source => source.Name == "System.Net.Http",
                Sample = (ref System.Diagnostics.ActivityCreationOptions<System.Diagnostics.ActivityContext> options) =>
                    ofThisApp.Value ? System.Diagnostics.ActivitySamplingResult.AllData : System.Diagnostics.ActivitySamplingResult.None,
                ActivityStarted = request =>
                {
                    if (ofThisApp.Value)
                    {
                        requests[request] = true;
                    }
                },
                ActivityStopped = request =>
                {
                    if (requests.TryRemove(request, out _))
                    {
                        queue.Touch();
                    }
                },
            });
        }

        // Thread-pool work of the process before the app started (a test runner's own): not the app's.
        static int poolWorkBefore;

        // Work items the thread pool runs or has queued, the waiting caller's own not counted.
        static int PoolWork()
        {
            ThreadPool.GetMaxThreads(out int max, out _);
            ThreadPool.GetAvailableThreads(out int available, out _);
            int running = max - available - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
            return Math.Max(running, 0) + (int)ThreadPool.PendingWorkItemCount;
        }

        public static int Workers
        {
            get
            {
                lock (workerGate)
                {
                    return workers;
                }
            }
        }

        /// <summary>Runs work on a worker thread (IntentService, JobIntentService); WaitIdle waits for it.</summary>
        public static void RunWorker(string name, Action work)
        {
            lock (workerGate)
            {
                workers++;
            }
            // Each call gets its own thread, so works can run side by side. Android's
            // IntentService runs its intents one at a time on one worker thread.
            var thread = new Thread(() =>
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    // The exception is recorded and only this thread ends; on Android it would end
                    // the whole process.
                    ReportCrash(name, ex);
                }
                finally
                {
                    lock (workerGate)
                    {
                        workers--;
                    }
                    queue.Pulse();
                }
            });
            thread.IsBackground = true;
            thread.Name = name;
            thread.Start();
        }

        public static void ReportCrash(string where, Exception ex)
        {
            lock (Crashes)
            {
                Crashes.Add(ex);
            }
            Out?.WriteLine("[crash on " + where + "] " + ex);
        }

        internal static void Record(string what)
        {
            lock (Log)
            {
                Log.Add(what);
            }
        }

        internal static void Print(string line)
        {
            Out?.WriteLine(line);
        }

        /// <summary>The activity on top of the back stack (null when none).</summary>
        public static Activity TopActivity
        {
            get
            {
                lock (Activities)
                {
                    return Activities.Count == 0 ? null : Activities[Activities.Count - 1];
                }
            }
        }

        /// <summary>The dialog on top (null when none).</summary>
        public static Dialog TopDialog
        {
            get
            {
                lock (Dialogs)
                {
                    return Dialogs.Count == 0 ? null : Dialogs[Dialogs.Count - 1];
                }
            }
        }

        /// <summary>The device's back key: cancels the top cancelable dialog, else the top activity's OnBackPressed.</summary>
        public static void Back()
        {
            Run(() =>
            {
                Dialog dialog = TopDialog;
                if (dialog != null)
                {
                    if (dialog.IsCancelable)
                    {
                        dialog.Cancel();
                    }
                    return;
                }
                Activity top = TopActivity;
                if (top != null)
                {
                    top.PerformBackPressed();
                }
            });
        }

        /// <summary>Taps the options menu item (or Android.Resource.Id.Home for the up button) of the top activity.</summary>
        public static bool SelectMenuItem(int id)
        {
            return Run(() =>
            {
                Activity top = TopActivity;
                return top != null && top.PerformOptionsItemSelected(id);
            });
        }

        /// <summary>The device answers the outside activity started for a result (camera, gallery, ...): ok with a file, or cancel.</summary>
        public static bool AnswerExternal(bool ok, string file)
        {
            return Run(() =>
            {
                PendingExternal pending;
                lock (PendingExternals)
                {
                    if (PendingExternals.Count == 0)
                    {
                        return false;
                    }
                    pending = PendingExternals[PendingExternals.Count - 1];
                    PendingExternals.RemoveAt(PendingExternals.Count - 1);
                }
                pending.Answer(ok, file);
                return true;
            });
        }

        /// <summary>The fingerprint reader's answer to the pending Authenticate.</summary>
        public static bool Fingerprint(bool recognized)
        {
            return Run(() => Android.Support.V4.Hardware.Fingerprint.FingerprintManagerCompat.Answer(recognized));
        }

        /// <summary>Sets off alarm n (index in Alarms): removes it (repeating ones stay, moved on) and sends its PendingIntent.</summary>
        public static void FireAlarm(int n)
        {
            Run(() =>
            {
                AlarmEntry alarm;
                lock (Alarms)
                {
                    alarm = Alarms[n];
                    if (alarm.IntervalMs > 0)
                    {
                        alarm.TriggerAtMillis += alarm.IntervalMs;
                    }
                    else
                    {
                        Alarms.RemoveAt(n);
                    }
                }
                if (alarm.Operation != null && !alarm.Operation.IsCanceled)
                {
                    alarm.Operation.Send();
                }
            });
        }

        /// <summary>Taps notification n (index in Notifications): sends its content intent (or action a's), auto-cancel removes it.</summary>
        public static void TapNotification(int n, int action = -1)
        {
            Run(() =>
            {
                PostedNotification posted;
                lock (Notifications)
                {
                    posted = Notifications[n];
                }
                PendingIntent target = action < 0 ? posted.ContentIntent : posted.Actions[action].Intent;
                if (posted.AutoCancel && action < 0)
                {
                    lock (Notifications)
                    {
                        Notifications.Remove(posted);
                    }
                }
                if (target != null && !target.IsCanceled)
                {
                    target.Send();
                }
            });
        }

        /// <summary>Sends a broadcast as the system would (boot completed, time zone changed, ...).</summary>
        public static void Broadcast(Intent intent)
        {
            Run(() => Broadcasts.Send(Application, intent));
        }

        /// <summary>Forgets the process state (as after the app is killed); the data folder stays.</summary>
        public static void Reset()
        {
            // Unlike a killed Android process, the app's static fields and the main looper live
            // on. Only these lists and Application are cleared.
            lock (Activities)
            {
                Activities.Clear();
            }
            lock (Dialogs)
            {
                Dialogs.Clear();
            }
            lock (PendingExternals)
            {
                PendingExternals.Clear();
            }
            lock (RegisteredReceivers)
            {
                RegisteredReceivers.Clear();
            }
            lock (Services)
            {
                Services.Clear();
            }
            Application = null;
        }
    }

    /// <summary>An outside activity started for a result, answered by the device.</summary>
    public partial class PendingExternal
    {
        public Activity Activity { get; internal set; }
        public object Fragment { get; internal set; }
        public int RequestCode { get; internal set; }
        public Intent Intent { get; internal set; }

        internal void Answer(bool ok, string file)
        {
            Intent data = null;
            if (ok)
            {
                data = new Intent();
                if (!string.IsNullOrEmpty(file))
                {
                    string full = Path.GetFullPath(file);
                    // a camera writes where EXTRA_OUTPUT points; a picker hands back the file's uri
                    var output = Intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
                    if (output != null && output.Path != null && File.Exists(full))
                    {
                        // a FileProvider content:// uri names a file in the data folder
                        string target = Android.Content.ContentResolver.FileOf(output);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(full, target, true);
                        data.SetData(output);
                    }
                    else
                    {
                        data.SetData(Android.Net.Uri.Parse("file://" + full));
                    }
                }
            }
            var result = ok ? Result.Ok : Result.Canceled;
            if (Activity != null && !Activity.IsDestroyed)
            {
                Activity.DispatchActivityResult(RequestCode, result, data);
            }
        }
    }

    /// <summary>A receiver registered at run time with its filter.</summary>
    public partial class RegisteredReceiver
    {
        public BroadcastReceiver Receiver { get; internal set; }
        public IntentFilter Filter { get; internal set; }
        public bool Local { get; internal set; }
    }
}

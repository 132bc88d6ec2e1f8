// Stands in for Android's main looper thread: one thread running posted actions in time order, with a SynchronizationContext so await comes back to it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace AndroidStandIn
{
    /// <summary>The main thread's message queue: actions ordered by due time, run one at a time on one thread.</summary>
    public sealed partial class MainQueue
    {
        sealed class Entry
        {
            public long Due;
            public long Seq;
            public Action Action;
            public object Token;
        }

        readonly object gate = new object();
        readonly List<Entry> entries = new List<Entry>();
        readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        long seq;
        bool running;
        int asyncOperations;
        bool stopped;
        Thread thread;

        public Thread Thread => thread;

        /// <summary>When the queue last finished running an action (ms on its clock).</summary>
        public long LastActivity { get; private set; }

        public long Now => clock.ElapsedMilliseconds;

        public void Start()
        {
            lock (gate)
            {
                if (thread != null)
                {
                    return;
                }
                thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            }
            thread.Start();
        }

        public void Post(Action action, long delayMs = 0, object token = null)
        {
            if (action == null)
            {
                return;
            }
            lock (gate)
            {
                if (stopped)
                {
                    return;
                }
                var entry = new Entry { Due = Now + Math.Max(0, delayMs), Seq = seq++, Action = action, Token = token };
                int i = entries.Count;
                while (i > 0 && (entries[i - 1].Due > entry.Due))
                {
                    i--;
                }
                entries.Insert(i, entry);
                Monitor.PulseAll(gate);
            }
        }

        public void PostAtFront(Action action)
        {
            lock (gate)
            {
                if (stopped)
                {
                    return;
                }
                entries.Insert(0, new Entry { Due = Now, Seq = seq++, Action = action });
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Removes the posted actions that are this action (or carry this token when action is null).</summary>
        public void Remove(Action action, object token = null)
        {
            lock (gate)
            {
                // Given both an action and a token, every entry holding that action is removed
                // whatever its token, unlike Android's Handler.removeCallbacks(Runnable, Object),
                // which removes only entries whose token matches. With a null action and a null
                // token, nothing is removed.
                entries.RemoveAll(e => (action != null && e.Action == action) || (action == null && token != null && Equals(e.Token, token)) || (action != null && token != null && Equals(e.Token, token) && e.Action == action));
            }
        }

        public void RemoveToken(object token)
        {
            lock (gate)
            {
                entries.RemoveAll(e => token == null || Equals(e.Token, token));
            }
        }

        public void OperationStarted()
        {
            lock (gate)
            {
                asyncOperations++;
            }
        }

        public void OperationCompleted()
        {
            lock (gate)
            {
                asyncOperations--;
                Monitor.PulseAll(gate);
            }
        }

        public int PendingAsyncOperations
        {
            get
            {
                lock (gate)
                {
                    return asyncOperations;
                }
            }
        }

        /// <summary>Due times (ms from now) of the actions still queued.</summary>
        public IList<long> PendingDelays
        {
            get
            {
                lock (gate)
                {
                    var list = new List<long>();
                    foreach (var e in entries)
                    {
                        list.Add(e.Due - Now);
                    }
                    return list;
                }
            }
        }

        /// <summary>True while nothing runs and nothing is due within horizonMs.</summary>
        public bool IsIdle(long horizonMs, bool countAsync)
        {
            lock (gate)
            {
                if (running)
                {
                    return false;
                }
                if (countAsync && asyncOperations > 0)
                {
                    return false;
                }
                return entries.Count == 0 || entries[0].Due > Now + horizonMs;
            }
        }

        public void WaitForChange(int ms)
        {
            lock (gate)
            {
                Monitor.Wait(gate, ms);
            }
        }

        public bool IsStopped => stopped;

        /// <summary>Ends the loop once the running action returns; what is posted from then on is dropped (the process is gone).</summary>
        public void Stop()
        {
            lock (gate)
            {
                stopped = true;
                entries.Clear();
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Counts as the queue's last activity (an answer came that the app's work waited for).</summary>
        public void Touch()
        {
            lock (gate)
            {
                LastActivity = Now;
                Monitor.PulseAll(gate);
            }
        }

        public void Pulse()
        {
            lock (gate)
            {
                Monitor.PulseAll(gate);
            }
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainSynchronizationContext(this));
            while (true)
            {
                Entry next = null;
                lock (gate)
                {
                    while (next == null)
                    {
                        if (stopped)
                        {
                            return;
                        }
                        if (entries.Count == 0)
                        {
                            Monitor.Wait(gate);
                            continue;
                        }
                        long wait = entries[0].Due - Now;
                        if (wait > 0)
                        {
                            Monitor.Wait(gate, (int)Math.Min(wait, int.MaxValue));
                            continue;
                        }
                        next = entries[0];
                        entries.RemoveAt(0);
                        running = true;
                    }
                }
                try
                {
                    next.Action();
                }
                catch (Exception ex)
                {
                    // An action that throws is handed to Host.ReportCrash and the loop goes on to
                    // the next entry. On Android, an uncaught exception on the main looper ends
                    // the app's process instead.
                    Host.ReportCrash("main", ex);
                }
                finally
                {
                    lock (gate)
                    {
                        running = false;
                        LastActivity = Now;
                        Monitor.PulseAll(gate);
                    }
                }
            }
        }
    }

    /// <summary>The main thread's SynchronizationContext: continuations are posted to the main queue; async void work is counted.</summary>
    public sealed partial class MainSynchronizationContext : SynchronizationContext
    {
        readonly MainQueue queue;

        public MainSynchronizationContext(MainQueue queue)
        {
            this.queue = queue;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == queue.Thread)
            {
                d(state);
            }
            else
            {
                Host.Run(() => d(state));
            }
        }

        public override void OperationStarted()
        {
            queue.OperationStarted();
        }

        public override void OperationCompleted()
        {
            queue.OperationCompleted();
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}

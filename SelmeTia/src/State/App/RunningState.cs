/*
 * Runs queued actions one at a time on a dedicated long-running thread while this app state is
 * current. Start subscribes to app state changes. When another state takes over, this one
 * unsubscribes and cancels the consumer, and the static queue keeps any actions still pending.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace SelmeTia.State.App
{
    public class RunningState : AppState, IAppStateUpdateListener
    {
        /// <summary>
        /// Shared by all instances, so actions added while another state is current wait for the
        /// next running consumer.
        /// </summary>
        public static BlockingCollection<Action> ActionQueue = new BlockingCollection<Action>();

        CancellationTokenSource CancellationTokenSource;

        public override Task LoadApp()
        {
            return Task.CompletedTask;
        }

        public override Task UpdateApp()
        {
            return Task.CompletedTask;
        }

        protected override void Start()
        {
            CancellationTokenSource = new CancellationTokenSource();

            UpdateListeners += this;

            Task.Factory.StartNew(ExecuteActions, TaskCreationOptions.LongRunning);
        }

        void ExecuteActions()
        {
            try
            {
                // Blocks while the queue is empty and stops waiting once the token is cancelled.
                foreach (Action action in ActionQueue.GetConsumingEnumerable(CancellationTokenSource.Token))
                {
                    action();
                }
            }
            catch (TaskCanceledException e)
            {
                Logger.Log(e);
            }
        }

        void IAppStateUpdateListener.AppStateChanged(AppState newState)
        {
            if (newState != this)
            {
                UpdateListeners -= this;
                CancellationTokenSource?.Cancel();
            }
        }
    }
}

/*
 * Database state for local data while online, which starts pushing as soon as it is entered. Push
 * uses two flags under ActionLock so that one push loop runs per instance, and calls that arrive
 * during a push fold into one more pass. Logout, going offline and disconnecting first stop
 * pushing under the same lock, then change state.
 */
using System;
using System.Threading.Tasks;

using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;

using SelmeTia.Database;

namespace SelmeTia.State.Database
{
    public class DataPulledOnlineState : DataPulledState
    {
        /// <summary>
        /// Guards _isPushing and _shouldRestartPush, and makes stopping the push and switching
        /// state one step relative to CanStartPushing and CanStopPushing.
        /// </summary>
        private Object ActionLock = new object();

        private bool _isPushing        = false;
        private bool _shouldRestartPush = false;

        protected override void Start()
        {
            // Push is not awaited, so Start, and SetNewState with it, returns while the delay and
            // push still run.
            Push();
        }

        public override void LogoutUser()
        {
            lock (ActionLock)
            {
                DatabaseManager.StopPushing();
                SetNewState(new OutdatedDataState());
            }
        }

        public override void GoOffline()
        {
            lock (ActionLock)
            {
                DatabaseManager.StopPushing();
                SetNewState(new DataPulledOfflineState());
            }
        }

        public override void DisconnectDatabase()
        {
            lock (ActionLock)
            {
                DatabaseManager.StopPushing();
                base.DisconnectDatabase();
            }
        }

        public override void GoOnline() { }

        public override void ConnectDatabase() { }

        public override MobileServiceSQLiteStore GetSQLiteStore()
        {
            return SQLiteStore;
        }

        public override IMobileServiceSyncTable<T> GetSyncTable<T>()
        {
            return Client.GetSyncTable<T>();
        }

        public async Task Push(bool isRetry = false)
        {
            // Trace: the first call sets _isPushing and runs; a second call during the delay or
            // push only sets _shouldRestartPush and returns; when the first finishes,
            // CanStopPushing sees the flag and starts a retry, which clears it and runs one more
            // pass. Three calls during one push still give a single retry.
            if (!CanStartPushing(isRetry))
            {
                return;
            }
            // Wait 5 seconds to give potentially other tables some time to get ready as well
            await Task.Delay(5000);
            await DatabaseManager.PushOnce();

            // The retry is not awaited, so the task returned here completes before the retry's
            // push does.
            if (!CanStopPushing())
            {
                // We need to retry pushing
                Push(isRetry: true);
            }
        }

        private bool CanStartPushing(bool isRetry)
        {
            lock (ActionLock)
            {
                if (isRetry)
                {
                    _shouldRestartPush = false;
                }
                else if (_isPushing)
                {
                    _shouldRestartPush = true;
                    return false;
                }
                _isPushing = true;
                return true;
            }
        }

        private bool CanStopPushing()
        {
            lock (ActionLock)
            {
                if (_shouldRestartPush)
                {
                    return false;
                }
                _isPushing = false;
                return true;
            }
        }
    }
}

/*
 * Database state that pulls all tables from the server once it starts. Start launches
 * DatabaseManager.SyncTables with a new cancellation token, then completes PullingCompletedSource
 * with true after a successful pull, which also moves to DataPulledOnlineState, or with false when
 * the sync faults or is cancelled. Logout, going offline and disconnecting cancel the token before
 * switching state.
 */
using System.Threading;
using System.Threading.Tasks;

using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;

using SelmeTia.Api;
using SelmeTia.Database;
using SelmeTia.State.Account;

namespace SelmeTia.State.Database
{
    public class PullingDataOnlineState : PullingDataState
    {
        private CancellationTokenSource CancellationTokenSource;

        protected override void Start()
        {
            CancellationTokenSource = new CancellationTokenSource();
            var syncTablesTask = DatabaseManager.SyncTables(CancellationTokenSource.Token);
            // A set, unfinished source is kept so tasks already waiting on it still complete;
            // otherwise a fresh one is made.
            if (PullingCompletedSource == null || PullingCompletedSource.Task.IsCompleted)
            {
                PullingCompletedSource = new TaskCompletionSource<bool>(); 
            }

            // The continuations are added after the sync task has started, and ContinueWith still
            // runs them if it has already finished.
            syncTablesTask.ContinueWith(async t =>
            {
                SetNewState(new DataPulledOnlineState());
                PullingCompletedSource.SetResult(true);
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
            syncTablesTask.ContinueWith((t) =>
            {
                PullingCompletedSource.TrySetResult(false);
            }, TaskContinuationOptions.NotOnRanToCompletion);
        }

        public override void DisconnectDatabase()
        {
            // Cancelling first lets SyncTables stop, and the failure continuation then completes
            // waiters with false.
            CancellationTokenSource.Cancel();
            base.DisconnectDatabase();
        }

        public override void LogoutUser()
        {
            CancellationTokenSource.Cancel();
            SetNewState(new OutdatedDataState());
        }

        public override void GoOffline()
        {
            CancellationTokenSource.Cancel();
            SetNewState(new PullingDataOfflineState());
        }

        public override void ConnectDatabase() { }

        public override void GoOnline() { }

        public override MobileServiceSQLiteStore GetSQLiteStore()
        {
            return SQLiteStore;
        }

        public override IMobileServiceSyncTable<T> GetSyncTable<T>()
        {
            return Client.GetSyncTable<T>();
        }
    }
}

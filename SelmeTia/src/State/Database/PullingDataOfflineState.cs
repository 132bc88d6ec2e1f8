/*
 * Offline counterpart of PullingDataOnlineState: nothing is pulled here, GoOnline returns to
 * PullingDataOnlineState, which starts a new sync with a fresh cancellation token, and logout
 * moves to OutdatedDataState.
 */
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;

using SelmeTia.State.App;

namespace SelmeTia.State.Database
{
    public class PullingDataOfflineState : PullingDataState
    {
        protected override void Start() { }

        public override void LogoutUser()
        {
            SetNewState(new OutdatedDataState());
        }

        public override void GoOffline() { }

        public override void GoOnline()
        {
            SetNewState(new PullingDataOnlineState());
        }

        public override void ConnectDatabase() { }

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

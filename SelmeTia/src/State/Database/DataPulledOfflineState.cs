/*
 * Database state for local data while offline: connecting and going offline do nothing, GoOnline
 * moves to DataPulledOnlineState, which starts pushing, and logout moves to OutdatedDataState,
 * with store and client carried over by SetNewState.
 */
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;

namespace SelmeTia.State.Database
{
    public class DataPulledOfflineState : DataPulledState
    {
        public override void ConnectDatabase() { }

        public override MobileServiceSQLiteStore GetSQLiteStore()
        {
            return SQLiteStore;
        }

        public override IMobileServiceSyncTable<T> GetSyncTable<T>()
        {
            return Client.GetSyncTable<T>();
        }

        public override void GoOffline() { }

        public override void GoOnline()
        {
            SetNewState(new DataPulledOnlineState());
        }

        public override void LogoutUser()
        {
            SetNewState(new OutdatedDataState());
        }

        protected override void Start() { }
    }
}

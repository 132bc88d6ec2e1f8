/*
 * Database state entered on logout or a revoked login. Start sets IsLocked and saves it, and every
 * transition method here is a no-op, so only the inherited DisconnectDatabase leaves this state.
 * On platforms other than iOS the store and sync tables come back as null, so callers must handle
 * null.
 */
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;

using SelmeTia.Api;
using SelmeTia.Models.UserDB;
using SelmeTia.State.App;

namespace SelmeTia.State.Database
{
    public class OutdatedDataState : DatabaseState
    {
        protected override void Start()
        {
            LocalDefaults.Instance.IsLocked = true;
            LocalDefaults.Instance.Save();
        }

        public override MobileServiceSQLiteStore GetSQLiteStore()
        {
            return ConnectionHelper.Platform == Platform.IOS ? SQLiteStore : null;
        }

        public override IMobileServiceSyncTable<T> GetSyncTable<T>()
        {
            return ConnectionHelper.Platform == Platform.IOS ? Client.GetSyncTable<T>() : null;
        }

        public override void GoOffline() { }

        public override void GoOnline() { }

        public override void LogoutUser() { }

        public override void ConnectDatabase() { }
    }
}

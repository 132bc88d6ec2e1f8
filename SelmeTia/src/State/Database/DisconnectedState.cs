/*
 * Starting database state with no connection. ConnectDatabase connects synchronously, keeps the
 * returned store and client so SetNewState hands them on, and picks the next state:
 * OutdatedDataState for a revoked login, DataPulledOfflineState after running migrations when
 * local defaults are initialised, otherwise EmptyDatabaseState. The other transitions do nothing
 * here.
 */
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;

using System;
using System.Threading.Tasks;

using SelmeTia.Api;
using SelmeTia.Controllers.Migrations;
using SelmeTia.Database;
using SelmeTia.Models.UserDB;
using SelmeTia.State.Account;
using SelmeTia.State.App;

namespace SelmeTia.State.Database
{
    public class DisconnectedState : DatabaseState
    {
        public override void ConnectDatabase()
        {
            // Task.Run with .Result blocks the caller until the connection is made; a failure
            // surfaces as an AggregateException.
            var (sqLiteStore, client) = Task.Run(async () => await DatabaseConnectionController.ConnectDatabase(ConnectionHelper)).Result;
            SQLiteStore = sqLiteStore;
            Client = client;

            // A revoked login is checked first, so it wins even when local data is initialised.
            if(MedApi.AccountState is RevokedLoginState)
            {
                SetNewState(new OutdatedDataState());
            }
            else if(LocalDefaults.Instance.IsInitialised)
            {
                var result = MigrationHelper.Start(AppState.Current.AppVersion).Result;
                SetNewState(new DataPulledOfflineState());
            }
            else
            {
                SetNewState(new EmptyDatabaseState());
            }
        }

        public override void DisconnectDatabase() { }

        public override MobileServiceSQLiteStore GetSQLiteStore()
        {
            return SQLiteStore;
        }

        public override IMobileServiceSyncTable<T> GetSyncTable<T>()
        {
            // Client is null after DisconnectDatabase, so this returns null instead of throwing.
            return Client?.GetSyncTable<T>();
        }

        public override void GoOffline() { }

        public override void GoOnline() { }

        public override void LogoutUser() { }

        protected override void Start() { }
    }
}

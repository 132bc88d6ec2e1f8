/*
 * Base class for a state machine over the local SQLite store and the mobile service client.
 * Subclasses define connect, logout, online/offline transitions and table access. SetNewState
 * passes the shared store and client to the next state, installs it on DatabaseManager and starts
 * it. It notifies listeners only if Start did not switch to yet another state. A static lock
 * serializes these transitions.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;

using SelmeTia.Database;

using SQLite;

namespace SelmeTia.State.Database
{
    public abstract class DatabaseState
    {
        public static WeakListenerCollection<IDatabaseStateUpdateListener> UpdateListeners =
            new WeakListenerCollection<IDatabaseStateUpdateListener>();

        private static readonly object StateChangingLock = new object();

        public static IDatabaseConnectionHelper ConnectionHelper { protected get; set; }

        protected MobileServiceSQLiteStore SQLiteStore;

        protected MobileServiceClient Client;

        protected void SetNewState(DatabaseState state)
        {
            lock (StateChangingLock)
            {

                Logger.Log("New database state: " + state.GetType().Name);

                // The next state reuses the current connection objects; DisconnectDatabase nulls
                // them first, so DisconnectedState receives nulls.
                state.SQLiteStore = SQLiteStore;
                state.Client      = Client;

                DatabaseManager.State = state;
                state.Start();
                // Start may call SetNewState again, which the reentrant lock allows on the same
                // thread, so only the newest state notifies listeners.
                if (DatabaseManager.State == state)
                    UpdateListeners.NotifiyListeners(l => l.DatabaseUpdated(state));
            }
        }

        public void SetUser(MobileServiceUser user)
        {
            // If no client exists yet, the user is ignored.
            if (Client != null)
                Client.CurrentUser = user;
        }

        public virtual void DisconnectDatabase()
        {
            DatabaseConnectionController.DisconnectDatabase();
            SQLiteStore = null;
            Client      = null;

            SetNewState(new DisconnectedState());
        }

        protected abstract void Start();
        public abstract void ConnectDatabase();
        public abstract void LogoutUser();
        public abstract void GoOffline();
        public abstract void GoOnline();

        public abstract MobileServiceSQLiteStore GetSQLiteStore();
        public abstract IMobileServiceSyncTable<T> GetSyncTable<T>();
        
        internal static async Task CheckMigrations()
        {
            var oldDatabasePath = Path.Combine(ConnectionHelper.Pre0_31DatabaseFolderPath, "User.sqlite");
            // Migration runs only when the legacy file exists, and the connection is disposed
            // after the awaited migration finishes.
            if (File.Exists(oldDatabasePath))
            {
                using (var userDb = new SQLiteConnection(oldDatabasePath, true))
                {
                    await SelmeTia.Database.CloudSyncMigration.AzureMigration.CheckMigrations(userDb);
                }
            }
        }
    }
}

using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using SelmeTia.Api;
using SelmeTia.Database;
using SelmeTia.DI;
using SelmeTia.Droid.App;
using SelmeTia.Models.UserDB;
using SelmeTia.State.Account;
using SelmeTia.State.App;
using SelmeTia.State.Database;
using SelmeTia.Util;

namespace SelmeTia.Droid.Components.Generic
{
    /// <summary>
    /// Connects the app's databases: the medicine database and, through the core's app and database states, the
    /// user databases of the current account. The core asks it where the databases live.
    /// BaseActivity follows the database state it drives (DatabaseState.UpdateListeners). The synced store of a
    /// registered account goes online once connected, and when an account was set up or logged in on this phone
    /// (AccountChanged): its changes are pushed to the backend (the backup) and those of its other phones pulled.
    /// </summary>
    public class DatabaseConnectionHelper : IDatabaseConnectionHelper, IMessageBusListener<AccountChanged>, IAppStateUpdateListener
    {
        private const string KeyDidMigrateToAzure = "DidMigrateToAzure";

        /// <summary>
        /// There is a single instance, so the constructor adds it to AppState.UpdateListeners only
        /// once.
        /// </summary>
        private static readonly DatabaseConnectionHelper _instance = new DatabaseConnectionHelper();
        private readonly object _connectLock = new object();
        private Task _connecting;

        // The developer options' custom API of the account whose databases were connected last (LocalDefaults lives
        // in each account's local database): the phone keeps pointing at that backend when another account logs in.
        private (string Url, string Id, string Secret)? _developerOptions;

        private DatabaseConnectionHelper()
        {
            AppState.UpdateListeners += this;
        }

        public static DatabaseConnectionHelper Instance => _instance;

        /// <summary>
        /// True once the user databases are connected (the database state left its disconnected state).
        /// </summary>
        public static bool IsConnected => DatabaseManager.State != null && !(DatabaseManager.State is DisconnectedState);

        /// <summary>
        /// Opens the medicine database and connects the user databases; loads the app (account and database states)
        /// when that has not happened yet. Calls made while connecting share the same task.
        /// </summary>
        public Task Connect()
        {
            lock (_connectLock)
            {
                // A new connect starts when there has been none, when the last one failed, or when
                // it finished but the databases are not connected. A connect that is running, or
                // that succeeded while still connected, is shared.
                if (_connecting == null || _connecting.IsFaulted || (_connecting.IsCompleted && !IsConnected))
                {
                    // Task.Run keeps the loading off the caller's thread.
                    _connecting = Task.Run(ConnectDatabases);
                }

                return _connecting;
            }
        }

        private async Task ConnectDatabases()
        {
            MedApplication.DatabaseConnectionEstablished();

            // On first launch the app is updated and then loaded, which also connects the
            // databases. Later calls only reconnect the database state.
            if (AppState.Current is LoadingState)
            {
                await AppState.Current.UpdateApp();
                await AppState.Current.LoadApp();
            }
            else if (!IsConnected)
            {
                DatabaseManager.State.ConnectDatabase();
            }

            var defaults = LocalDefaults.Instance;
            // Options are recorded only when the connected account has them enabled. An account
            // without them leaves the earlier record in place.
            if (defaults != null && defaults.CustomApiEnabled)
            {
                _developerOptions = (defaults.CustomApiUrl, defaults.CustomApiId, defaults.CustomApiSecret);
            }

            MessageBus.Instance.Register(this);
            await GoOnlineIfRegistered();
        }

        // Container.SetNewUser reloads the app (LoadingState) once the new account is the current one and its API user in
        // place, before the app loads again: that account's local database gets the developer options this phone used so
        // far, so its logging in and pulling go to the same backend. Not earlier: the account state that MedApi.SetNewUser
        // loads beside it would read the API user that SetNewUser is about to replace.
        public void AppStateChanged(AppState newState)
        {
            if (newState is LoadingState)
            {
                KeepDeveloperOptions();
            }
        }

        private void KeepDeveloperOptions()
        {
            // There is nothing to carry over when no options were recorded or when no account is
            // current yet.
            if (_developerOptions == null || AccountState.Current.UserGuid.IsNullOrEmpty())
            {
                return;
            }

            // MedApi.SetNewUser stored the account's credentials while no database, so no custom API, was open: under
            // the default host. The app reads them back under the host it uses.
            var appStateHelper = Container.Resolve<IAppStateHelper>();
            var credentials = appStateHelper.GetUserCredentials(MedApi.API_BASE_HOST);
            // A missing user name also counts as not valid here.
            if (credentials.Username?.IsValidEmail() != true)
            {
                // the database was opened again meanwhile: the default host is the live one
                credentials = appStateHelper.GetUserCredentials(MedApi.UrlLive);
            }

            // The account state that MedApi.SetNewUser loads in the background may have read the API user that
            // Container.SetNewUser has replaced since, and found it anonymous: the new API user gets the credentials, and
            // the app's load that follows decides the account state again.
            MedApi.CurrentApiUser.Username = credentials.Username;
            MedApi.CurrentApiUser.Password = credentials.Password;
            AccountState.Current = new NoAccountState();

            // NoAccountState.LoadUser, started by MedApi.SetNewUser, reads them under the custom host as soon as the database
            // is open: they are there before it opens
            if (credentials.Username?.IsValidEmail() == true)
            {
                appStateHelper.SetUserCredentials(credentials, _developerOptions.Value.Url);
            }

            // This opens the new account's local database, so that LocalDefaults.Instance below
            // belongs to it.
            DatabaseConnectionController.PreConnectLocalDatabase(this);
            var defaults = LocalDefaults.Instance;
            if (defaults == null)
            {
                return;
            }

            // An account that has its own custom API keeps it. Only accounts without one get the
            // carried options.
            if (!defaults.CustomApiEnabled)
            {
                defaults.CustomApiUrl = _developerOptions.Value.Url;
                defaults.CustomApiId = _developerOptions.Value.Id;
                defaults.CustomApiSecret = _developerOptions.Value.Secret;
                defaults.CustomApiEnabled = true;
                defaults.Save();
            }
        }

        // A registered account's user name is its e-mail address (as NoAccountState decides); an anonymous one stays offline.
        private static async Task GoOnlineIfRegistered()
        {
            // Logging in also needs connected databases. Before that, the next Connect goes online
            // itself.
            if (MedApi.Username?.IsValidEmail() == true && IsConnected)
            {
                await DatabaseConnectionController.LoginIfNeeded();
            }
        }

        public void Notify<T>()
        {
            // Whatever message arrives, the check runs on the thread pool and not on the sender's
            // thread.
            Task.Run(GoOnlineIfRegistered);
        }

        private static ISharedPreferences Preferences => Application.Context.GetSharedPreferences("MyApp", FileCreationMode.Private);

        public string DatabaseFolderPath => System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        /// <summary>
        /// This is the same folder as DatabaseFolderPath.
        /// </summary>
        public string Pre0_31DatabaseFolderPath => System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        public bool DidMigrateToAzure
        {
            get => Preferences.GetBoolean(KeyDidMigrateToAzure, false);
            set => Preferences.Edit().PutBoolean(KeyDidMigrateToAzure, value).Commit();
        }

        public Platform Platform => Platform.Android;

        /// <summary>
        /// Makes sure the folders of the databases exist (sqlite itself is set up by sqlite-net).
        /// </summary>
        public void InitCurrentPlatform()
        {
            Directory.CreateDirectory(DatabaseFolderPath);
            // CreateDirectory does nothing for an existing folder, so creating the same folder
            // twice is harmless.
            Directory.CreateDirectory(Pre0_31DatabaseFolderPath);
        }
    }
}

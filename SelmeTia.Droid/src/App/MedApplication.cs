/*
 * Runs once per process, before any activity exists. It builds the dependency container and gives
 * the shared core its platform delegates: call stacks, main-thread dispatch, analytics and
 * notification planning. It then starts crash reporting and a remote config fetch, prepares the
 * medicine database and opens the connection. The order matters: nothing can be resolved before
 * the container exists, and the database is copied and migrated before it is connected. Lifecycle
 * callbacks, registered last, record the resumed activity in ActiveActivity and hand the pending
 * fetch to the first main-screen activity. Two static methods close and reopen the medicine
 * database under the same pair of locks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;
using Android.Runtime;
using Com.Nostra13.Universalimageloader.Core;
using Firebase.RemoteConfig;
using SelmeTia.Database;
using SelmeTia.DI;
using SelmeTia.Droid.Components.Generic;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.DI;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Services;
using SelmeTia.Models.UserDB;
using SelmeTia.State.Account;
using SelmeTia.State.App;
using SQLite;

namespace SelmeTia.Droid.App
{
    /// <summary>
    /// The app's process: sets up the container, the core's platform delegates, crash reporting, remote config and
    /// the databases before the first activity starts, and keeps track of the activity in the foreground.
    /// </summary>
    [Application]
    public class MedApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Held while the medicine database file is replaced or (re)opened.
        /// </summary>
        public static readonly object lockDbOperations = new object();

        // Seconds Firebase may answer from its cache before it fetches the remote config again.
        private const long RemoteConfigCacheExpiration = 3600;

        /// <summary>
        /// The first remote config fetch, kept until a main-screen activity is created. That
        /// activity gets the listeners, and the field is then set to null, so no later activity
        /// adds listeners to it.
        /// </summary>
        private Android.Gms.Tasks.Task _remoteConfigFetch;

        public MedApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        /// <summary>
        /// The activity that was resumed last and has not been paused since; null while the app is in the background.
        /// </summary>
        public Activity ActiveActivity { get; private set; }

        /// <summary>
        /// Android runs this before the first activity is created, so everything set up here is
        /// ready for the first screen.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();

            // Must come first, because the next statements resolve helpers from the container.
            new ContainerManager(this).Init();
            Statics._stackTraceGetter = GetStackTrace;

            // The core's state gets its platform helpers and the connection helper before anything
            // reads that state.
            AppState.Initialize(Container.Resolve<IAppStateHelper>(), Container.Resolve<IAccountStateHelper>(), DatabaseConnectionHelper.Instance);

            // Created here on the main thread and captured by the delegate below, so every later
            // dispatch posts through this one handler.
            var mainHandler = new Handler(Looper.MainLooper);
            ThreadingDelegate.InvokeOnMainThread = action =>
            {
                // A caller already on the main thread runs the action at once instead of waiting
                // for a later loop pass. Any other thread posts it and returns without waiting for
                // it to run.
                if (Looper.MyLooper() == Looper.MainLooper)
                {
                    action();
                }
                else
                {
                    mainHandler.Post(action);
                }
            };
            FirebaseAnalyticsHelper.BindDelegate(this);
            SelmeTia.Controllers.NotificationController.NativePlaner = new Helpers.Notifications.LocalNotificationsPlanner(this);

            StartupHelper.InitCrashReporting(this);
            RemoteconfigHelper.SetDefaultSharedPreferencesConfigs();
            // Defaults are set before the fetch starts, so reads get these values while the fetch
            // runs or after it fails. The fetch reuses a cached result up to 3600 seconds, one
            // hour, old.
            FirebaseRemoteConfig.Instance.SetDefaults(RemoteConfigDefaults());
            _remoteConfigFetch = FirebaseRemoteConfig.Instance.Fetch(RemoteConfigCacheExpiration);

            PharmacyServiceHelper.Instance.Initialize();
            AppIndexingUpdateService.SetDelegates();

            // The initial database is copied before the migration version is read, and any
            // migration runs before Connect. The connection therefore opens the file as migration
            // left it.
            PackageUpdateService.CopyInitialDatabase(this);
            PackageUpdateService.InitMigrationVersion(this);
            if (StartupHelper.NeedDatabaseMigration())
            {
                DatabaseHelper.GetInstance.MigrateMedicineDatabase();
            }
            DatabaseConnectionHelper.Instance.Connect();

            // Still registered before the first activity is created, so that activity's creation
            // and resume reach the callbacks below.
            RegisterActivityLifecycleCallbacks(this);
            ImageLoader.Instance.Init(ImageLoaderConfiguration.CreateDefault(this));
        }

        /// <summary>
        /// The methods on the current call stack, innermost first (the core's Statics._stackTraceGetter).
        /// </summary>
        public static List<MethodBase> GetStackTrace()
        {
            // Frames whose method cannot be resolved give null and are dropped, so the list can be
            // shorter than the number of frames.
            return new System.Diagnostics.StackTrace().GetFrames()
                .Select(frame => frame.GetMethod())
                .Where(method => method != null)
                .ToList();
        }

        /// <summary>
        /// Opens the medicine database (Medicine.sqlite, copied from the initial database on first start) when it is not open.
        /// </summary>
        public static void DatabaseConnectionEstablished()
        {
            // The null check and the open run under one lock, so two threads arriving together
            // open one connection, not two.
            lock (lockDbOperations)
            {
                if (DatabaseManager.MedicineDb != null)
                {
                    return;
                }

                var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), DatabaseHelper.MEDICINE_DB_NAME);
                // MedicineDbLocker is taken inside lockDbOperations both here and in
                // DisconnectDatabaseConnection. Keeping that order stops the two methods from
                // deadlocking each other. The second argument is sqlite-net's storeDateTimeAsTicks
                // flag.
                lock (DatabaseManager.MedicineDbLocker)
                {
                    DatabaseManager.MedicineDb = new SQLiteConnection(path, true);
                }
            }
        }

        /// <summary>
        /// Closes the medicine database, so that its file can be replaced; the next DatabaseConnectionEstablished opens it again.
        /// </summary>
        public static void DisconnectDatabaseConnection()
        {
            lock (lockDbOperations)
            {
                lock (DatabaseManager.MedicineDbLocker)
                {
                    // Setting the field to null after disposal makes the null check in
                    // DatabaseConnectionEstablished open a fresh connection next time.
                    DatabaseManager.MedicineDb?.Dispose();
                    DatabaseManager.MedicineDb = null;
                }
            }
        }

        /// <summary>
        /// Called when the content modules of the account are retrieved at startup.
        /// </summary>
        public void ModulesRetrieved()
        {
            var modules = ContentModule.GetAll();
            // Writes one log line with every module's name and its on or off state, separated by
            // commas; with no modules nothing follows the colon.
            Logger.Log("Modules retrieved: " + string.Join(", ", modules.Select(m => m.Name + (m.IsOn ? " (aan)" : " (uit)"))));
        }

        /// <summary>
        /// The core's StockDaysLeftDelegate: tells the user in the foreground that the stock of a product runs out.
        /// </summary>
        public void StockLeft(UserProduct userProduct, string title, string message)
        {
            StockHelper.StockLeft(this, userProduct, title, message);
        }

        // The values the remote config answers until a fetch brings others.
        static IDictionary<string, Java.Lang.Object> RemoteConfigDefaults()
        {
            // Each pharmacy page default is one JSON text stored under a single key.
            const string pharmacyUspPage = "{" +
                "\"headerText\":\"Bestel uw medicijnen via de SelmeTia Apotheek\"," +
                "\"headerSubText\":\"Uw herhaalmedicatie eenvoudig thuisbezorgd.\"," +
                "\"headerTextForOrdersPage\":\"Nog geen bestellingen\"," +
                "\"headerSubTextForOrdersPage\":\"Schrijf u in bij de SelmeTia Apotheek om uw medicijnen te bestellen.\"," +
                "\"usp1\":{\"icon\":\"ic_pharmacy\",\"title\":\"Gratis thuisbezorgd\",\"body\":\"Uw medicijnen worden gratis bij u thuis afgeleverd.\"}," +
                "\"usp2\":{\"icon\":\"pharmaphone\",\"title\":\"Persoonlijk advies\",\"body\":\"Onze apothekers beantwoorden uw vragen telefonisch.\"}," +
                "\"usp3\":{\"icon\":\"icon_subscribe_pharmacy\",\"title\":\"Eenvoudig overstappen\",\"body\":\"Wij regelen de overstap van uw huidige apotheek.\"}," +
                "\"primaryAction\":{\"Text\":\"Inschrijven\",\"URI\":\"selmetia://pharmacy/subscribe\",\"Visibility\":true}," +
                "\"secondaryAction\":{\"Text\":\"Meer informatie\",\"URI\":\"https://selmetia.example/inschrijven/\",\"Visibility\":false}" +
                "}";
            const string pharmacySubscriptionPage = "{" +
                "\"headerText\":\"Inschrijven bij de SelmeTia Apotheek\"," +
                "\"confirmationText\":\"Bedankt voor uw inschrijving. U ontvangt binnenkort een bevestiging.\"," +
                "\"secondaryButtonTitle\":\"Later\"," +
                "\"BSNManditory\":false" +
                "}";

            // The C# strings, bools and ints convert implicitly to Java objects for Firebase.
            // accountwall_minutes_delay defaults to 1440, one day when counted in minutes as its
            // key says.
            return new Dictionary<string, Java.Lang.Object>
            {
                { "pharmacy_usp_page", pharmacyUspPage },
                { "pharmacy_subscription_page", pharmacySubscriptionPage },
                { "pharmacy_service_advertising_enabled", false },
                { "pharmacy_service_advertising_locations", "" },
                { "pharmacy_service_landing_page", "https://selmetia.example/inschrijven/?utm_source=selmetia_v1&utm_medium=app" },
                { "pharmacy_service_banner_color", "blue" },
                { "pharmacy_service_banner_icon", "info" },
                { "pharmacy_service_banner_title", "SelmeTia Apotheek" },
                { "pharmacy_service_banner_body", "Bestel uw medicijnen eenvoudig via de app." },
                { "pharmacy_tile_title", "SelmeTia Apotheek" },
                { "pharmacy_tile_message", "Wist u dat u dit medicijn eenvoudig via de SelmeTia Apotheek kunt bestellen?" },
                { "selmetia_v1_migration_enabled", true },
                { "selmetia_v1_export_enabled", true },
                { "selmetia_v1_migration_url", "https://selmetia.example/overstappen-naar-de-nieuwe-app/" },
                { "onboarding_blocked", false },
                { "onboarding_force_account", false },
                { "onboarding_not_on_hand", false },
                { "intake_fab_enabled", true },
                { "accountwall_account", false },
                { "accountwall_minutes_delay", 1440 },
                { "fullscreen_web_overlay", "" },
                { "sunset_disable_functionality", "" },
                { "hide_deprecated_ux", "" },
                { "remoteconfig_group", "" },
            };
        }

        void Application.IActivityLifecycleCallbacks.OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // The main screen takes the fetched remote config (it implements the fetch's listeners).
            if (activity is SelmeTiaActivity mainActivity && _remoteConfigFetch != null)
            {
                // Listeners added to a Play services Task that has already finished are still
                // called. A fetch that ended before this activity existed therefore still reaches
                // it.
                _remoteConfigFetch
                    .AddOnSuccessListener(mainActivity)
                    .AddOnFailureListener(mainActivity)
                    .AddOnCompleteListener(mainActivity)
                    .AddOnCanceledListener(mainActivity);
                // Cleared so that a recreated main activity, such as after a rotation, does not
                // add a second set of listeners.
                _remoteConfigFetch = null;
            }
        }

        void Application.IActivityLifecycleCallbacks.OnActivityResumed(Activity activity)
        {
            // The activity resumed last counts as the one in the foreground.
            ActiveActivity = activity;
        }

        void Application.IActivityLifecycleCallbacks.OnActivityPaused(Activity activity)
        {
            // Cleared only when the paused activity is the recorded one, so a late callback from
            // another activity does not erase the one now in front.
            if (ActiveActivity == activity)
            {
                ActiveActivity = null;
            }
        }

        void Application.IActivityLifecycleCallbacks.OnActivityDestroyed(Activity activity)
        {
            // The same guard on destruction, so a destroyed activity is not left recorded as
            // ActiveActivity.
            if (ActiveActivity == activity)
            {
                ActiveActivity = null;
            }
        }

        /// <summary>
        /// Start, stop and state saving need no handling; the interface requires these methods.
        /// </summary>
        void Application.IActivityLifecycleCallbacks.OnActivityStarted(Activity activity)
        {
        }

        void Application.IActivityLifecycleCallbacks.OnActivityStopped(Activity activity)
        {
        }

        void Application.IActivityLifecycleCallbacks.OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }
    }
}

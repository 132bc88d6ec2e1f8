/*
 * Runs the one-time work after an app update as a background job. It backs up the user database,
 * connects to it, runs schema and event migrations, converts old preference values, posts
 * what's-new dashboard cards, refreshes intake history and reschedules alarms. Version-gated steps
 * compare a version code stored in the "MyApp" preferences with the version constants below, then
 * store the installed version code so they do not run again. The static UpdateInProgress flag
 * brackets the work and notifies listeners when it is cleared. The static helpers copy the shipped
 * medicine database and seed the stored migration version.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Java.Lang;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.State.App;
using Application = Android.App.Application;
using NotificationCompat = Android.Support.V4.App.NotificationCompat;
using JobIntentService = Android.Support.V4.App.JobIntentService;
using IO = System.IO;
using Microsoft.AppCenter.Analytics;
using SelmeTia.Droid.BroadcastReceivers;
using SelmeTia.Droid.Components.Generic;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.Droid.App;
using SelmeTia.Controllers;

namespace SelmeTia.Droid.Services
{
    /// <summary>
    /// JobIntentService work is dispatched through JobScheduler on newer Android versions, and that
    /// requires the service to be guarded by BIND_JOB_SERVICE.
    /// </summary>
    [Android.App.Service(Permission = "android.permission.BIND_JOB_SERVICE")]
    public class PackageUpdateService : JobIntentService
    {
        /// <summary>
        /// Key in the default shared preferences that holds the installed version code once a full
        /// update run has finished.
        /// </summary>
        public const string LastMigrationExcecuted = "LastMigrationExcecuted";
        /// <summary>
        /// Version codes that act as thresholds: a step gated on one of these runs only when the
        /// stored last migration version is below it.
        /// </summary>
        public const int IntakeNotificationsAddedVersion = 251;
        public const int SummaryNotificationSettingsVersion = 265;
        public const int NewExtendedAlarmVersion = 301;
        public const int RingtoneUseChangedVersion = 310;
        public const int VersionCode048 = 322;
        public const int VersionCode049 = 327;
        public const int VersionCode052 = 365;
        public const int LastMigrationVersion = SummaryNotificationSettingsVersion;

        /// <summary>
        /// Shared across every instance and caller in the process; read and written only through
        /// UpdateInProgress.
        /// </summary>
        private static bool _UpdateInProgress = false;

        private static int nId = 0;

        /// <summary>
        /// Raised only when UpdateInProgress is set to false, never when it is set to true.
        /// </summary>
        public static event Action UpdateProgressFinished;
        public static bool UpdateInProgress
        {
            get => _UpdateInProgress;
            // Setting false always raises the event, even if the flag was already false, so a
            // listener may be called more than once.
            set
            {
                PackageUpdateService._UpdateInProgress = value;
                if (!value)
                {
                    UpdateProgressFinished?.Invoke();
                }
            }
        }

        /// <summary>
        /// The fixed job id matters: JobIntentService expects one job id per service class, and
        /// work enqueued with that id is queued for this service.
        /// </summary>
        public static void Run(Context context)
        {
            Intent intent = new Intent(context, typeof(PackageUpdateService));
            Class jobServiceName = Class.FromType(typeof(PackageUpdateService));
            EnqueueWork(context, new ComponentName(context, jobServiceName), Constants.JOB_ID_APP_UPDATE, intent);
        }

        protected override void OnHandleWork(Intent intent)
        {
            MigrateAndUpdateDatabase(intent);
        }

        private void StartForeground()
        {
            NotificationChannelHelper.CreateChannel(this, "notification_service");

            var notification = new NotificationCompat.Builder(this, "notification_service")
                .SetOngoing(true)
                .SetSmallIcon(Resource.Drawable.selmetia_statusbar_icon)
                .SetColor(ResourceHelper.GetInstance.GetColor(this, Resource.Color.selmetia_lightblue))
                .SetPriority((int)NotificationPriority.Min)
                .SetCategory(Notification.CategoryService)
                .SetContentTitle("SelmeTia wordt geüpdatet")
                .SetContentText("De nieuwste versie van SelmeTia wordt voor u ingesteld voor optimaal gebruik.")
                .Build();

            StartForeground((int)SelmeTiaNotification.FOREGROUND_UPDATESERVICE, notification);
        }

        /// <summary>
        /// Order matters. The backup comes before anything writes to the database, and the
        /// connection is opened before the migration and history steps that use it.
        /// </summary>
        private void MigrateAndUpdateDatabase(Intent intent)
        {
            // Set before any step so listeners of UpdateProgressFinished see a true-to-false
            // transition when the work ends.
            UpdateInProgress = true;

            DatabaseHelper.GetInstance.BackupUserDb(this);

            // Blocks the job's worker thread until the async connect finishes, because every
            // following step needs an open connection.
            DatabaseConnectionHelper.Instance.Connect().GetAwaiter().GetResult();

            MigrateLocalToAzure();

            DatabaseHelper.GetInstance.Migrate(this);

            DatabaseMigrationController.MigrateEventsForIntakeNotificationRetentionMessages();

            // Reads the stored local migration version, runs the gated steps against it, then
            // stores the current version code.
            PureLocalMigrations();

            NotificationChannelHelper.MigrateBrokenAlarmChannel(this);

            // A failing history refresh is reported and swallowed, so alarms are still rescheduled
            // and the finished flag is still cleared.
            try
            {
                IntakeHistoryController.UpdateHistory().GetAwaiter().GetResult();
            }
            catch (System.Exception ex)
            {
                CrashReporting.Instance.Report(this, ex);
            }

            GeneralNotificationHelper.RescheduleAllAlarms(this, AlarmScheduleReason.APP_UPDATE);

            // Cleared only after the alarms are rescheduled, so listeners run after all migration
            // work is done.
            UpdateInProgress = false;
            Fb.Log("AppUpdate Done");

            // Recorded with Commit rather than Apply, so the value is written to disk before the
            // method goes on.
            var lastMigration = PackageManager.GetPackageInfo(PackageName, 0).VersionCode;
            Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this)
                .Edit()
                .PutInt(LastMigrationExcecuted, lastMigration)
                .Commit();

            // Runs after all migration steps, so the badge ends up reset after the update.
            new SelmeTia.Droid.Helpers.AppBadgeHelper(this).ResetAppBadge();

            (GetSystemService(Context.NotificationService) as NotificationManager)?.Cancel((int)SelmeTiaNotification.FOREGROUND_UPDATESERVICE);
        }

        /// <summary>
        /// Only changes the splash-screen preference: a stored 0 (or a missing key) becomes 1, and
        /// any other stored value is kept.
        /// </summary>
        private void MigrateLocalToAzure()
        {
            var sharedPreferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
            if (sharedPreferences.GetInt("PREFS_KEY_SPLASH_SCREEN_VERSION_SHOWN", 0) == 0)
            {
                sharedPreferences.Edit().PutInt("PREFS_KEY_SPLASH_SCREEN_VERSION_SHOWN", 1).Apply();
            }
        }

        /// <summary>
        /// Replaces the local medicine database with the copy bundled in the app assets when the
        /// stored init version is below Constants.INITDB_SHIPPED_APP_VERSION. For example, with a
        /// stored 0 and a higher shipped constant, the file is recopied once and the constant is
        /// stored so later calls skip the copy.
        /// </summary>
        public static void CopyInitialDatabase(Context context)
        {
            var sharedPrefs = context.GetSharedPreferences("MyApp", 0);
            var initValue = sharedPrefs.GetInt("PREFS_KEY_INITDB_VERSION", 0);
            if (initValue < Constants.INITDB_SHIPPED_APP_VERSION)
            {
                // The open connection is dropped before the file under it is deleted and
                // rewritten.
                MedApplication.DisconnectDatabaseConnection();

                // Holds the shared database lock so no other database operation runs against a
                // half-written file.
                lock (MedApplication.lockDbOperations)
                {
                    var path = IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Medicine.sqlite");
                    // File.Delete does not throw when the file does not exist, so a first install
                    // takes this path too.
                    IO.File.Delete(path);

                    using (var assetStream = context.Assets.Open("Medicine-initial.sqlite"))
                        using (var fileStream = IO.File.Create(path))
                        {
                            assetStream.CopyTo(fileStream);
                        }

                    // Fixed timestamp stored with the fresh copy, so the medicine data is treated
                    // as dating from when that asset was built.
                    var setTime = "2019-12-12 17:33:00";

                    sharedPrefs.Edit()
                        .PutString("app_get_medicine_timestamp", setTime)
                        .Commit();
                }

                // Written only after the copy succeeds, so an exception during the copy leaves the
                // old value and the copy is tried again on the next call.
                sharedPrefs.Edit().PutInt("PREFS_KEY_INITDB_VERSION", Constants.INITDB_SHIPPED_APP_VERSION).Commit();
            }
        }

        /// <summary>
        /// Seeds the stored local migration version only when none is stored yet (value 0). On a
        /// fresh install of version 365, storing 365 means every "&lt; version" check in
        /// PureLocalMigrations is false, so no old migrations run and no what's-new cards appear,
        /// provided this runs before PureLocalMigrations.
        /// </summary>
        public static void InitMigrationVersion(Context context)
        {
            var sharedPrefs = context.GetSharedPreferences("MyApp", 0);
            var currentMigrationVersion = sharedPrefs.GetInt("PREFS_KEY_LOCAL_MIGRATION_VERSION", 0);
            if (currentMigrationVersion != 0)
            {
                return;
            }

            try
            {
                currentMigrationVersion = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
            }
            catch (PackageManager.NameNotFoundException)
            {
                // A failed package lookup falls back to SummaryNotificationSettingsVersion, so
                // later checks against higher thresholds still run.
                currentMigrationVersion = SummaryNotificationSettingsVersion;
            }

            sharedPrefs.Edit().PutInt("PREFS_KEY_LOCAL_MIGRATION_VERSION", currentMigrationVersion).Apply();
        }

        /// <summary>
        /// The stored version is read before the migration steps and overwritten after them, so
        /// each gated step runs once per upgrade. Example: a stored 300 skips Migrate037 (300 &gt;=
        /// 251), runs Migrate047 (300 &lt; 310), and shows the extended-alarm card and the three
        /// later cards, but not the summary-settings card (300 &gt;= 265).
        /// </summary>
        private void PureLocalMigrations()
        {
            var sharedPrefs = GetSharedPreferences("MyApp", 0);
            var currentVersionCode = 0;

            try
            {
                currentVersionCode = PackageManager.GetPackageInfo(PackageName, 0).VersionCode;
            }
            catch (PackageManager.NameNotFoundException)
            {
                currentVersionCode = SummaryNotificationSettingsVersion;
            }

            var lastMigration = sharedPrefs.GetInt("PREFS_KEY_LOCAL_MIGRATION_VERSION", 0);

            Migrate037(lastMigration);
            Migrate047(lastMigration);

            ShowWhatsNew(lastMigration);

            // Not stored when the version code is 0. A failed lookup falls back to a non-zero
            // constant, so that value is stored.
            if (currentVersionCode != 0)
            {
                sharedPrefs.Edit().PutInt("PREFS_KEY_LOCAL_MIGRATION_VERSION", currentVersionCode).Apply();
            }
        }

        private void Migrate037(int lastMigration)
        {
            if (lastMigration < IntakeNotificationsAddedVersion)
            {
                DatabaseMigrationController.MigrateEventsForIntakeNotificationRetentionMessages();
            }
        }

        /// <summary>
        /// Converts the old custom sound choice ("1" to "3") into an android.resource URI of the
        /// matching raw sound and writes it to both sound keys. notificationSelected is the key the
        /// push notification service reads for its sound.
        /// </summary>
        private void Migrate047(int lastMigration)
        {
            if (lastMigration < RingtoneUseChangedVersion)
            {
                var sharedPrefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);

                if (sharedPrefs.GetBoolean("CUSTOM_SOUND_USED", false))
                {
                    var oldPrefSound = sharedPrefs.GetString("customSoundSelected", null);

                    Android.Net.Uri newSoundUri = null;

                    switch (oldPrefSound)
                    {
                        case "1":
                            newSoundUri = Android.Net.Uri.Parse($"android.resource://{PackageName}/{Resource.Raw.selmetia_slow}");
                            break;
                        case "2":
                            newSoundUri = Android.Net.Uri.Parse($"android.resource://{PackageName}/{Resource.Raw.selmetia_upbeat}");
                            break;
                        case "3":
                            newSoundUri = Android.Net.Uri.Parse($"android.resource://{PackageName}/{Resource.Raw.selmetia_suggestion}");
                            break;
                    }

                    // Any other old value leaves all preferences unchanged, including
                    // CUSTOM_SOUND_USED, which stays true.
                    if (newSoundUri != null)
                    {
                        sharedPrefs.Edit()
                            .PutString("soundSelected", newSoundUri.ToString())
                            .PutString("notificationSelected", newSoundUri.ToString())
                            .PutBoolean("CUSTOM_SOUND_USED", false)
                            .Apply();
                    }
                }
            }
        }

        /// <summary>
        /// Each threshold is checked on its own, so a user who skips several versions gets a card
        /// for every threshold their old version is below. The returned values are discarded.
        /// </summary>
        private static void ShowWhatsNew(int lastMigration)
        {
            if (lastMigration < SummaryNotificationSettingsVersion)
            {
                //Show what's new
                _ = DashboardCardFactory.GenerateWhatsNewCard(DashboardResources.WhatsNewDailySummarySettingTitle, DashboardResources.WhatsNewDailySummarySettingBody,
                    new Models.UserDB.DashboardCardButton("instellingen", "https://open.medicijnhulp.example/settings/notifications"));
            }

            if (lastMigration < NewExtendedAlarmVersion)
            {
                DashboardCardFactory.GenerateWhatsNewExtendedAlarm();
            }

            if (lastMigration < VersionCode048)
            {
                _ = DashboardCardFactory.GenerateWhatsNewCard("Update van SelmeTia", "In deze nieuwe versie hebben we enkele veelgevraagde functionaliteiten toegevoegd.\n\nOnder anderen:" +
                    "\n- Staat u later op in het weekend? De tijden van momenten kunnen nu per dag anders worden ingesteld!" +
                    "\n- U kunt nu incidentele innames vooruit plannen, met een maximum van 1 dag. " +
                    "\n- Neemt u van een medicijn soms meer of minder in? Middels \"Invoer bij inname\" kunt u nu bij het innemen van een medicijn invoeren hoeveel u heeft ingenomen." +
                    "\n\nHeeft u vragen of ideeën? Laat het ons weten!",
                    new Models.UserDB.DashboardCardButton("Contact", "mailto:helpdesk@medicijnhulp.example"));
            }

            if (lastMigration < VersionCode049)
            {
                _ = DashboardCardFactory.GenerateWhatsNewCard("Update van SelmeTia", "In deze versie zijn een aantal problemen met het uitgebreid alarm opgelost. We hopen dat deze nu " +
                    "voor iedereen goed af gaat. Er zijn ook enkele andere foutjes opgelost." +
                    "\n\nVerschillende schermen in de app zijn gebruiksvriendelijker gemaakt. Het gaat om de volgende schermen:" +
                    "\n- Het momentenoverzicht, wanneer je klikt op schema aanpassen." +
                    "\n- Het scherm om je moment aan te passen." +
                    "\n- De eenmalige inname" +
                    "\n- En de medicijnselectie bij een apotheekbestelling",
                    new Models.UserDB.DashboardCardButton("Contact", "mailto:helpdesk@medicijnhulp.example"));
            }

            if (lastMigration < VersionCode052)
            {
                DashboardCardFactory.GenerateWhatsNewProfilePage();
            }
        }

        public static void ShowDebugNotifications(Context context, string text)
        {
        }
    }
}

using SelmeTia.Database;
using SelmeTia.Models;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.State.App;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SelmeTia.Controllers.Migrations
{
    public static class MigrationHelper
    {
        const string AppVersionKey = "APP_VERSION";

        /// <summary>
        /// Runs every migration when the stored version differs from appVersion, or on an apparent
        /// first install that already holds Intake rows but no Moment rows. Returns whether
        /// migrations ran.
        /// </summary>
        public static async Task<bool> Start(string appVersion)
        {
            var oldAppVersion = KeyValueStore.GetStringValue(AppVersionKey);
            var firstInstall = string.IsNullOrEmpty(oldAppVersion);

            // Treating a missing stored version as the current one keeps versionChanged false on a
            // first install.
            if (firstInstall)
                oldAppVersion = appVersion;

            var versionChanged = oldAppVersion != appVersion;

            bool didMigrate = false;
            if (versionChanged || (firstInstall && Intake.TotalCount > 0 && Moment.TotalCount == 0))
            {
                // Only call once in your app version when necessary (only when needed!)
                // All the migrations should only be used when needed for users with
                // an older version and upgrading needs to have a change in userdata.
                MonthlyPrescriptionWeekBreakingBugMigration.Migrate();
                // PersonalInfoMigrations and OldStartAndEndDateToNotesMigration return early once
                // their key is set, so calling them on every version change does nothing after the
                // first run.
                PersonalInfoMigrations.LocalToAzure();
                // Awaited so that the following migrations start only after intakes have been
                // converted to moments.
                await IntakeToMomentMigrations.Migrate();
                FormTypesOwnUserProductsMigrations.Migrate();
                FormsOnHistoryMigration.Migrate();
                OldStartAndEndDateToNotesMigration.Migrate(appVersion);
                CleaningForWelcomeFlow2019.Migrate();

                didMigrate = true;
            }

            // The version is written only after the migrations, so an exception thrown by one of
            // them leaves the old version stored and the migrations run again on the next start.
            if (firstInstall || versionChanged)
            {
                KeyValueStore.SetValue(AppVersionKey, appVersion);
            }

            var km = LocalDefaults.Instance.FirstInstallDate.Subtract(DateTime.Now).TotalDays;

            return didMigrate;
        }

        /// <summary>
        /// A migration is pending while its key has no stored value. Any value, such as "done",
        /// "not needed" or "newer install", marks it finished.
        /// </summary>
        public static bool ShouldMigrate(string type)
        {
            return KeyValueStore.GetStringValue(type) == null;
        }
        public static void SetMigrationsFirstInstall()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("First_Launch");

            // We need the app version to be set.
            KeyValueStore.SetValue(AppVersionKey, AppState.Current.AppVersion);

            // Each migration needs to set these keys here
            // It will skip these migrations on a first install.
            // Algorithmed changes should implement feature-specific migrations here.
            PersonalInfoMigrations.Skip();
            // On a first install each migration's key is set to "newer install", so a later
            // version change skips it for data created by this version.
            IntakeToMomentMigrations.Skip();
            FormTypesOwnUserProductsMigrations.Skip();
            FormsOnHistoryMigration.Skip();
            OldStartAndEndDateToNotesMigration.Skip();
            CleaningForWelcomeFlow2019.Skip();
        }
    }
}

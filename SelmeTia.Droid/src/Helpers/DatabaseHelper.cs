/*
 * Keeps one shared helper that upgrades stored app data and manages the SQLite files in the app's
 * personal folder. Migrate records the context and registers numbered steps with
 * DatabaseMigrationController. It runs those steps, then stamps LocalDefaults with database
 * version 4 and the installed app version. The steps move settings out of the "MyApp" and default
 * shared preferences into LocalDefaults and PersonalInfo, dropping each old key once it is copied.
 * CopyDatabaseTo and BackupUserDb replace a backup copy of the user database, and
 * MigrateMedicineDatabase hands an old database file to Migration and then deletes it.
 */
using System;
using System.IO;
using Android.Content;
using Android.Preferences;
using Newtonsoft.Json;
using SelmeTia.Api;
using SelmeTia.Database;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.PersonalInfo;
using SQLite;
using System.Collections.Generic;
using Android.Support.V4.Content;
using System.Linq;
using Android.Support.Design.Widget;
using Android.Opengl;
using Org.Json;
using SelmeTia.Models.Intakes;
using Java.Nio.Channels;
using Android.Webkit;
using Firebase.Iid;
using Android.Provider;
using Android.Database;

namespace SelmeTia.Droid.Helpers
{
    public class DatabaseHelper
    {
        /// <summary>
        /// Created lazily by GetInstance; the private constructor means this is the only instance
        /// handed out.
        /// </summary>
        static  DatabaseHelper _dbh;
        private static readonly object SyncObj = new object();

        public const string KEY_PHARMACY_JSON = "naw_pharmacy_json";
        public const string PREF_KEY_BACKUP_ENABLED = "pref_key_backup_enabled";

        public const string USER_DB_NAME = "User.sqlite";
        public const string USER_DB_BACKUP_NAME = "UserBackup.sqlite";
        public const string MEDICINE_DB_NAME = "Medicine.sqlite";
        private DatabaseHelper()
        {
        
        }
        
        public static DatabaseHelper GetInstance
        {

            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each creating one.
                if (_dbh == null)
                {
                    lock (SyncObj)
                    {
                        if (_dbh == null)
                        {
                            _dbh = CreateDatabaseHelper();
                        }
                    }
                }
                return _dbh;
            }
        }


        private static DatabaseHelper CreateDatabaseHelper()
        {
            return new DatabaseHelper();
        }




        /// <summary>
        /// Set by Migrate before any step runs; the step methods read it because the controller
        /// calls them with no arguments.
        /// </summary>
        private Context MigrationContext;
        public void Migrate(Context context)
        {
            MigrationContext = context;
            SetMigrations(context);
            // Runs the steps registered in SetMigrations; MigrationContext must already be set
            // here because those steps read it.
            DatabaseMigrationController.StartMigration(null);

            //store details about db version
            StoreNewDbDetails(context);
        }
        private void SetMigrations(Context migrationContext)
        {
            //Old Databases are 1
            DatabaseMigrationController.Migrations.Add(2,MigateToVersionTwo);
            DatabaseMigrationController.Migrations.Add(3,null); //This one is needed for the update method for old DB's.
            DatabaseMigrationController.Migrations.Add(4, MigrateToVersionFour);
        }

        private void MigateToVersionTwo()
        {
            ISharedPreferences preferences = MigrationContext.GetSharedPreferences("MyApp", FileCreationMode.Private);

            // Copies the stored crash-report consent into the analytics consent key, giving false
            // when no crash-report choice was ever stored.
            preferences.Edit().PutBoolean("wants_analytics_gdpr", preferences.GetBoolean("wants_crash_reports_gdpr", false)).Apply();
        }

        private void MigrateToVersionFour() 
        {
            //Migrate backup preference from context to sharedpreferences
            ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(MigrationContext);
            // A missing flag reads as false, so users with no stored choice end up with backup
            // disabled.
            LocalDefaults.Instance.BackupEnabled = preferences.GetBoolean(PREF_KEY_BACKUP_ENABLED, false);
            LocalDefaults.Instance.Save(true);
            // The old key is removed only after the value has been saved into LocalDefaults.
            preferences.Edit().Remove(PREF_KEY_BACKUP_ENABLED).Apply();

            //Migrate selected pharmacy
            ISharedPreferences oldPreferences = Android.App.Application.Context.GetSharedPreferences("MyApp", FileCreationMode.Private);
            // Reads from the same "MyApp" preferences file as the version two step, reached here
            // through the application context.
            string pharmacyJson = oldPreferences.GetString(KEY_PHARMACY_JSON, null);
            // Nothing moves when no pharmacy was stored; otherwise the JSON is turned into a
            // Pharmacy, and the old key is dropped after PersonalInfo is saved.
            if (pharmacyJson != null)
            {
                PersonalInfo.Instance.SelectedPharmacy = JsonConvert.DeserializeObject<Pharmacy>(pharmacyJson);
                PersonalInfo.Instance.Save(true);
                oldPreferences.Edit().Remove(KEY_PHARMACY_JSON).Apply();
            }
           
        }


        public void BackupUserDb(Context context)
        {
            CopyDatabaseTo(USER_DB_NAME, USER_DB_BACKUP_NAME, context);
        }

        public void StoreNewDbDetails(Context context)
        {
		    // Written as 4 whichever steps actually ran, matching the highest step registered in
		    // SetMigrations.
		    LocalDefaults.Instance.DataBaseVersion = 4;
            // Stored as UTC.
            LocalDefaults.Instance.VersionInstallDate = System.DateTime.Now.ToUniversalTime();
            // Both the version name and the version code come from the package info of the running
            // app.
            LocalDefaults.Instance.AppVersion = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            LocalDefaults.Instance.AppVersionCode = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
            LocalDefaults.Instance.Save(true);
        }

        
        public void CopyDatabaseTo(string originalDbName, string copyDbName, Context context)
		{
			var fromPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), originalDbName); // landing directory
			string toPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), copyDbName); // backup directory


			// With no source file nothing changes, and any earlier backup stays in place.
			if (File.Exists(fromPath))
			{
				// delete any old backup
				if (File.Exists(toPath)) File.Delete(toPath);

				// The old backup is already gone at this point, so a failed copy leaves no backup,
				// and the error is only logged. A failure in File.Delete above is outside the try
				// and reaches the caller.
				try
				{
					File.Copy(fromPath, toPath);
				}
                catch (Exception e)
                {
                    Logger.Log(e);
                }

			}
		}

        public void MigrateMedicineDatabase()
        {
            var dbFilePath = Path.Combine(System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.Personal), "SelmeTia.sqlite");

            // The second argument is sqlite-net's storeDateTimeAsTicks flag.
            var oldConn = new SQLiteConnection(dbFilePath, true);

            // MigrateOldDatabase requires progress and completion callbacks, but neither is used
            // here.
            MigrationUpdate migrationUpdateDelegate = (progress) =>
            {
                //ignore
            };

            MigrationComplete migrationCompleteDelegate = () =>
            {
                //ignore
            };

            Migration.MigrateOldDatabase(oldConn, migrationUpdateDelegate, migrationCompleteDelegate);
            // Runs only after MigrateOldDatabase returns; if that call throws, the delete is
            // skipped and the file stays.
            new Java.IO.File(dbFilePath).Delete();
        }
    }
}

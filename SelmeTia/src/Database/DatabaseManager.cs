/*
 * Holds the app's static SQLite connections and the Azure Mobile Apps offline store, and runs
 * syncing between that store and the server. Assigning a non-null connection to MedicineDb, UserDb
 * or CacheDb creates that database's tables. Assigning SyncedUserDb defines the synced tables,
 * changes the Client's date serialization and initializes its sync context, so Client must be set
 * before it. SyncTables pulls the 25 synced tables in a fixed order and can repeat the whole pass
 * when a listener asks. PushOnce sends queued local operations and settles the per-item errors
 * that the push reports. Both report start, progress, completion or failure through
 * SyncingUpdateListeners.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SelmeTia.Api;
using SelmeTia.Controllers.Migrations;
using SelmeTia.DI;
using SelmeTia.LocalCodeDelegates;
using SelmeTia.Models.CacheDB;
using SelmeTia.Models.MedicineDB;
using SelmeTia.Models.UserDB;
using SelmeTia.State.App;
using SelmeTia.State.Database;
using SelmeTia.Util;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace SelmeTia.Database {
    /// <summary>
    /// Every member is static, so the connections, the client, the push flag and the sync counters
    /// are shared across the whole process.
    /// </summary>
    public static class DatabaseManager {
        public const string CURRENT_INITIALDB_TIMESTAMP = "2019-12-12 17:33:00";

        /// <summary>
        /// One public lock object per database, named after its connection; no member of this class
        /// locks on any of them itself.
        /// </summary>
        public static object OldDbLocker = new object();
        public static object MedicineDbLocker = new object();
        public static object CacheDbLocker = new object();
        public static object UserDbLocker = new object();

        private static SQLiteConnection _olddb = null;

        /// <summary>
        /// Unlike the other connection properties, setting this one runs no table creation.
        /// </summary>
        public static SQLiteConnection OldDB {
            get => _olddb;
            set => _olddb = value;
        }

        private static SQLiteConnection _medicinedb = null;

        /// <summary>
        /// The field is assigned before CreateMedicineTables runs because that method reads the
        /// connection back through this property; assigning null only clears the field and touches
        /// no tables.
        /// </summary>
        public static SQLiteConnection MedicineDb {
            get => _medicinedb;
            set {
                _medicinedb = value;

                if (_medicinedb == null) {
                    return;
                }
                
                CreateMedicineTables();
            }
        }

        private static SQLiteConnection _userdb = null;

        /// <summary>
        /// Same pattern as MedicineDb: a non-null connection gets its local user tables created at
        /// once, and null just clears the field.
        /// </summary>
        public static SQLiteConnection UserDb {
            get => _userdb;
            set {
                _userdb = value;

                if (_userdb == null) {
                    return;
                }

                CreateUserTables();
            }
        }

        // Well this name is not very fitting anymore
        public class ErrorReport {
            /// <summary>
            /// Json.NET writes these properties under the lowercase keys given here; Content is a
            /// JToken so any JSON shape fits, and Timestamp is filled with the local DateTime.Now
            /// when the object is created.
            /// </summary>
            [JsonProperty("username")]
            public string Username { get; set; }
            [JsonProperty("title")]
            public string Title { get; set; }
            [JsonProperty("content")]
            public JToken Content { get; set; }
            [JsonProperty("timestamp")]
            public DateTime Timestamp { get; set; } = DateTime.Now;
        }

        /// <summary>
        /// Backing store for the offline sync database; it is also the store that PushOnce
        /// reinitializes and clears operations from.
        /// </summary>
        private static MobileServiceSQLiteStore _synceduserdb = null;

        /// <summary>
        /// The setter needs Client to be non-null, because it reads Client.SerializerSettings and
        /// Client.SyncContext right after defining the tables.
        /// </summary>
        public static MobileServiceSQLiteStore SyncedUserDb {
            get => _synceduserdb;
            set {
                _synceduserdb = value;

                if (_synceduserdb == null) {
                    return;
                }
                
                CreateSyncedUserTables();
                // With UTC handling, dates read from JSON come back as UTC kinds, which matches
                // dates being formatted to UTC when they are sent.
                Client.SerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
                // Yeah, losing timezones is nice and all, but time is far more important at this point - since we now format all dates to UTC on send.
                var converter = Client.SerializerSettings.Converters.FirstOrDefault(c => c is MobileServiceIsoDateTimeConverter);
                // The default ISO converter is swapped for SelmeTiaIsoDateTimeConverter only if it
                // is present; if no such converter is registered, the list is left as it is.
                if (converter != null) {
                    Client.SerializerSettings.Converters.Remove(converter);
                    Client.SerializerSettings.Converters.Add(new SelmeTiaIsoDateTimeConverter());
                }

                // The tables must be defined before the store is initialized, which is why this
                // runs last. Task.Run keeps the async work off the caller's synchronization
                // context while GetResult blocks the setter until initialization finishes.
                Task.Run(async () => await Client.SyncContext.InitializeAsync(_synceduserdb)).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Calls DeleteAll for each synced type in a fixed order, so that parents referenced by a
        /// foreign key are handled in the sequence described below.
        /// </summary>
        public static void DeleteAll() {
            // HistoryDay has a FK to HistoryMoment so the IDs must be sent in the right order. Deleting ensures there are no ID-collisions.
            // The same goes for HistoryMoment and HistoryProduct. HistoryProduct doesn't have any children so the order doesn't matter there
            SynchedBase<IntakeHistoryDay, IntakeHistoryDayTable, IntakeHistoryDayTable.Child>.DeleteAll();
            SynchedBase<IntakeHistoryMoment, IntakeHistoryMomentTable, IntakeHistoryMomentTable.Child>.DeleteAll();
            SynchedBase<IntakeHistoryProduct, IntakeHistoryProductTable, IntakeHistoryProductTable.Child>.DeleteAll();
            
            // Intake has a FK to UserMedicine and IntakeMoment so the they must be cleared from DB in the right order.
            // The same goes for IntakeMoment and ProductAmount.
            SynchedBase<UserProduct, UserProductTable, UserProductTable.Child>.DeleteAll();
            SynchedBase<Intake, IntakeTable, IntakeTable.Child>.DeleteAll();
            SynchedBase<IntakeMoment, IntakeMomentTable, IntakeMomentTable.Child>.DeleteAll();
            SynchedBase<ProductAmount, ProductAmountTable, ProductAmountTable.Child>.DeleteAll();

            // Each generic call names the type, its table type and that type's nested Child; for
            // types such as PersonalInfoPractitioner and SyncedDefaults the same class fills both
            // of the first two arguments.
            SynchedBase<Models.UserDB.PersonalInfo.PersonalInfo, Models.UserDB.PersonalInfo.PersonalInfoTable, Models.UserDB.PersonalInfo.PersonalInfoTable.Child>.DeleteAll();
            SynchedBase<Models.UserDB.PersonalInfo.PersonalInfoPractitioner, Models.UserDB.PersonalInfo.PersonalInfoPractitioner, Models.UserDB.PersonalInfo.PersonalInfoPractitioner.Child>.DeleteAll();
            SynchedBase<DashboardCard, DashboardCardTable, DashboardCardTable.Child>.DeleteAll();

            SynchedBase<KeyValueStore, KeyValueStoreTable, KeyValueStoreTable.Child>.DeleteAll();
            SynchedBase<SyncedDefaults, SyncedDefaults, SyncedDefaults.Child>.DeleteAll();

            SynchedBase<Models.UserDB.PersonalInfo.PersonalInfoAllergy, Models.UserDB.PersonalInfo.PersonalInfoAllergy, Models.UserDB.PersonalInfo.PersonalInfoAllergy.Child>.DeleteAll();
            SynchedBase<Models.UserDB.PersonalInfo.PersonalInfoIllness, Models.UserDB.PersonalInfo.PersonalInfoIllness, Models.UserDB.PersonalInfo.PersonalInfoIllness.Child>.DeleteAll();
            SynchedBase<Models.UserDB.PersonalInfo.PersonalInfoLabResult, Models.UserDB.PersonalInfo.PersonalInfoLabResult, Models.UserDB.PersonalInfo.PersonalInfoLabResult.Child>.DeleteAll();
            
            SynchedBase<TimeLineEntry, TimeLineEntryTable, TimeLineEntryTable.Child>.DeleteAll();
            SynchedBase<TimeLineEntryMedia, TimeLineEntryMedia, TimeLineEntryMedia.Child>.DeleteAll();
            SynchedBase<TimeLineEntryNEF_Attack, TimeLineEntryNEF_AttackTable, TimeLineEntryNEF_AttackTable.Child>.DeleteAll();
            SynchedBase<NEF_AttackMedicineIntake, NEF_AttackMedicineIntake, NEF_AttackMedicineIntake.Child>.DeleteAll();

            SynchedBase<ContentModule, ContentModuleTable, ContentModuleTable.Child>.DeleteAll();

            SynchedBase<Models.UserDB.FeelingScore.FeelingScoreType, Models.UserDB.FeelingScore.FeelingScoreTypeTable, Models.UserDB.FeelingScore.FeelingScoreTypeTable.Child>.DeleteAll();
            SynchedBase<Models.UserDB.FeelingScore.FeelingScoreEntry, Models.UserDB.FeelingScore.FeelingScoreEntryTable, Models.UserDB.FeelingScore.FeelingScoreEntryTable.Child>.DeleteAll();

            SynchedBase<Models.UserDB.Schedule.Prescription, Models.UserDB.Schedule.PrescriptionTable, Models.UserDB.Schedule.PrescriptionTable.Child>.DeleteAll();
            SynchedBase<Models.UserDB.Schedule.Moment, Models.UserDB.Schedule.MomentTable, Models.UserDB.Schedule.MomentTable.Child>.DeleteAll();
            SynchedBase<Models.UserDB.Schedule.MomentDoses, Models.UserDB.Schedule.MomentDosesTable, Models.UserDB.Schedule.MomentDosesTable.Child>.DeleteAll();
        }

        public static void SetJournalMode(SQLiteConnection conn) {
            try {
                string pragmaValue = conn.CreateCommand("PRAGMA journal_mode=TRUNCATE;").ExecuteScalar<string>();
                Logger.Log($"Completed to set journal_mode to: {pragmaValue}");
            } catch (Exception e) {
                Logger.Log($"Might have failed to set journal mode with exception: {e}");
            }
        }

        /// <summary>
        /// Every index here is non-unique (the last argument is false), so duplicate values in
        /// these columns stay allowed; the indexed columns are the foreign-key, date and lookup
        /// fields used to find rows.
        /// </summary>
        public static void CreateIndexes(SQLiteConnection conn) {
            conn.CreateIndex(KeyValueStore.TableName, nameof(KeyValueStore.Key), false);

            conn.CreateIndex(DashboardCard.TableName, nameof(DashboardCard.CardType), false);
            conn.CreateIndex(DashboardCard.TableName, nameof(DashboardCard.ObjectGuid), false);
            conn.CreateIndex(DashboardCard.TableName, nameof(DashboardCard.Position), false);
            conn.CreateIndex(DashboardCard.TableName, nameof(DashboardCard.ShowAt), false);
            conn.CreateIndex(DashboardCard.TableName, nameof(DashboardCard.Timestamp), false);
            conn.CreateIndex(DashboardCard.TableName, nameof(DashboardCard.RelevantUntil), false);

            conn.CreateIndex(IntakeHistoryProduct.TableName, nameof(IntakeHistoryProduct.HistoryMomentId), false);
            conn.CreateIndex(IntakeHistoryProduct.TableName, nameof(IntakeHistoryProduct.Taken), false);
            conn.CreateIndex(IntakeHistoryProduct.TableName, nameof(IntakeHistoryProduct.NotTaken), false);

            conn.CreateIndex(IntakeHistoryMoment.TableName, nameof(IntakeHistoryMoment.HistoryDayId), false);
            conn.CreateIndex(IntakeHistoryMoment.TableName, nameof(IntakeHistoryMoment.Hour), false);
            conn.CreateIndex(IntakeHistoryMoment.TableName, nameof(IntakeHistoryMoment.Minute), false);
            conn.CreateIndex(IntakeHistoryMoment.TableName, nameof(IntakeHistoryMoment.IntakeMomentId), false);

            conn.CreateIndex(IntakeHistoryDay.TableName, nameof(IntakeHistoryDay.Date), false);

            conn.CreateIndex(UserProduct.TableName, nameof(UserProduct.productGuid), false);

            conn.CreateIndex(Models.UserDB.FeelingScore.FeelingScoreEntry.TableName, nameof(Models.UserDB.FeelingScore.FeelingScoreEntry.PKBGuid), false);

            conn.CreateIndex(IntakeMoment.TableName, nameof(IntakeMoment.IntakeId), false);
            conn.CreateIndex(ProductAmount.TableName, nameof(ProductAmount.UserMedicineId), false);
            conn.CreateIndex(ProductAmount.TableName, nameof(ProductAmount.IntakeMomentId), false);

            conn.CreateIndex(TimeLineEntry.TableName, nameof(TimeLineEntry.PKBGuid), false);

            conn.CreateIndex(UserProduct.TableName, nameof(UserProduct.PKBGuid), false);
            conn.CreateIndex(UserProduct.TableName, nameof(UserProduct.Ean), false);
            conn.CreateIndex(UserProduct.TableName, nameof(UserProduct.productGuid), false);
            conn.CreateIndex(UserProduct.TableName, nameof(UserProduct.articleGuid), false);

            conn.CreateIndex(Models.UserDB.Schedule.Prescription.TableName, nameof(Models.UserDB.Schedule.Prescription._endDateMillis), false);

            // The primary id column of each synced table is indexed by the literal column name
            // "id" rather than through nameof.
            conn.CreateIndex(IntakeHistoryDay.TableName, "id", false);
            conn.CreateIndex(IntakeHistoryMoment.TableName, "id", false);
            conn.CreateIndex(IntakeHistoryProduct.TableName, "id", false);
            conn.CreateIndex(UserProduct.TableName, "id", false);
            conn.CreateIndex(Intake.TableName, "id", false);
            conn.CreateIndex(IntakeMoment.TableName, "id", false);
            conn.CreateIndex(ProductAmount.TableName, "id", false);
            conn.CreateIndex(Models.UserDB.PersonalInfo.PersonalInfo.TableName, "id", false);
            conn.CreateIndex(Models.UserDB.PersonalInfo.PersonalInfoPractitioner.TableName, "id", false);
            conn.CreateIndex(DashboardCard.TableName, "id", false);
            conn.CreateIndex(KeyValueStore.TableName, "id", false);
            conn.CreateIndex(SyncedDefaults.TableName, "id", false);
            conn.CreateIndex(Models.UserDB.PersonalInfo.PersonalInfoAllergy.TableName, "id", false);
            conn.CreateIndex(Models.UserDB.PersonalInfo.PersonalInfoIllness.TableName, "id", false);
            conn.CreateIndex(Models.UserDB.PersonalInfo.PersonalInfoLabResult.TableName, "id", false);
            conn.CreateIndex(TimeLineEntry.TableName, "id", false);
            conn.CreateIndex(TimeLineEntryMedia.TableName, "id", false);
            conn.CreateIndex(TimeLineEntryNEF_Attack.TableName, "id", false);
            conn.CreateIndex(NEF_AttackMedicineIntake.TableName, "id", false);
            conn.CreateIndex(ContentModule.TableName, "id", false);
            conn.CreateIndex(Models.UserDB.FeelingScore.FeelingScoreType.TableName, "id", false);
            conn.CreateIndex(Models.UserDB.Schedule.Prescription.TableName, "id", false);
            conn.CreateIndex(Models.UserDB.Schedule.Moment.TableName, "id", false);
            conn.CreateIndex(Models.UserDB.Schedule.MomentDoses.TableName, "id", false);
        }

        /// <summary>
        /// Starts in DisconnectedState, and other code can replace it since the field is public and
        /// writable.
        /// </summary>
        public static DatabaseState State = new DisconnectedState();

        /// <summary>
        /// Calls ClearCache on the SynchedBase instantiations listed here, then resets the
        /// LocalDefaults, SyncedDefaults and PersonalInfo singletons through their own Clear
        /// methods.
        /// </summary>
        public static void ClearAllCaches() {
            SynchedBase<IntakeHistoryDay, IntakeHistoryDayTable, IntakeHistoryDayTable.Child>.ClearCache();
            SynchedBase<IntakeHistoryMoment, IntakeHistoryMomentTable, IntakeHistoryMomentTable.Child>.ClearCache();
            SynchedBase<IntakeHistoryProduct, IntakeHistoryProductTable, IntakeHistoryProductTable.Child>.ClearCache();
            SynchedBase<UserProduct, UserProductTable, UserProductTable.Child>.ClearCache();
            SynchedBase<Intake, IntakeTable, IntakeTable.Child>.ClearCache();
            SynchedBase<IntakeMoment, IntakeMomentTable, IntakeMomentTable.Child>.ClearCache();
            SynchedBase<ProductAmount, ProductAmountTable, ProductAmountTable.Child>.ClearCache();
            SynchedBase<Models.UserDB.PersonalInfo.PersonalInfo, Models.UserDB.PersonalInfo.PersonalInfoTable, Models.UserDB.PersonalInfo.PersonalInfoTable.Child>.ClearCache();
            SynchedBase<Models.UserDB.PersonalInfo.PersonalInfoPractitioner, Models.UserDB.PersonalInfo.PersonalInfoPractitioner, Models.UserDB.PersonalInfo.PersonalInfoPractitioner.Child>.ClearCache();
            SynchedBase<DashboardCard, DashboardCardTable, DashboardCardTable.Child>.ClearCache();
            SynchedBase<KeyValueStore, KeyValueStoreTable, KeyValueStoreTable.Child>.ClearCache();
            SynchedBase<SyncedDefaults, SyncedDefaults, SyncedDefaults.Child>.ClearCache();
            SynchedBase<Models.UserDB.PersonalInfo.PersonalInfoAllergy, Models.UserDB.PersonalInfo.PersonalInfoAllergy, Models.UserDB.PersonalInfo.PersonalInfoAllergy.Child>.ClearCache();
            SynchedBase<Models.UserDB.PersonalInfo.PersonalInfoIllness, Models.UserDB.PersonalInfo.PersonalInfoIllness, Models.UserDB.PersonalInfo.PersonalInfoIllness.Child>.ClearCache();
            SynchedBase<Models.UserDB.PersonalInfo.PersonalInfoLabResult, Models.UserDB.PersonalInfo.PersonalInfoLabResult, Models.UserDB.PersonalInfo.PersonalInfoLabResult.Child>.ClearCache();
            SynchedBase<TimeLineEntry, TimeLineEntryTable, TimeLineEntryTable.Child>.ClearCache();
            SynchedBase<TimeLineEntryMedia, TimeLineEntryMedia, TimeLineEntryMedia.Child>.ClearCache();
            SynchedBase<TimeLineEntryNEF_Attack, TimeLineEntryNEF_AttackTable, TimeLineEntryNEF_AttackTable.Child>.ClearCache();
            SynchedBase<NEF_AttackMedicineIntake, NEF_AttackMedicineIntake, NEF_AttackMedicineIntake.Child>.ClearCache();
            SynchedBase<ContentModule, ContentModuleTable, ContentModuleTable.Child>.ClearCache();
            SynchedBase<Models.UserDB.FeelingScore.FeelingScoreType, Models.UserDB.FeelingScore.FeelingScoreTypeTable, Models.UserDB.FeelingScore.FeelingScoreTypeTable.Child>.ClearCache();
            SynchedBase<Models.UserDB.Schedule.Moment, Models.UserDB.Schedule.MomentTable, Models.UserDB.Schedule.MomentTable.Child>.ClearCache();
            SynchedBase<Models.UserDB.Schedule.MomentDoses, Models.UserDB.Schedule.MomentDosesTable, Models.UserDB.Schedule.MomentDosesTable.Child>.ClearCache();
            SynchedBase<Models.UserDB.Schedule.Prescription, Models.UserDB.Schedule.PrescriptionTable, Models.UserDB.Schedule.PrescriptionTable.Child>.ClearCache();
            LocalDefaults.Clear();
            SyncedDefaults.Clear();
            Models.UserDB.PersonalInfo.PersonalInfo.Clear();
        }

        /// <summary>
        /// Every overload ends in the three-argument version; this one adds an empty payload.
        /// </summary>
        private static void Log(string message) {
            Log(message, new Dictionary<string, string>());
        }

        /// <summary>
        /// Flattens a single push error into string extras; a missing Status becomes a null value
        /// under the "status" key rather than throwing.
        /// </summary>
        private static void Log(string message, MobileServiceTableOperationError error) {
            var extras = new Dictionary<string, string> {
                {"status", error.Status != null ? error.Status.ToString() : null},
                {"table", error.TableName },
                {"operation", error.OperationKind.ToString() },
                {"raw", error.RawResult },
            };

            // With no HTTP status to go on, the item, the Handled flag and the server result are
            // added so that the log entry still says what failed.
            if (error.Status == null) {
                extras.Add("item", error.Item?.ToString());
                extras.Add("handled", error.Handled.ToString());
                extras.Add("result", error.Result?.ToString());
            }

            Log(message, extras);
        }

        /// <summary>
        /// Logs at Error level through a CustomException built from the message and
        /// Environment.StackTrace, so the entry carries the caller's stack even though no exception
        /// was thrown.
        /// </summary>
        private static void Log(string message, Dictionary<string, string> payload) {
            Logger.Log(LogLevel.Error, new CustomException(message, Environment.StackTrace), payload);
        }

        /// <summary>
        /// SyncTables resets CurrentTableSync to 0 at the start of each pass; TotalTables is 25,
        /// the same as the PullAsync calls in SyncTables and the DefineTable calls in
        /// CreateSyncedUserTables.
        /// </summary>
        public static int CurrentTableSync = 0;
        public static int TotalTables = 25;   // New default
        /// <summary>
        /// Listeners are held in a weak collection, and both pulls and pushes report to it.
        /// </summary>
        public static WeakListenerCollection<IDatabaseSyncingUpdateListener> SyncingUpdateListeners = new WeakListenerCollection<IDatabaseSyncingUpdateListener>();

        /// <summary>
        /// Created lazily by PushOnce and reused for later pushes until StopPushing cancels it and
        /// sets it to null.
        /// </summary>
        public static CancellationTokenSource PushingCancellationTokenSource;
        // Can be called multiple times simultaneously and it is safe
        public static async Task SyncTables(CancellationToken cancellationToken = default) {
            // Login comes first, and cancellation is checked only once, here, before the loop;
            // after that the token only reaches the PullAsync calls.
            await DatabaseConnectionController.LoginIfNeeded();

            if (cancellationToken.IsCancellationRequested) {
                return;
            }

            bool shouldRestart;
            do {
                shouldRestart = false;
                // A fresh failure list on each pass means a retry reports only the tables that
                // failed in that attempt, and each PullAsync is given this list to add to.
                var failedTables = new List<string>();
                CurrentTableSync = 0;
                SyncingUpdateListeners.NotifiyListeners(l => l.SyncStarted());

                // Each pull is awaited before the next starts, so the order below is the order in
                // which rows arrive locally.
                await KeyValueStore.PullAsync(cancellationToken, failedTables);

                await IntakeHistoryDay.PullAsync(cancellationToken, failedTables);
                // Intake HistoryMomen references Day and must therefore be pulled after it so that no day exists that is not referenced
                await IntakeHistoryMoment.PullAsync(cancellationToken, failedTables);
                // Intake HistoryProduct references Moment and must therefore be pulled after it so that no day exists that is referenced
                await IntakeHistoryProduct.PullAsync(cancellationToken, failedTables);

                await UserProduct.PullAsync(cancellationToken, failedTables);

                await Intake.PullAsync(cancellationToken, failedTables);
                await IntakeMoment.PullAsync(cancellationToken, failedTables);
                await ProductAmount.PullAsync(cancellationToken, failedTables);

                await Models.UserDB.PersonalInfo.PersonalInfo.PullAsync(cancellationToken, failedTables);
                await Models.UserDB.PersonalInfo.PersonalInfoPractitioner.PullAsync(cancellationToken, failedTables);
                await Models.UserDB.PersonalInfo.PersonalInfoAllergy.PullAsync(cancellationToken, failedTables);
                await Models.UserDB.PersonalInfo.PersonalInfoIllness.PullAsync(cancellationToken, failedTables);
                await Models.UserDB.PersonalInfo.PersonalInfoLabResult.PullAsync(cancellationToken, failedTables);

                await TimeLineEntry.PullAsync(cancellationToken, failedTables);
                await TimeLineEntryMedia.PullAsync(cancellationToken, failedTables);
                await TimeLineEntryNEF_Attack.PullAsync(cancellationToken, failedTables);
                await NEF_AttackMedicineIntake.PullAsync(cancellationToken, failedTables);

                await DashboardCard.PullAsync(cancellationToken, failedTables);
                await ContentModule.PullAsync(cancellationToken, failedTables);

                await Models.UserDB.FeelingScore.FeelingScoreType.PullAsync(cancellationToken, failedTables);
                await Models.UserDB.FeelingScore.FeelingScoreEntry.PullAsync(cancellationToken, failedTables);

                await SyncedDefaults.PullAsync(cancellationToken, failedTables);

                await Models.UserDB.Schedule.Prescription.PullAsync(cancellationToken, failedTables);
                await Models.UserDB.Schedule.MomentDoses.PullAsync(cancellationToken, failedTables);
                await Models.UserDB.Schedule.Moment.PullAsync(cancellationToken, failedTables);

                // Only a pass with no failed table marks the local defaults as initialised, saves
                // them and runs migrations for the current app version before the listeners hear
                // SyncCompleted.
                if (failedTables.Count == 0) {
                    LocalDefaults.Instance.IsInitialised = true;
                    LocalDefaults.Instance.SaveWithoutChildren();
                    await MigrationHelper.Start(AppState.Current.AppVersion);
                  
                    SyncingUpdateListeners.NotifiyListeners(l => l.SyncCompleted());
                } else {
                    // The first listener decides: true restarts the whole pass from KeyValueStore,
                    // and false ends SyncTables with the failure already reported.
                    shouldRestart = await SyncingUpdateListeners.RequestFromFirstListener(l => l.SyncFailed(failedTables));
                }
            } while (shouldRestart);
        }

        // Will immediately continue and update the syncing listeners afterwards
        private static async void LogOperations() {
            // Runs as async void alongside the push, so PushOnce does not wait for it. It takes
            // the pending-operation count as a baseline and then polls every 100 ms while Pushing
            // is true, which PushOnce sets before starting it.
            try {
                StartingPendingOperations = Client.SyncContext.PendingOperations;
                if (StartingPendingOperations > 0) {
                    SyncingUpdateListeners.NotifiyListeners(l => l.SyncStarted());
                }
                // The loop ends on the first check after PushOnce clears Pushing, whether the push
                // succeeded or failed.
                while (Pushing) {
                    await Task.Delay(100).ConfigureAwait(false);
                    var currentPendingOps = Client.SyncContext.PendingOperations;
                    // Operations queued during the push raise the baseline so that done never goes
                    // negative; for example, with a baseline of 10 and 4 still pending, progress
                    // is 6 of 10, and if pending then rises to 12 the baseline becomes 12 and
                    // progress reads 0 of 12.
                    if (currentPendingOps > StartingPendingOperations) {
                        StartingPendingOperations = currentPendingOps;
                    }
                    if (StartingPendingOperations > 0) {
                        SyncingUpdateListeners.NotifiyListeners(l => l.SyncProgressUpdated(StartingPendingOperations - currentPendingOps, StartingPendingOperations));
                    }
                }
                // A push that started and stayed at zero pending operations sends no started,
                // progress or completed events.
                if (StartingPendingOperations > 0) {
                    SyncingUpdateListeners.NotifiyListeners(l => l.SyncCompleted());
                }
            } catch (Exception e) {
                // The catch keeps an exception inside this async void method from escaping, since
                // no caller can await it.
                Logger.Log($"Logging operations failed with exception: {e}");
            }
        }

        /// <summary>
        /// Volatile because the push task writes it and the polling loop in LogOperations reads it
        /// on other threads.
        /// </summary>
        private static volatile bool Pushing = false;
        /// <summary>
        /// The highest pending-operation count seen during the current push, used as the
        /// denominator for progress.
        /// </summary>
        private static long StartingPendingOperations = 0;

        // https://github.com/Azure/azure-mobile-apps-net-client/wiki/Offline:-Push-Operations
        // I.e. after canceling PushAsync(CancellationToken.None) can be re-initialized normally

        public static Task PushOnce() {
            // Existing token sources are reused, so a push started after StopPushing gets a new,
            // uncancelled source.
            if (PushingCancellationTokenSource == null) {
                PushingCancellationTokenSource = new CancellationTokenSource();
            }

            // Set before Task.Run so that LogOperations, started inside the task, sees Pushing as
            // true at its first check.
            Pushing = true;
            return Task.Run(async () => {
                try {
                    LogOperations();
                    // Login and PushAsync are skipped when nothing is queued, and in that case the
                    // last backup date is not updated.
                    if (Client.SyncContext.PendingOperations > 0) {
                        await DatabaseConnectionController.LoginIfNeeded();

                        await (Client.SyncContext.PushAsync(PushingCancellationTokenSource.Token)).ConfigureAwait(false);

                        // The backup date is recorded only when PushAsync returns without
                        // throwing.
                        LocalKeyValueStore.SetLastBackupDate(DateTime.Now);
                    }
                } catch (Exception exc) {
                    // Only MobileServicePushFailedException is handled; any other exception ends
                    // the task with nothing done besides clearing Pushing below.
                    if (exc is MobileServicePushFailedException pushException) {
                        //On 401 responses the token is probably expired - so throw an exception back to the presenter that deals with asking the user for credentials and possibly with fixing the sync operations
                        if (pushException.PushResult.Status == MobileServicePushStatus.CancelledByAuthenticationError) {
                            // An authentication cancel marks the current user's access token as
                            // expired, if one is present, so that it is not used as valid again.
                            var token = Container.Resolve<ICurrentApiUser>().UserAccessToken;
                            if (token != null) {
                                token.Expired();
                            }
                        } else if (pushException.PushResult.Status == MobileServicePushStatus.Complete) {
                            // A Complete status with an empty error list clears operations in
                            // state 1 from __operations, logs the case and reinitializes the sync
                            // context, blocking until that finishes.
                            if (pushException.PushResult.Errors.Count == 0) {
                                // Workaround for memory db leak, remove operation log entries after successfully completing the push operation
                                SyncedUserDb?.ExecuteQueryAsync("__operations", "delete from __operations where state = 1", null).GetAwaiter().GetResult();
                                
                                Log("Exception without errors", new Dictionary<string, string> {
                                    { "status", pushException.PushResult.Status.ToString() }
                                });
                                // Some exceptions throw an empty error result set for whatever reason.
                                Task.Run(async () => await Client.SyncContext.InitializeAsync(SyncedUserDb)).GetAwaiter().GetResult();
                            }
                            //Handle errors in the push result error set
                            foreach (var error in pushException.PushResult.Errors) {
                                // A 500 keeps the operation queued, with its item replaced by
                                // error.Item, instead of cancelling it.
                                if (error.Status == HttpStatusCode.InternalServerError) {
                                    Log("Internal server error", error);
                                    //500 response = Resolution: Must remove entries from db
                                    await error.UpdateOperationAsync(error.Item);
                                } else {
                                    // Other errors are settled by operation kind: Update cancels
                                    // and writes error.Item locally, and Delete cancels and drops
                                    // the local item.
                                    switch (error.OperationKind) {
                                        case MobileServiceTableOperationKind.Update:
                                            await error.CancelAndUpdateItemAsync(error.Item);
                                            break;
                                        case MobileServiceTableOperationKind.Delete:
                                            await error.CancelAndDiscardItemAsync();
                                            break;
                                        case MobileServiceTableOperationKind.Insert:
                                            // An Insert rejected with 409 Conflict is cancelled
                                            // and the local row set to error.Item; any other
                                            // insert failure keeps the operation queued with
                                            // error.Item.
                                            if (error.Status == HttpStatusCode.Conflict) {
                                                await error.CancelAndUpdateItemAsync(error.Item);
                                            } else {
                                                // Unknown - done because we can't support anything but arrays here
                                                await error.UpdateOperationAsync(error.Item);
                                            }
                                            break;
                                        // Any other operation kind logs the whole push exception
                                        // and is discarded, so it will not be retried.
                                        default:
                                            // When this happens we know someone added a new table operation type
                                            Logger.Log(LogLevel.Error, pushException);
                                            await error.CancelAndDiscardItemAsync();
                                            // Kommer til å leve med å ignorere denne feilen inntil de eventuelt skulle komme på batch deletes og inserts...
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Clearing the flag after the try block ends the LogOperations polling loop
                // whether the push succeeded, failed or was cancelled.
                Pushing = false;
            });
        }

        /// <summary>
        /// Called from the MedicineDb setter after the field is set; sqlite-net creates each table
        /// if it is missing.
        /// </summary>
        private static void CreateMedicineTables() {
            MedicineDb.CreateTable<Medicine>();
            MedicineDb.CreateTable<Product>();
            MedicineDb.CreateTable<Article>();
            MedicineDb.CreateTable<Barcode>();
            MedicineDb.CreateTable<Media>();
        }

        /// <summary>
        /// Registers the 25 synced table schemas with the offline store; this must happen before
        /// the sync context initializes the store, which the SyncedUserDb setter does next.
        /// </summary>
        private static void CreateSyncedUserTables() {
            SyncedUserDb.DefineTable<IntakeHistoryDayTable>();
            SyncedUserDb.DefineTable<IntakeHistoryMomentTable>();
            SyncedUserDb.DefineTable<IntakeHistoryProductTable>();
            SyncedUserDb.DefineTable<UserProductTable>();
            SyncedUserDb.DefineTable<IntakeTable>();
            SyncedUserDb.DefineTable<IntakeMomentTable>();
            SyncedUserDb.DefineTable<ProductAmountTable>();
            SyncedUserDb.DefineTable<Models.UserDB.PersonalInfo.PersonalInfoTable>();
            SyncedUserDb.DefineTable<Models.UserDB.PersonalInfo.PersonalInfoPractitioner>();
            SyncedUserDb.DefineTable<DashboardCardTable>();
            SyncedUserDb.DefineTable<KeyValueStoreTable>();
            SyncedUserDb.DefineTable<SyncedDefaults>();
            SyncedUserDb.DefineTable<Models.UserDB.PersonalInfo.PersonalInfoAllergy>();
            SyncedUserDb.DefineTable<Models.UserDB.PersonalInfo.PersonalInfoIllness>();
            SyncedUserDb.DefineTable<Models.UserDB.PersonalInfo.PersonalInfoLabResult>();
            SyncedUserDb.DefineTable<TimeLineEntryTable>();
            SyncedUserDb.DefineTable<TimeLineEntryMedia>();
            SyncedUserDb.DefineTable<TimeLineEntryNEF_AttackTable>();
            SyncedUserDb.DefineTable <NEF_AttackMedicineIntake>();
            SyncedUserDb.DefineTable<ContentModuleTable>();
            SyncedUserDb.DefineTable<Models.UserDB.FeelingScore.FeelingScoreTypeTable>();
            SyncedUserDb.DefineTable<Models.UserDB.FeelingScore.FeelingScoreEntryTable>();
            SyncedUserDb.DefineTable<Models.UserDB.Schedule.MomentTable>();
            SyncedUserDb.DefineTable<Models.UserDB.Schedule.MomentDosesTable>();
            SyncedUserDb.DefineTable<Models.UserDB.Schedule.PrescriptionTable>();
        }

        /// <summary>
        /// Tables kept only in the local user database, which neither SyncTables nor PushOnce
        /// touches.
        /// </summary>
        private static void CreateUserTables() {
            UserDb.CreateTable<LocalDefaults>();
            UserDb.CreateTable<ProductPhoto>();
            UserDb.CreateTable<AuditLogEntry>();
            UserDb.CreateTable<Models.UserDB.Order.OrderHistoryItem>();
            UserDb.CreateTable<Models.UserDB.Order.OrderProduct>();
            UserDb.CreateTable<Models.UserDB.Order.OrderStatus>();

            UserDb.CreateTable<Models.UserDB.PersonalInfo.PersonalInfoLocal>();
            UserDb.CreateTable<Models.UserDB.PersonalInfo.PersonalInfoEmergencyContact>();

            UserDb.CreateTable<SnoozedNotification>();
        }

        /// <summary>
        /// Called from the CacheDb setter once _cachedb holds a non-null connection.
        /// </summary>
        private static void CreateCacheTables() {
            CacheDb.CreateTable<MedicineCache>();
            CacheDb.CreateTable<ProductCache>();
            CacheDb.CreateTable<ArticleCache>();
            CacheDb.CreateTable<MediaCache>();
            CacheDb.CreateTable<ReadingsCache>();
        }

        /// <summary>
        /// Same pattern as the other connection properties: a non-null value creates the cache
        /// tables, and null only clears the field.
        /// </summary>
        public static SQLiteConnection CacheDb {
            get => _cachedb;
            set {
                _cachedb = value;

                if (_cachedb == null) {
                    return;
                }

                CreateCacheTables();
            }
        }
        
        /// <summary>
        /// Uses a Medicine row named "Paracetamol" as a check that lookups work; when it is found,
        /// nothing else runs.
        /// </summary>
        public static void CheckAndCreateMedicineIndexes() {
            var paracetamol = Models.MedicineDB.Base<Medicine>.TableQuery.Where(m => m.Name == "Paracetamol");
            if (paracetamol.Any()) {
                return;
            }

            try {
                // Rebuilds the indexes of the three main medicine tables; a failure is logged and
                // the check below still runs.
                MedicineDb.Execute("reindex Medicine");
                MedicineDb.Execute("reindex Article");
                MedicineDb.Execute("reindex Product");
            } catch (Exception e) {
                Logger.Log(LogLevel.Error, e);
            }

            // The same query is checked again after the reindex, and a miss is logged as an error
            // without throwing.
            if (!paracetamol.Any()) {
                Logger.Log(LogLevel.Error, new Exception("Reindex tables doesn't help in finding Paracetamol"));
            }

        }

        private static SQLiteConnection _cachedb;

        /// <summary>
        /// Must be assigned before SyncedUserDb, SyncTables or PushOnce are used, since all of them
        /// read its serializer settings or SyncContext.
        /// </summary>
        public static MobileServiceClient Client = null;

        /// <summary>
        /// Cancelling the token stops a PushAsync that is in progress; setting the source to null
        /// makes the next PushOnce create a new one.
        /// </summary>
        public static void StopPushing() {
            PushingCancellationTokenSource?.Cancel();
            PushingCancellationTokenSource = null;
        }
    }
}

/*
 * Schedules the app's reminder alarms with the Android AlarmManager, delivers them when they fire,
 * and re-arms snoozed or repeating reminders. The static Set*Alarm methods pack a request into an
 * Intent and queue it on this JobIntentService; OnHandleWork reconnects the database and hands the
 * request to the nested NotificationPlaningHelper. That helper cancels the alarms recorded for one
 * category, asks NotificationController for new ones, and registers each as a broadcast to
 * GeneralNotificationReceiver. It also records every alarm's GUID in a per-category string set in
 * default SharedPreferences. When an alarm fires, the receiver shows it and schedules the next
 * daily or weekly repeat. The snooze path (SnoozeReceiver, then SnoozeJob) re-schedules the same
 * alarm id a few minutes later.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using SelmeTia.Controllers;
using SelmeTia.Models.Helpers;
using SelmeTia.Util;
using Newtonsoft.Json;
using Notification = SelmeTia.Models.Helpers.Notification;
using Build = Android.OS.Build;
using BuildVersionCodes = Android.OS.BuildVersionCodes;
using Android.Content;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.App;
using SelmeTia.ViewModels.Schedule;
using Microsoft.AppCenter.Analytics;
using SelmeTia.Models;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Generic;
using SelmeTia.Droid.Services;
using Android.Util;

namespace SelmeTia.Droid.Helpers.Notifications
{
    /// <summary>
    /// JobIntentService work runs on a background thread; on Android O and later it is dispatched
    /// as a job, which is why the service is guarded by the job-binding permission.
    /// </summary>
    [Service(Permission = "android.permission.BIND_JOB_SERVICE")]
    public class GeneralNotificationHelper : JobIntentService
    {
#pragma warning disable S1104 // Fields should not have public accessibility
        /// <summary>
        /// Fixed ids for posted notifications and for PendingIntent request codes, for example
        /// mEditAlarmId for the edit-alarm activity intent.
        /// </summary>
        public const int mNotificationId = 1;
        public const int mNotificationFeelingId = 2;
        public const int mNotificationAdherenceId = 3;
        public const int mAlarmId = 4;
        public const int mEditAlarmId = 5;
        public const int mNotificationTimeZoneId = 6;
        public const int mNotificationUpdateProcessId = 7;
        public const int mNotificationMorningSummaryId = 8;
        public const int mNotificationEveningSummaryId = 9;
        public const int mNotificationWeeklySummaryId = 10;

        /// <summary>
        /// Negative ids stay apart from the positive ids above; mNotificationService is used as the
        /// foreground-service notification id in SnoozeJob.
        /// </summary>
        public const int mAdherenceId = -1;
        public const int mFollowMe = -2;
        public const int mPush = -3;
        public const int mNotificationService = -4;
        public const int mTakeMedicineService = -5;

        /// <summary>
        /// Leading digits for generated alarm ids and request codes; SetNewNotifications
        /// concatenates them with a list index, and prefixPlanner is the request code of the daily
        /// planner alarm.
        /// </summary>
        public const int prefixMedicationAlarms = 1;
        public const int prefixOtherAlarms = 2;
        public const int prefixPlanner = 3;
        private const int PREFIX_INTAKE = 10;
        private const int PREFIX_INTAKEMOMENT = 11;
        private const int PREFIX_FEELING = 12;
        private const int PREFIX_RETENTION = 15;
#pragma warning restore S1104 // Fields should not have public accessibility

        #region GeneralNotificationKeys
        /// <summary>
        /// Extra keys in camelCase form, kept apart from the uppercase scheduling extras below.
        /// </summary>
        public const string KEY_INTAKE_ID = "intakeID";
        public const string KEY_HISTORY_MOMENT_ID = "historyMomentID";
        public const string KEY_INTAKE_MOMENT_TICKS = "momentTimeTicks";
        public const string KEY_INTAKE_MEDICINE_AMOUNTS = "medicineAmounts";
        public const string KEY_PICTURE_ID = "resID";
        public const string KEY_ANALYTICS_CATEGORY = "anal_cat";
        public const string KEY_ANALYTICS_TAG = "anal_tag";
        public const string KEY_NOTIFICATION_ID = "notificationId";
        #endregion

        #region NotificationIntakeKeys
        /// <summary>
        /// Extra keys for alarm intents; the receiver reads EXTRA_NOTIFICATION and EXTRA_ALARMID
        /// back and copies all extras onto the intent that shows the notification.
        /// </summary>
        public const string EXTRA_NOTIFICATION = "NOTIFICATION";
        public const string EXTRA_NOTIFICATION_ID = "NOTIFICATIONID";
        public const string EXTRA_ALARMID = "ALARMID";
        public const string EXTRA_ALARM_GUID = "ALARM_GUID";
        public const string EXTRA_TIME_SCHEDULED = "TIME_SCHEDULED";

        /// <summary>
        /// Present only on bulk requests; OnHandleWork uses its presence to choose the category
        /// path.
        /// </summary>
        public const string EXTRA_TYPE_SCHEDULING = "SCHEDULE_TYPE";
        public const string EXTRA_TYPE_SCHEDULING_REASON = "SCHEDULE_REASON";

        public const string ACTION_SILENT = "SILENT";
        public const string ACTION_NON_SILENT = "NON-SILENT";
        #endregion

        private static GeneralNotificationHelper _generalNotificationHelper;

        #region general scheduling
        /// <summary>
        /// Queues scheduling of one alarm; the notification travels as JSON because Intent extras
        /// carry only primitive and parcelable values.
        /// </summary>
        public static void SetSingleAlarm(Context context, int alarmId, Notification notificationModel, long time, AlarmScheduleReason reason)
        {
            var intent = new Intent(context, typeof(GeneralNotificationHelper));
            intent.PutExtra(EXTRA_ALARMID, alarmId);
            intent.PutExtra(EXTRA_NOTIFICATION, JsonConvert.SerializeObject(notificationModel));
            intent.PutExtra(EXTRA_TIME_SCHEDULED, time);
            intent.PutExtra(EXTRA_TYPE_SCHEDULING_REASON, reason.ToString());

            EnqueueWork(context, intent);
        }

        /// <summary>
        /// Queues a full reschedule of both categories; the reason goes as its enum name and is
        /// parsed back by IntentToReasonEnum.
        /// </summary>
        public static void SetAllAlarms(Context context, AlarmScheduleReason reason)
        {
            var intent = new Intent(context, typeof(GeneralNotificationHelper));
            intent.PutExtra(EXTRA_TYPE_SCHEDULING, (int)NOTIFICATIONTYPES.All);
            intent.PutExtra(EXTRA_TYPE_SCHEDULING_REASON, reason.ToString());

            EnqueueWork(context, intent);
        }

        /// <summary>
        /// A null context is only logged here; the intent is still built and enqueued with it.
        /// </summary>
        public static void SetMedicineAlarms(Context context, AlarmScheduleReason reason)
        {
            if (context == null)
            {
                Logger.Log(LogLevel.Error, new CustomException("SetMedicineAlarms without Context", Environment.StackTrace), null);
            }
            var intent = new Intent(context, typeof(GeneralNotificationHelper));
            intent.PutExtra(EXTRA_TYPE_SCHEDULING, (int)NOTIFICATIONTYPES.Medication);
            intent.PutExtra(EXTRA_TYPE_SCHEDULING_REASON, reason.ToString());

            EnqueueWork(context, intent);
        }

        public static void SetOtherAlarms(Context context, AlarmScheduleReason reason)
        {
            var intent = new Intent(context, typeof(GeneralNotificationHelper));
            intent.PutExtra(EXTRA_TYPE_SCHEDULING, (int)NOTIFICATIONTYPES.Others);
            intent.PutExtra(EXTRA_TYPE_SCHEDULING_REASON, reason.ToString());

            EnqueueWork(context, intent);
        }

        /// <summary>
        /// Starts from Unknown, but on a failed parse Enum.TryParse overwrites the out value with
        /// the enum's default, so an unrecognised name does not necessarily yield Unknown.
        /// </summary>
        private static AlarmScheduleReason IntentToReasonEnum(Intent intent)
        {
            var reason = AlarmScheduleReason.Unknown;
            var reasonString = intent.GetStringExtra(EXTRA_TYPE_SCHEDULING_REASON);
            if (reasonString != null)
                Enum.TryParse(reasonString, out reason);
            return reason;
        }

        /// <summary>
        /// True only for one manufacturer string, compared case-insensitively, on API 26 or later.
        /// </summary>
        public static bool ShouldAdaptVolume()
        {
            return Build.Manufacturer.Equals("samsung", StringComparison.OrdinalIgnoreCase) && Build.VERSION.SdkInt >= BuildVersionCodes.O;
        }

        /// <summary>
        /// Every request uses the same job id constant, so JobIntentService places them in one
        /// queue and handles them one after another in OnHandleWork.
        /// </summary>
        private static void EnqueueWork(Context context, Intent work)
        {
            var jobClass = Java.Lang.Class.FromType(typeof(GeneralNotificationHelper));
            JobIntentService.EnqueueWork(context, new ComponentName(context, jobClass), Constants.JOB_ID_GENERAL_NOTIFICATION_HELPER, work);
        }

        /// <summary>
        /// Category selector stored as an int extra; All (0) is also what a missing or unreadable
        /// EXTRA_TYPE_SCHEDULING reads as.
        /// </summary>
        public enum NOTIFICATIONTYPES { All = 0, Medication = 1, Others = 2 };
        /// <summary>
        /// Chooses one of three paths: a single alarm when a notification extra is present, a
        /// category run when a type extra is present, otherwise both categories. Medication is
        /// always planned before Others, because only the Medication pass initialises the planning
        /// time and arms the planner alarm.
        /// </summary>
        protected override void OnHandleWork(Intent intent)
        {
            var reason = IntentToReasonEnum(intent);
            // The job may start in a fresh process, so the database is connected synchronously
            // before any planning reads from it.
            DatabaseConnectionHelper.Instance.Connect().GetAwaiter().GetResult();
            var planningHelper = new NotificationPlaningHelper(this);
            if (intent.HasExtra(EXTRA_NOTIFICATION))
            {
                try
                {
                    var alarmId = intent.GetIntExtra(EXTRA_ALARMID, 0);
                    var notificationModel = JsonConvert.DeserializeObject<Notification>(intent.GetStringExtra(EXTRA_NOTIFICATION));
                    var time = intent.GetLongExtra(EXTRA_TIME_SCHEDULED, 0);
                    planningHelper.SetSingleNotification(alarmId, notificationModel, time, reason);
                }
                catch (Exception e)
                {
                    // A bad JSON payload or scheduling error is reported rather than thrown, so
                    // the service does not crash on one faulty request.
                    CrashReporting.Instance.Report(this, e);
                }
            }
            else if (intent.HasExtra(EXTRA_TYPE_SCHEDULING))
            {
                var type = (NOTIFICATIONTYPES)intent.GetIntExtra(EXTRA_TYPE_SCHEDULING, 0);
                if (type == NOTIFICATIONTYPES.All)
                {
                    planningHelper.SetNotifications(NOTIFICATIONTYPES.Medication, reason);
                    planningHelper.SetNotifications(NOTIFICATIONTYPES.Others, reason);
                }
                else
                    planningHelper.SetNotifications(type, reason);
            }
            else
            {
                planningHelper.SetNotifications(NOTIFICATIONTYPES.Medication, reason);
                planningHelper.SetNotifications(NOTIFICATIONTYPES.Others, reason);
            }
        }

        /// <summary>
        /// Runs on the caller's thread instead of the job queue, and then stores the current moment
        /// as the last regular planning time.
        /// </summary>
        public static void RescheduleAllAlarms(Context context, AlarmScheduleReason reason)
        {
            var planningHelper = new NotificationPlaningHelper(context);
            planningHelper.SetNotifications(NOTIFICATIONTYPES.Medication, reason);
            planningHelper.SetNotifications(NOTIFICATIONTYPES.Others, reason);

            DailyAlarmSchedulerWorker.SaveLastRegularPlanning(context);
        }

        /// <summary>
        /// Synchronous form of SetSingleAlarm, used by SnoozeJob, which already runs on a worker
        /// thread.
        /// </summary>
        public static void SetSingleAlarmSynchronous(Context context, int alarmId, Notification notificationModel, long time, AlarmScheduleReason reason)
        {
            var planningHelper = new NotificationPlaningHelper(context);
            planningHelper.SetSingleNotification(alarmId, notificationModel, time, reason);
        }
        #endregion

        public static ISharedPreferences Preferences(Context context)
        {
            return PreferenceManager.GetDefaultSharedPreferences(context);
        }

        /// <summary>
        /// Called when an alarm fires. If the database is not connected, the trigger is first
        /// cached as a NotificationCacheLogObject. The alarm's GUID is then removed from its
        /// category set, so a later RemoveExistingNotifications no longer cancels it.
        /// </summary>
        public static void NotificationTriggered(Context context, Notification notification, string guid, bool isIntrusiveAlarm = false)
        {
            if (!DatabaseConnectionHelper.IsConnected)
            {
                var cacheLog = new NotificationCacheLogObject
                {
                    triggeredDate = DateTime.UtcNow,
                    guid = guid,
                    isIntrusive = isIntrusiveAlarm
                };
                NotificationCacheLogObject.Add(context, cacheLog);
            }

            // The key is the shared prefix plus the category name, for example the prefix followed
            // by "Medication"; it must match the key AddGuidToPrefs and SetNewNotifications write.
            var prefsKey = NotificationPlaningHelper.PREFS_LIST_NOTIFICATION_GUIDS + NotificationPlaningHelper.TypeToNotificationType(notification.Type).ToString();
            var prefs = Preferences(context);
            var guids = prefs.GetStringSet(prefsKey, new List<string>());
            guids.Remove(guid);
            prefs.Edit().PutStringSet(prefsKey, guids).Commit();
        }

        /// <summary>
        /// Opens the edit-alarm screen through the app's URI scheme; SetAlarm passes it as the
        /// AlarmClockInfo show intent, which the system uses when the user taps the upcoming alarm.
        /// </summary>
        public static PendingIntent EditAlarmPendingIntent(Context context)
        {
            var intent = new Intent();
            intent.SetAction(Intent.ActionView);
            intent.SetData(Android.Net.Uri.Parse(AppUri.EnumToPath(PathOptions.EditAlarm)));
            return PendingIntent.GetActivity(context, mEditAlarmId, intent, PendingIntentFlags.UpdateCurrent);
        }

        /// <summary>
        /// Plans again when the app's version code has risen since the last stored run. It also
        /// plans when prescriptions exist and the last regular planning is more than 36 hours old.
        /// </summary>
        public static void RemovePassedNotificationLogs(Context context, AlarmScheduleReason reason)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(context);
            // The stored version code is updated straight away, so only the first call after an
            // update counts as a new version.
            int versionCode = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
            bool isNewVersion = prefs.GetInt("LastMigrationExcecuted", 0) < versionCode;
            if (isNewVersion)
                prefs.Edit().PutInt("LastMigrationExcecuted", versionCode).Commit();

            bool planningOutdated = false;
            if (Models.UserDB.SynchedBase<Models.UserDB.Schedule.Prescription, Models.UserDB.Schedule.PrescriptionTable, Models.UserDB.Schedule.PrescriptionTable.Child>.GetAllIDs().Any())
            {
                // Example: last planning 40 hours ago gives TotalHours 40 > 36, so planning is
                // outdated; with no prescriptions this check is skipped.
                if (DateTime.Now.Subtract(DailyAlarmSchedulerWorker.LastRegularPlanning(context)).TotalHours > 36)
                    planningOutdated = true;
            }

            if (isNewVersion || planningOutdated)
            {
                // SetAllAlarms only enqueues the work, so the planning time saved on the next line
                // is written before the job has actually run.
                SetAllAlarms(context, reason);
                DailyAlarmSchedulerWorker.SaveLastRegularPlanning(context);
            }
        }

        /// <summary>
        /// Android vibration patterns alternate off and on durations in milliseconds, starting with
        /// a delay; here 0 means start at once. These are longer versions of GetVibrationPattern,
        /// and intensity "3" has no case here, so it falls to the default.
        /// </summary>
        public static long[] GetVibrationPatternLong(ISharedPreferences SP)
        {
            switch (SP.GetString("vibrateIntensity", "1"))
            {
                case "0":
                    // Intensity "0": 500 ms on and 300 ms off, repeated.
                    return new long[] { 0L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L, 500L, 300L };
                case "1":
                    // Intensity "1", the preference default: 1000 ms on and 500 ms off, repeated.
                    return new long[] { 0L, 1000L, 500L, 1000L, 500L, 1000L, 500L, 1000L, 500L, 1000L, 500L, 1000L, 500L, 1000L, 500L, 1000L, 500L, 1000L, 500L, 1000L, 500L, 1000L, 500L, 1000L, 500L };
                case "2":
                    // Intensity "2": 5000 ms on and 1000 ms off, four times.
                    return new long[] { 0L, 5000L, 1000L, 5000L, 1000L, 5000L, 1000L, 5000L, 1000L };
                default:
                    return new long[] { 100L, 100L, 100L };
            }
        }

        /// <summary>
        /// Reads the same "vibrateIntensity" preference, with default "1", as
        /// GetVibrationPatternLong.
        /// </summary>
        public static long[] GetVibrationPattern(ISharedPreferences SP)
        {
            return GetVibrationPattern(SP.GetString("vibrateIntensity", "1"));
        }

        /// <summary>
        /// Short patterns with the same rhythm per intensity, plus a quicker "3" pattern of 300 ms
        /// on and 100 ms off; any other value gives 100 ms off then 100 ms on, then 100 ms off.
        /// </summary>
        public static long[] GetVibrationPattern(string intensity)
        {
            switch (intensity)
            {
                case "0":
                    return new long[] { 0L, 500L, 300L, 500L, 300L, 500L, 300L };
                case "1":
                    return new long[] { 0L, 1000L, 500L, 1000L, 500L, 1000L, 500L };
                case "2":
                    return new long[] { 0L, 5000L, 1000L, 5000L, 1000L };
                case "3":
                    return new long[] { 0L, 300L, 100L, 300L, 100L, 300L, 100L };
                default:
                    return new long[] { 100L, 100L, 100L };
            }
        }

        /// <summary>
        /// Works for a single planning run; it holds the context, lazily created preference and
        /// AlarmManager handles, and the planning time chosen for the daily planner alarm.
        /// </summary>
        public class NotificationPlaningHelper
        {
            private Context _context;
            private ISharedPreferences _sharedPreferences;
            private AlarmManager _alarmManager;

            /// <summary>
            /// Prefix of the per-category GUID sets; the category name is appended to form the full
            /// key.
            /// </summary>
            internal const string PREFS_LIST_NOTIFICATION_GUIDS = "GeneralNotificationHelper_ListNotificationGuids";
            /// <summary>
            /// Stores the minute of the day, chosen at random once and reused afterwards, at which
            /// the daily planner alarm fires.
            /// </summary>
            internal const string PREFS_REGULAR_SCHEDULE_TIME = "GeneralNotificationHelper_RegularScheduleTime";

            public NotificationPlaningHelper(Context context)
            {
                _context = context;
            }

            /// <summary>
            /// Epoch milliseconds of the next planner run; 0 means not yet computed.
            /// SetNewNotifications may push it later to keep it clear of exact alarms.
            /// </summary>
            private long _preferedGeneralPlanningTime;

            private ISharedPreferences Prefs
            {
                get
                {
                    if (_sharedPreferences == null)
                        _sharedPreferences = Preferences(Application.Context);
                    return _sharedPreferences;
                }
            }

            private AlarmManager Manager
            {
                get
                {
                    if (_alarmManager == null)
                        _alarmManager = (AlarmManager)_context.GetSystemService(Context.AlarmService);
                    return _alarmManager;
                }
            }

            /// <summary>
            /// Order matters: old alarms of the category are cancelled first, then the planning
            /// time is computed, and only then are new alarms created. The planner alarm is armed
            /// last, after SetNewNotifications has moved the planning time away from exact alarms.
            /// </summary>
            public void SetNotifications(NOTIFICATIONTYPES types, AlarmScheduleReason reason)
            {
                if (_sharedPreferences == null)
                    _sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(_context);
                RemoveExistingNotifications(types, reason);
                if (types == NOTIFICATIONTYPES.Medication)
                    InitPlanningTime();
                SetNewNotifications(types, reason);
                if (types == NOTIFICATIONTYPES.Medication)
                    SetNotificationPlanner();
            }

            /// <summary>
            /// Computes the planning time only once per helper instance.
            /// </summary>
            private void InitPlanningTime()
            {
                if (_preferedGeneralPlanningTime < 1)
                {
                    int prefTime;
                    // using regular schedule time
                    if (!Prefs.Contains(PREFS_REGULAR_SCHEDULE_TIME))
                    {
                        int _9am = 540;
                        int _9pm = 1260;
                        // Random.Next excludes its upper bound, so the stored value is 540 to 1259
                        // minutes after midnight.
                        prefTime = new Random().Next(_9am, _9pm);
                        Prefs.Edit().PutInt(PREFS_REGULAR_SCHEDULE_TIME, prefTime).Commit();
                    }
                    else
                        prefTime = Prefs.GetInt(PREFS_REGULAR_SCHEDULE_TIME, 0);

                    // Example: prefTime 600 gives today 10:00; if it is already 11:00, the time
                    // moves to tomorrow 10:00.
                    var prefDateTime = DateTime.Today.AddMinutes(prefTime);
                    if (prefDateTime < DateTime.Now)
                        prefDateTime = prefDateTime.AddDays(1);

                    _preferedGeneralPlanningTime = prefDateTime.DateTimeToCal().TimeInMillis;
                }
            }

            /// <summary>
            /// Only the three medication types map to Medication; every other type, including
            /// future ones, is filed under Others. This choice picks the GUID set that tracks the
            /// alarm.
            /// </summary>
            internal static NOTIFICATIONTYPES TypeToNotificationType(NotificationType type)
            {
                switch (type)
                {
                    case NotificationType.MedicationBefore:
                    case NotificationType.MedicationWith:
                    case NotificationType.MedicationAfter:
                        return NOTIFICATIONTYPES.Medication;
                    default:
                        return NOTIFICATIONTYPES.Others;
                }
            }

            /// <summary>
            /// Adds the new GUID to the category's set. The alarm is exact only when the
            /// notification must be exact and is not silent.
            /// </summary>
            public void SetSingleNotification(int id, Notification notification, long time, AlarmScheduleReason reason)
            {
                var pi = NewAlarmIntent(id, notification, time, reason, guid => AddGuidToPrefs(TypeToNotificationType(notification.Type), guid));
                SetAlarm(time, pi, notification.MustExact && !notification.IsSilent);
            }

            private void AddGuidToPrefs(NOTIFICATIONTYPES types, string guid)
            {
                var prefsKey = PREFS_LIST_NOTIFICATION_GUIDS + types.ToString();
                Prefs.GetStringSet(prefsKey, new List<string>()).Add(guid);
            }

            #region canceling


            /// <summary>
            /// Works on a copy of the stored set, then removes the key entirely, so the category
            /// starts empty before SetNewNotifications writes its new ids.
            /// </summary>
            public void RemoveExistingNotifications(NOTIFICATIONTYPES types, AlarmScheduleReason reason)
            {
                var prefsKey = PREFS_LIST_NOTIFICATION_GUIDS + types.ToString();
                var oldGuids = Prefs.GetStringSet(prefsKey, new List<string>());
                var oldGuidsCopy = new List<string>();
                oldGuidsCopy.AddRange(oldGuids);

                bool shouldNotifyBoot = false, shouldNotifyOther = false;
                foreach (var guid in oldGuidsCopy)
                {
                    bool missedNotificationBoot, missedNotificationOther;
                    CancelAlarm(guid, reason, out missedNotificationBoot, out missedNotificationOther);
                    // The flags are OR-ed over all GUIDs, so at most one missed-moments notice is
                    // posted per call.
                    shouldNotifyBoot |= missedNotificationBoot;
                    shouldNotifyOther |= missedNotificationOther;
                }

                //Clear Prefs
                Prefs.Edit().Remove(prefsKey).Commit();

                // Notify after reboot
                if (shouldNotifyBoot)
                {
                    // Tapping the notice opens the main activity; it is posted under
                    // mNotificationId.
                    var pi = PendingIntent.GetActivity(_context, 0, new Intent(_context, typeof(SelmeTiaActivity)), PendingIntentFlags.UpdateCurrent);
                    var builder = ShowGeneralNotificationWork.MomentNotificationHelper.CreateIntakeNotification(_context,
                                                new Notification
                                                {
                                                    Message = "Inname medicijnen",
                                                    Summary = "Beste gebruiker, in de tijd dat uw toestel uit stond heeft u mogelijk momenten gemist. Klik om deze te bekijken.",
                                                    Icon = Models.Intakes.IconType.Success
                                                },
                                                pi);


                    var _notificationManager = _context.GetSystemService(Context.NotificationService) as NotificationManager;
                    _notificationManager?.Notify(mNotificationId, builder.Build());
                }
            }

            /// <summary>
            /// Cancels only when a matching PendingIntent was obtained.
            /// </summary>
            private void CancelAlarm(string id, AlarmScheduleReason reason, out bool missedNotificationBoot, out bool missedNotificationOther)
            {
                var pi = CancelAlarmIntent(id, reason, out missedNotificationBoot, out missedNotificationOther);
                if (pi != null)
                    Manager.Cancel(pi);
            }

            /// <summary>
            /// Both out flags start as false here, and the PendingIntent is built for
            /// GeneralNotificationReceiver with request code 0.
            /// </summary>
            private PendingIntent CancelAlarmIntent(string id, AlarmScheduleReason reason, out bool missedNotificationBoot, out bool missedNotificationOther)
            {
                missedNotificationBoot = false;
                missedNotificationOther = false;

                Intent AlarmIntent = new Intent(_context, typeof(GeneralNotificationReceiver));

                return PendingIntent.GetBroadcast(_context, 0, AlarmIntent, PendingIntentFlags.UpdateCurrent);
            }
            #endregion

            #region actual Scheduling
            /// <summary>
            /// A notification text preference equal to the built-in default string is treated as no
            /// custom message. NotificationController is limited to 50 alarms within three days
            /// from today.
            /// </summary>
            private void SetNewNotifications(NOTIFICATIONTYPES types, AlarmScheduleReason reason)
            {
                var defaultDisplayText = Prefs.GetString("notificationText", null);
                if (defaultDisplayText == _context.Resources.GetString(Resource.String.default_notification))
                    defaultDisplayText = null;

                var notificationController = new NotificationController
                {
                    IncludeDailySummaries = Prefs.GetBoolean("giveDailySummaries", true),
                    MaxNotifications = 50,
                    MaxDate = Date.Today.AddDays(3),
                    CustomMessage = defaultDisplayText
                };

                var notifications = new List<Notification>();
                int prefix = 0;
                switch (types)
                {
                    case NOTIFICATIONTYPES.Medication:
                        notifications = notificationController.GenerateMedicationAlarms();
                        prefix = prefixMedicationAlarms;
                        break;
                    case NOTIFICATIONTYPES.Others:
                        notifications = notificationController.GenerateOtherAlarms();
                        prefix = prefixOtherAlarms;
                        break;
                }

                var ids = new List<string>();
                foreach (var notification in notifications)
                {
                    // Id is the prefix digits followed by the list index; for example Medication
                    // index 12 gives "1" + "12" = 112. With at most 50 alarms, ids stay within
                    // 10–149 and 20–249.
                    var id = int.Parse(prefix.ToString() + notifications.IndexOf(notification).ToString());

                    var timeScheduled = notification.Date.DateTimeToCal().TimeInMillis;
                    // Keeps the planner at least 5 minutes from every exact alarm, moving it 1
                    // minute at a time. Example: planner 10:00 and exact alarm 10:03 moves it to
                    // 10:08, where the gap equals 5 minutes and the loop stops. For Others the
                    // planning time may still be 0, so this check does nothing.
                    while (notification.MustExact && Math.Abs(timeScheduled - _preferedGeneralPlanningTime) < 300000)
                        _preferedGeneralPlanningTime += 60000;

                    var pi = NewAlarmIntent(id, notification, timeScheduled, reason, guid => ids.Add(guid));
                    SetAlarm(timeScheduled, pi, notification.MustExact && !notification.IsSilent);
                }
                // Replaces the category's GUID set with the ids of the alarms just created.
                Prefs.Edit().PutStringSet(PREFS_LIST_NOTIFICATION_GUIDS + types.ToString(), ids).Commit();
            }

            /// <summary>
            /// Arms the DailyAlarmSchedulerReceiver at the planning time. The same intent and
            /// request code give an equal PendingIntent, so AlarmManager replaces the previous
            /// planner alarm instead of adding another.
            /// </summary>
            private void SetNotificationPlanner()
            {
                Intent alarmIntent = new Intent(_context, typeof(DailyAlarmSchedulerReceiver));
                var pi = PendingIntent.GetBroadcast(_context, prefixPlanner, alarmIntent, PendingIntentFlags.UpdateCurrent);
                SetAlarm(_preferedGeneralPlanningTime, pi, false);
            }

            /// <summary>
            /// The request code is the alarm id, so each id gets its own PendingIntent and a
            /// repeated id updates the old one. A fresh GUID goes into the extras and to the
            /// callback, which records it for later cancellation and for NotificationTriggered.
            /// </summary>
            private PendingIntent NewAlarmIntent(int id, Notification notification, long time, AlarmScheduleReason reason, Action<string> newLogGuid)
            {
                Intent alarmIntent = new Intent(_context, typeof(GeneralNotificationReceiver));
                alarmIntent.PutExtra(EXTRA_ALARMID, id);

                alarmIntent.PutExtra(EXTRA_NOTIFICATION, JsonConvert.SerializeObject(notification));
                alarmIntent.PutExtra(EXTRA_TIME_SCHEDULED, time);

                var guid = Guid.NewGuid().ToString();
                alarmIntent.PutExtra(EXTRA_ALARM_GUID, guid);
                newLogGuid?.Invoke(guid);

#pragma warning disable CS0618 // Type or member is obsolete
                return PendingIntent.GetBroadcast(_context, id, alarmIntent, PendingIntentFlags.UpdateCurrent);
#pragma warning restore CS0618 // Type or member is obsolete
            }

            /// <summary>
            /// Exact alarms use an alarm-clock entry, on by default, or exact wakeup alarms;
            /// SetExactAndAllowWhileIdle lets them fire in Doze on API 23 and later. Other alarms
            /// use Set, which may be batched and delayed.
            /// </summary>
            private void SetAlarm(long time, PendingIntent pi, bool exact)
            {
                if (exact)
                {
                    if (Prefs.GetBoolean("reminderAsAlarm", true))
                    {
                        Manager.SetAlarmClock(new AlarmManager.AlarmClockInfo(time, EditAlarmPendingIntent(_context)), pi);
                    }
                    else
                    {
                        if(Build.VERSION.SdkInt < BuildVersionCodes.M)
                        {
                            Manager.SetExact(AlarmType.RtcWakeup, time, pi);
                        }
                        else
                        {
                            Manager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, time, pi);
                        }

                    }
                }
                else
                {
                    Manager.Set(AlarmType.RtcWakeup, time, pi);
                }
                // Only exact alarms get the auto-repeat interval.
                if (exact)
                    setAutoRepeat(time, pi);
            }

            /// <summary>
            /// A preference value of "8" disables repeating. Any other value indexes the
            /// snoozetime_values array, whose entry is used as minutes with 10 as fallback; a parse
            /// or lookup error also falls back to 10 minutes.
            /// </summary>
            private void setAutoRepeat(long time, PendingIntent pi)
            {
                int autoRepeat = 0;

                try
                {
                    int selectedAutoRepeat = Int32.Parse(Preferences(Application.Context).GetString("alarmAutoRepeat", "8"));

                    if (selectedAutoRepeat == 8)
                    {
                        return;
                    }
                    else
                    {
                        autoRepeat = Application.Context.Resources.ObtainTypedArray(Resource.Array.snoozetime_values).GetInt(selectedAutoRepeat, 10);
                    }
                }
                catch (Exception) { autoRepeat = 10; }

                // Minutes become milliseconds; for example 10 gives 600000 ms between repeats.
                Manager.SetRepeating(AlarmType.RtcWakeup, time, autoRepeat * 1000 * 60, pi);

            }
            #endregion
        }

        public static readonly int[] FEELING_FIXED = new int[]
        {
            -11,
            -12,
            -13,
            -14,
            -15
        };
    }

    /// <summary>
    /// Target of every alarm scheduled by NotificationPlaningHelper; it shows the notification and
    /// re-arms repeating ones.
    /// </summary>
    [BroadcastReceiver(Enabled = true)]
    public class GeneralNotificationReceiver : BroadcastReceiver
    {
        #region Event/Interrupt-Notification Receiver
        /// <summary>
        /// Publishes the alarm through ShowGeneralNotificationWork with all original extras,
        /// including the GUID. For Daily or Weekly repeats that are not PrescriptionIncrease, it
        /// then queues the next occurrence under the same alarm id.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            // Pull out the notification and Id from the Intent.
            int id = intent.GetIntExtra(GeneralNotificationHelper.EXTRA_ALARMID, 0);
            var notification = JsonConvert.DeserializeObject<Notification>(intent.GetStringExtra(GeneralNotificationHelper.EXTRA_NOTIFICATION));

            long? timeScheduled = intent.GetLongExtra(GeneralNotificationHelper.EXTRA_TIME_SCHEDULED, 0);

            // Publish the notification.
            var intentWithNotification = ShowGeneralNotificationWork.GetBaseIntent(context, notification);
            intentWithNotification.PutExtras(intent.Extras);
            ShowGeneralNotificationWork.RunServiceOrJob(context, intentWithNotification, notification);

            if (notification.Repeat != NotificationRepeat.OnlyOnce &&
                notification.Type != NotificationType.PrescriptionIncrease)
            {
                // A snoozed alarm carries its OriginalDate, so the next repeat is counted from the
                // planned time, not from the snooze time.
                var repeatTime = GetRepeatTime(notification.OriginalDate ?? notification.Date, notification.Repeat);

                // MinValue means a repeat type with no interval; timeScheduled then keeps the
                // value read from the intent.
                if (repeatTime > DateTime.MinValue)
                    timeScheduled = repeatTime.DateTimeToCal().TimeInMillis;

                if (timeScheduled != 0)
                {
                    // Clearing OriginalDate makes the next occurrence an ordinary, unsnoozed
                    // alarm.
                    notification.Date = repeatTime;
                    notification.OriginalDate = null;
                    GeneralNotificationHelper.SetSingleAlarm(context, id, notification, timeScheduled.Value,
                        AlarmScheduleReason.AlarmReceiver);
                }
            }
        }

        /// <summary>
        /// Steps forward by 1 or 7 days until the time is no longer before now. Example: daily at
        /// 08:00 yesterday, with now at 08:00:05 today, gives today 08:00, still earlier, so the
        /// result is tomorrow 08:00.
        /// </summary>
        private static DateTime GetRepeatTime(DateTime alarmTime, NotificationRepeat repeatType)
        {
            DateTime now = DateTime.Now;

            int days;
            switch(repeatType)
            {
                case NotificationRepeat.Daily:
                    days = 1;
                    break;
                case NotificationRepeat.Weekly:
                    days = 7;
                    break;
                default:
                    return DateTime.MinValue;
            }
            while (alarmTime < now)
                alarmTime = alarmTime.AddDays(days);
            return alarmTime;
        }
        #endregion
    }

    #region Snooze Receiver
    /// <summary>
    /// Handles the snooze action of a shown alarm notification.
    /// </summary>
    [BroadcastReceiver(Enabled =true)]
    public class SnoozeReceiver : WakefulBroadcastReceiver
    {
        /// <summary>
        /// When started from the notification, it first dismisses the notification whose id the
        /// intent carries, then hands the payload to SnoozeJob.
        /// </summary>
        public override async void OnReceive(Context context, Intent intent)
        {
            if (intent.GetBooleanExtra("from_notification", false))
            {
                var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
                var notificationId = intent.GetIntExtra(GeneralNotificationHelper.EXTRA_NOTIFICATION_ID, 0);
                notificationManager.Cancel(notificationId);
            }

            var serializedNotification = intent.GetStringExtra("NOTIFICATION");
            var intakeMomentId = intent.GetStringExtra("MomentId");
            var alarmId = intent.GetIntExtra(GeneralNotificationHelper.EXTRA_ALARMID, 0);

            SnoozeJob.Schedule(context, serializedNotification, intakeMomentId, alarmId);
        }
    }
    #endregion

    #region Snooze Job
    [Service(Permission = "android.permission.BIND_JOB_SERVICE")]
    public class SnoozeJob : IntentService
    {
        private const string TAG = nameof(SnoozeJob);

        /// <summary>
        /// On API 26 and later a background start must be a foreground service, so SnoozeJob calls
        /// StartForeground at once in OnHandleIntent.
        /// </summary>
        public static void Schedule(Context context, string notification, string intakeMomentId, int alarmId)
        {
            var jobIntent = new Intent(context, typeof(SnoozeJob));
            var jc = Java.Lang.Class.FromType(typeof(SnoozeJob));

            jobIntent.PutExtra("NOTIFICATION", notification);
            jobIntent.PutExtra("MomentId", intakeMomentId);
            jobIntent.PutExtra(GeneralNotificationHelper.EXTRA_ALARMID, alarmId);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                context.StartForegroundService(jobIntent);
            }
            else
            {
                context.StartService(jobIntent);
            }
        }

        /// <summary>
        /// Looks up the snooze length, records the snooze and re-schedules the same alarm id at now
        /// plus that length.
        /// </summary>
        protected override void OnHandleIntent(Intent intent)
        {
            StartForeground();

            Fb.Log("med_alarm_notification_snoozed", null, null);
            DatabaseConnectionHelper.Instance.Connect().GetAwaiter().GetResult();

            // The preference is an index into snoozetime_values, default "2"; the entry gives
            // minutes, with 10 as fallback. For example 10 minutes gives 600 seconds.
            var selectedSnoozeTime = Int32.Parse(PreferenceManager.GetDefaultSharedPreferences(this).GetString("snoozeTime", "2"));
            var snoozeTime = Resources.ObtainTypedArray(Resource.Array.snoozetime_values).GetInt(selectedSnoozeTime, 10);

            var secondsToAlarm = 60 * snoozeTime;

            var notification = JsonConvert.DeserializeObject<Notification>(intent.GetStringExtra("NOTIFICATION"));
            NotificationController.AddSnoozedNotification(notification, secondsToAlarm);

            var alarmTime = DateTime.Now.AddSeconds(secondsToAlarm);
            // Only the first snooze saves the planned time, so repeated snoozes keep the original
            // base that GeneralNotificationReceiver uses for repeats.
            if (!notification.OriginalDate.HasValue)
                notification.OriginalDate = notification.Date;
            notification.Date = alarmTime;
            var id = intent.GetIntExtra(GeneralNotificationHelper.EXTRA_ALARMID, 0);

            GeneralNotificationHelper.SetSingleAlarmSynchronous(this, id, notification, alarmTime.DateTimeToCal().TimeInMillis, AlarmScheduleReason.Snooze);
            StopForeground(true);
        }

        /// <summary>
        /// Creates the channel before building the notification, since on API 26 and later a
        /// notification on a missing channel is not shown. The minimal-priority ongoing
        /// notification satisfies the foreground-service rule while the snooze is scheduled.
        /// </summary>
        void StartForeground()
        {
            NotificationChannelHelper.CreateChannel(this, "notification_service");

            var notification = new NotificationCompat.Builder(this, "notification_service")
                .SetOngoing(true)
                .SetContentTitle("SelmeTia")
                .SetContentText("Notificatie wordt gepland")
                .SetOngoing(true)
                .SetSmallIcon(Resource.Drawable.ic_icon_notification)
                .SetColor(ResourceHelper.GetInstance.GetColor(this, Resource.Color.notification_round_icon))
                .SetPriority(NotificationCompat.PriorityMin)
                .SetCategory(Android.App.Notification.CategoryService)
                .Build();
            StartForeground(GeneralNotificationHelper.mNotificationService, notification);
        }
    }
    #endregion

}

/*
 * Shows Android notifications for scheduled alarms. DoWork reads an alarm id and a JSON-serialized
 * Notification model from the intent extras. For types other than intake moments, it records the
 * trigger and refreshes intake history. It then switches on the type to one of the private
 * builders. Intake-moment alarms go through the nested MomentNotificationHelper, which either
 * starts an intrusive alarm or posts a grouped notification with Taken and Snooze actions.
 * GetBaseIntent and RunServiceOrJob share one priority test, so the intent built by the first
 * always targets the component the second starts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using SelmeTia.Controllers;
using SelmeTia.Droid.BroadcastReceivers;
using SelmeTia.Droid.Components.Generic;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.Models;
using SelmeTia.Models.Helpers;
using SelmeTia.Models.MedicineDB;
using SelmeTia.Models.UserDB;
using Newtonsoft.Json;
using SharedResources;

namespace SelmeTia.Droid.Services
{
    public partial class ShowGeneralNotificationWork
    {
        private const string TAG = "ShowGeneralNotificationWork";

        /// <summary>
        /// An alarm counts as priority only when it must fire exactly and is not silent. For
        /// example, MustExact true with IsSilent true gives false, so that alarm takes the job path
        /// rather than the service path.
        /// </summary>
        private static bool IsPrioAlarm(Models.Helpers.Notification model)
        {
            return model.MustExact && !model.IsSilent;
        }

        /// <summary>
        /// Picks the component the intent addresses. The caller adds its extras and hands the
        /// intent to RunServiceOrJob with the same model; since both methods branch on IsPrioAlarm,
        /// the started component matches the intent's target.
        /// </summary>
        public static Intent GetBaseIntent(Context context, Models.Helpers.Notification model)
        {
            if (IsPrioAlarm(model))
                return new Intent(context, typeof(ShowGeneralNotificationService));
            else
                return new Intent(context, typeof(ShowGeneralNotificationJob));
        }

        /// <summary>
        /// Priority alarms run in a service and all others in the job. Passing a different model
        /// here than the one given to GetBaseIntent could start a service with an intent aimed at
        /// the job class.
        /// </summary>
        public static void RunServiceOrJob(Context context, Intent intent, Models.Helpers.Notification model)
        {
            if (IsPrioAlarm(model))
            {
                // From Android O (API 26) background apps cannot start ordinary services, so
                // StartForegroundService is used there. Android then requires the service to call
                // StartForeground within a short time.
                if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
                    context.StartForegroundService(intent);
                else
                    context.StartService(intent);
            }
            else
            {
                // The job receives the intent unchanged, extras included, and later reaches DoWork
                // with it.
                ShowGeneralNotificationJob.Run(context, intent);
            }
        }

        /// <summary>
        /// Builds a sample intake notification from fixed resource texts, with a Taken action that
        /// carries no moment extras. It posts under GeneralNotificationHelper.mNotificationId, the
        /// same id used by pre-N moment alarms and by the migration notice, so any of these
        /// replaces the others.
        /// </summary>
        public static void ShowExampleIntakeNotification(Context context)
        {
            // The event is recorded before the notification is built, so it is logged even if
            // posting fails later.
            SelmeTiaEvent.ShowedTestNotification();
            Intent launchIntent = new Intent(context, typeof(SelmeTiaActivity));
            // Activity PendingIntents in this class use request code 0 and intents that differ
            // only in extras, which Android treats as one PendingIntent. With UpdateCurrent, the
            // extras from the most recent call replace those of earlier notifications still on
            // screen.
            PendingIntent launchPendingIntent = PendingIntent.GetActivity(context, 0, launchIntent, PendingIntentFlags.UpdateCurrent);
            Intent takenIntent = new Intent(context, typeof(IntakeTakenBroadcastReceiver));
            PendingIntent takenPendingIntent = PendingIntent.GetBroadcast(context, 0, takenIntent, PendingIntentFlags.UpdateCurrent);
            ISharedPreferences settings = PreferenceManager.GetDefaultSharedPreferences(context);
            string titleText = AppResources.TestNotificationTitle;
            string messageText = AppResources.TestNotificationMessage;
            // On Android O and later a notification posted to a channel that does not exist is not
            // shown, so the channel is created before the builder uses it.
            NotificationChannelHelper.CreateChannel(context, NotificationChannelHelper.MEDICINE_ALARMS_NORMAL);
            // Defaults is limited to Lights, so sound and vibration come only from the preference
            // checks below. PriorityMax and the alarm category rank the notification on pre-O
            // devices, where channels do not apply.
            NotificationCompat.Builder builder = new NotificationCompat.Builder(context, NotificationChannelHelper.MEDICINE_ALARMS_NORMAL)
                        .SetSmallIcon(Resource.Drawable.ic_notification_medicine)
                        .SetContentTitle(titleText)
                        .SetContentText(messageText)
                        .SetContentIntent(launchPendingIntent)
                        .SetColor((int)ResourceHelper.GetInstance.GetColor(context, Resource.Color.primary_light))
                        .SetDefaults((int)NotificationDefaults.Lights)
                        .SetPriority((int)Android.Support.V4.App.NotificationCompat.PriorityMax)
                        .SetCategory(Android.Support.V4.App.NotificationCompat.CategoryAlarm)
                        .SetAutoCancel(true)
                        .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.drug2));
            // BigText lets the full message show when the notification is expanded.
            NotificationCompat.BigTextStyle moreDetailStyle = new NotificationCompat.BigTextStyle();
            moreDetailStyle.BigText(AppResources.TestNotificationMessage);
            builder.SetStyle(moreDetailStyle);
            // The Taken broadcast has no moment id extras, so it carries nothing that identifies a
            // real intake.
            builder.AddAction(Resource.Drawable.ic_check, context.GetString(Resource.String.Taken), takenPendingIntent);
            //controle muziek of geluid
            if (settings.GetBoolean("notificationSoundEnabled", true))
            {
                // When no tone has been chosen, the fallback is the string form of the system
                // default notification URI. Either way the string is parsed back into a Uri for
                // SetSound.
                string notificationSelected = settings.GetString("notificationSelected", RingtoneManager.GetDefaultUri(RingtoneType.Notification).ToString());
                builder = builder.SetSound(Android.Net.Uri.Parse(notificationSelected));
            }
            //controle vibrate
            if (settings.GetBoolean("vibrateEnabled", true))
            {
                string vibrateInt = settings.GetString("vibrateIntensity", "1");

                // The vibration pattern is derived from the same settings object by
                // GeneralNotificationHelper.
                long[] pattern = GeneralNotificationHelper.GetVibrationPattern(settings);
                builder = builder.SetVibrate(pattern);
            }

            //Build notification
            Android.App.NotificationManager mNotificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;

            // If the system service cannot be cast to NotificationManager, the null-conditional
            // call skips posting without throwing.
            mNotificationManager?.Notify(GeneralNotificationHelper.mNotificationId, builder.Build());
        }

        /// <summary>
        /// Entry point for both the service and the job. When a database migration is pending, it
        /// shows only the migration notice and returns before reading any extras.
        /// </summary>
        public async Task DoWork(Context context, Intent intent)
        {
            if (StartupHelper.NeedDatabaseMigration())
            {
                ShowDatebaseMigrationNotification(context);
                return;
            }

            // ALARMID falls back to 0 when absent. NOTIFICATION must hold the serialized model;
            // Json.NET throws ArgumentNullException when given a null string.
            int id = intent.GetIntExtra("ALARMID", 0);
            Models.Helpers.Notification notificationModel = JsonConvert.DeserializeObject<Models.Helpers.Notification>(intent.GetStringExtra("NOTIFICATION"));
            // Moment alarms record their trigger inside MomentNotificationHelper together with the
            // intrusive flag. Only the other types are marked here, always with intrusive set to
            // false.
            if (notificationModel.Type != NotificationType.Moment && notificationModel.Type != NotificationType.MomentSnooze)
            {
                GeneralNotificationHelper.NotificationTriggered(context, notificationModel, intent.GetStringExtra("ALARM_GUID"), false);
                // The connection is awaited before the history update, so that UpdateHistory runs
                // against an open database.
                await DatabaseConnectionHelper.Instance.Connect();
                await IntakeHistoryController.UpdateHistory();
            }
            
            // Types without a case, and types whose case only breaks, post nothing after the
            // bookkeeping above.
            switch(notificationModel.Type)
            {
                // A snoozed repeat takes the same path as the first alarm. The type only changes
                // which extra key carries the moment guid.
                case NotificationType.Moment:
                case NotificationType.MomentSnooze:
                    ShowMomentNotification(context, id, notificationModel, intent);
                    break;
                case NotificationType.AdherencePrompt:
                    ShowAdherenceNotification(context, notificationModel);
                    break;
                case NotificationType.ConditionPrompt:
                    ShowFeelingNotification(context, notificationModel);
                    break;
                case NotificationType.GeneralRetention:
                    ShowRetentionNotification(context, notificationModel);
                    break;
                // Morning and weekly summaries share one builder. Inside it, the type and the hour
                // of the model's Date choose between the weekly, evening and morning variants.
                case NotificationType.MorningSummary:
                case NotificationType.WeeklySummary:
                    ShowDailySummaryNotification(context, id, notificationModel);
                    break;
                case NotificationType.EndOfEducation:
                    break;
                case NotificationType.EducationProgress_1:
                    break;
                case NotificationType.EducationProgress_2:
                    break;
                case NotificationType.TestNotification:
                    break;
            }
        }

        public async Task<string> ObtainNewAuthTokenFromAPI(TaskCompletionSource<string> tcs)
        {            
            await new Task(null);
            return "";
        }

        /// <summary>
        /// Posts a plain text message under fixed id 3, the same id as the retention notification,
        /// so each replaces the other. NotificationDefaults.All lets the system add its default
        /// sound, vibration and lights.
        /// </summary>
        private void ShowSimpleNotification(Context context, string Text)
        {
            Intent launchIntent = new Intent(context, typeof(SelmeTiaActivity));
            // OneShot makes the launch PendingIntent usable only once.
            PendingIntent launchPendingIntent = PendingIntent.GetActivity(context, 0, launchIntent, PendingIntentFlags.OneShot);
            ResourceHelper resourceHelper = ResourceHelper.GetInstance;
            NotificationChannelHelper.CreateChannel(context, NotificationChannelHelper.SELMETIA_MESSAGES);
            NotificationCompat.Builder builder = new NotificationCompat.Builder(context, NotificationChannelHelper.SELMETIA_MESSAGES)
                        .SetSmallIcon(Resource.Drawable.ic_notification_medicine)
                        .SetContentTitle("SelmeTia")
                        .SetContentText(Text)
                        .SetStyle(new NotificationCompat.BigTextStyle()
                                .BigText(Text))
                        .SetContentIntent(launchPendingIntent)
                        .SetColor((int)resourceHelper.GetColor(context, Resource.Color.primary_light))
                        .SetDefaults((int)NotificationDefaults.All)
                        .SetAutoCancel(true);
            NotificationManager mNotificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            mNotificationManager.Notify(3, builder.Build());
        }
        /// <summary>
        /// Retention message whose tap opens the main activity with a post-trigger action and
        /// analytics category and tag as extras. It shares id 3 with ShowSimpleNotification.
        /// </summary>
        private void ShowRetentionNotification(Context context, Models.Helpers.Notification notificationModel)
        {
            Intent launchIntent = new Intent(context, typeof(SelmeTiaActivity));
            // These extras land on the request-code-0 launch PendingIntent shared with the other
            // launch intents, and UpdateCurrent overwrites its extras.
            launchIntent.PutExtra("POST_TRIGGER_KEY", notificationModel.PostTriggerAction);
            launchIntent.PutExtra("anal_cat", notificationModel.AnalyticsCategory);
            launchIntent.PutExtra("anal_tag", notificationModel.AnalyticsTag);

            PendingIntent launchPendingIntent = PendingIntent.GetActivity(context, 0, launchIntent, PendingIntentFlags.UpdateCurrent);
            ResourceHelper resourceHelper = ResourceHelper.GetInstance;
            NotificationChannelHelper.CreateChannel(context, NotificationChannelHelper.SELMETIA_MESSAGES);
            NotificationCompat.Builder builder = new NotificationCompat.Builder(context, NotificationChannelHelper.SELMETIA_MESSAGES)
                        .SetSmallIcon(Resource.Drawable.ic_notification_medicine)
                        .SetContentTitle("SelmeTia")
                        .SetContentText(notificationModel.Message)
                        .SetStyle(new NotificationCompat.BigTextStyle()
                                .BigText(notificationModel.Message))
                        .SetContentIntent(launchPendingIntent)
                        .SetColor((int)resourceHelper.GetColor(context, Resource.Color.primary_light))
                        .SetDefaults((int)NotificationDefaults.All)
                        .SetAutoCancel(true);
            NotificationManager mNotificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            mNotificationManager.Notify(3, builder.Build());
        }
        /// <summary>
        /// Adherence prompt with a plain launch intent, posted under its own id from
        /// GeneralNotificationHelper so it sits beside the other kinds.
        /// </summary>
        private void ShowAdherenceNotification(Context context, Models.Helpers.Notification notificationModel)
        {
            Intent launchIntent = new Intent(context, typeof(SelmeTiaActivity));
            PendingIntent launchPendingIntent = PendingIntent.GetActivity(context, 0, launchIntent, PendingIntentFlags.UpdateCurrent);
            ResourceHelper resourceHelper = ResourceHelper.GetInstance;
            NotificationChannelHelper.CreateChannel(context, NotificationChannelHelper.SELMETIA_MESSAGES);
            NotificationCompat.Builder builder = new NotificationCompat.Builder(context, NotificationChannelHelper.SELMETIA_MESSAGES)
                        .SetSmallIcon(Resource.Drawable.ic_notification_medicine)
                        .SetContentTitle("SelmeTia")
                        .SetContentText(notificationModel.Message)
                        .SetStyle(new NotificationCompat.BigTextStyle()
                                .BigText(notificationModel.Message))
                        .SetContentIntent(launchPendingIntent)
                        .SetColor((int)resourceHelper.GetColor(context, Resource.Color.primary_light))
                        .SetDefaults((int)NotificationDefaults.All)
                        .SetAutoCancel(true);
            NotificationManager mNotificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            mNotificationManager.Notify(GeneralNotificationHelper.mNotificationAdherenceId, builder.Build());
        }
        /// <summary>
        /// Condition prompt whose launch intent sets from_feel_notification, which lets the opened
        /// activity tell that the tap came from this notification.
        /// </summary>
        private void ShowFeelingNotification(Context context, Models.Helpers.Notification notificationModel)
        {
            Intent launchIntent = new Intent(context, typeof(SelmeTiaActivity));
            launchIntent.PutExtra("from_feel_notification", true);
            PendingIntent launchPendingIntent = PendingIntent.GetActivity(context, 0, launchIntent, PendingIntentFlags.UpdateCurrent);
            ResourceHelper resourceHelper = ResourceHelper.GetInstance;

            NotificationChannelHelper.CreateChannel(context, NotificationChannelHelper.SELMETIA_MESSAGES);
            // This builder sets no BigTextStyle, so the message shows only as single-line content
            // text. PriorityDefault and the event category rank it below the alarm-style
            // notifications on pre-O devices.
            NotificationCompat.Builder builder = new NotificationCompat.Builder(context, NotificationChannelHelper.SELMETIA_MESSAGES)
                        .SetSmallIcon(Resource.Drawable.ic_notification_medicine)
                        .SetContentTitle("SelmeTia")
                        .SetContentText(notificationModel.Message)
                        .SetContentIntent(launchPendingIntent)
                        .SetColor((int)resourceHelper.GetColor(context, Resource.Color.primary_light))
                        .SetDefaults((int)NotificationDefaults.All)
                        .SetPriority((int)Android.Support.V4.App.NotificationCompat.PriorityDefault)
                        .SetCategory(Android.Support.V4.App.NotificationCompat.CategoryEvent)
                        .SetAutoCancel(true);
            NotificationManager mNotificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            mNotificationManager.Notify(GeneralNotificationHelper.mNotificationFeelingId, builder.Build());
        }

        public partial class MomentNotificationHelper
        {
            /// <summary>
            /// Last moment notification id handed out in this process. The value 0 means it has not
            /// yet been loaded from preferences. It is static, so all helper instances draw from
            /// one sequence.
            /// </summary>
            private static int _id = 0;
            /// <summary>
            /// Guards _id, so two alarms handled at the same time never receive the same id.
            /// </summary>
            private static object notificationIdLock = new object();

            /// <summary>
            /// Per-alarm state set once in the constructor and read by the intent builders below.
            /// </summary>
            private readonly Context Context;
            private readonly Intent Intent;
            private readonly Models.Helpers.Notification NotificationModel;
            private readonly int Id;
            /// <summary>
            /// Cached alarmIntrusive preference; null means it has not been read yet.
            /// </summary>
            private bool? _isIntrusiveAlarm = null;

            /// <summary>
            /// Holds the same group key as the literal that CreateIntakeNotification passes to
            /// SetGroup.
            /// </summary>
            const string _groupKeyMomentNotification = "nl.gartania.selmetia.moment_notification";

            /// <summary>
            /// Returns the next id in the range 10000 to 20000 and stores it with Apply. For
            /// example, a stored 10000 (or no stored value) gives 10001. A stored 20000 increments
            /// to 20001, exceeds the limit and resets to 10000, which is returned. Preferences are
            /// read only when _id is 0, so later calls in the same process use the in-memory
            /// counter.
            /// </summary>
            private int getMomentNotificationId()
            {
                ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Context);

                lock (notificationIdLock)
                {
                    if (_id == 0)
                        _id = sharedPreferences.GetInt("lastNotificationId", 10000);

                    _id++;
                    if (_id > 20000)
                        _id = 10000;

                    sharedPreferences.Edit().PutInt("lastNotificationId", _id).Apply();
                    return _id;
                }
            }

            /// <summary>
            /// Only stores the arguments. Preferences are read lazily by the members that need
            /// them.
            /// </summary>
            public MomentNotificationHelper(Context context, Intent intent, int id, Models.Helpers.Notification notificationModel)
            {
                Context = context;
                Intent = intent;
                NotificationModel = notificationModel;
                Id = id;
            }

            /// <summary>
            /// Reads alarmIntrusive (default false) on first access and caches it. The first value
            /// read stays fixed for the rest of this helper's life.
            /// </summary>
            public bool IsIntrusiveAlarm
            {
                get
                {
                    if (_isIntrusiveAlarm == null)
                        _isIntrusiveAlarm = PreferenceManager.GetDefaultSharedPreferences(Context).GetBoolean("alarmIntrusive", false);
                    return _isIntrusiveAlarm.Value;
                }
            }

            public void SetNotificationTriggered()
            {
                // Passes the intrusive flag and ALARM_GUID extra along with the model, unlike
                // DoWork, which always passes false.
                GeneralNotificationHelper.NotificationTriggered(Context, NotificationModel, Intent.GetStringExtra("ALARM_GUID"), IsIntrusiveAlarm);
            }

            /// <summary>
            /// Runs only when GeneralNotificationHelper allows it. The alarmVolPref value -1 means
            /// no level was chosen, so the volume is left unchanged.
            /// </summary>
            public void AdaptVolume()
            {
                if (GeneralNotificationHelper.ShouldAdaptVolume())
                {
                    int desiredVol = PreferenceManager.GetDefaultSharedPreferences(Context).GetInt("alarmVolPref", -1);
                    if (desiredVol != -1)
                    {
                        // Sets the alarm stream to the stored level. Flags 0 means no volume UI is
                        // shown and no feedback sound is played.
                        AudioManager audManager = (AudioManager)Context.GetSystemService(Context.AudioService);
                        audManager.SetStreamVolume(Android.Media.Stream.Alarm,
                        desiredVol, 0);
                    }
                }
            }

            /// <summary>
            /// The request code equals the notification id, so each posted notification gets its
            /// own broadcast PendingIntent. The receiver gets that id through NOTIFICATIONID. The
            /// guid goes under MomentId for a first alarm and under HistoryMomentId for a snooze
            /// repeat.
            /// </summary>
            private PendingIntent CreateTakenIntent(int requestCode)
            {
                Intent takenIntent = new Intent(Context, typeof(IntakeTakenBroadcastReceiver));
                takenIntent.PutExtra("NOTIFICATIONID", requestCode);
                takenIntent.PutExtra(NotificationModel.Type == NotificationType.Moment ? "MomentId" : "HistoryMomentId", NotificationModel.ObjectGuid);
                takenIntent.PutExtra("NOTIFICATION", JsonConvert.SerializeObject(NotificationModel));
                return PendingIntent.GetBroadcast(Context, requestCode, takenIntent, PendingIntentFlags.UpdateCurrent);
            }

            /// <summary>
            /// Shares the request code with the Taken intent, but it targets a different receiver,
            /// so the two stay separate PendingIntents.
            /// </summary>
            private PendingIntent CreateSnoozeIntent(int requestCode)
            {
                Intent snoozeIntent = new Intent(Context, typeof(SnoozeReceiver));
                snoozeIntent.PutExtra("NOTIFICATIONID", requestCode);
                // The original extras (ALARM_GUID among them) are copied first. The explicit puts
                // that follow then overwrite keys with the same name, such as ALARMID and
                // NOTIFICATION.
                snoozeIntent.PutExtras(Intent.Extras);
                snoozeIntent.PutExtra("from_notification", true);
                snoozeIntent.PutExtra(NotificationModel.Type == NotificationType.Moment ? "MomentId" : "HistoryMomentId", NotificationModel.ObjectGuid);
                snoozeIntent.PutExtra("ALARMID", Id);
                snoozeIntent.PutExtra("NOTIFICATION", JsonConvert.SerializeObject(NotificationModel));
                return PendingIntent.GetBroadcast(Context, requestCode, snoozeIntent, PendingIntentFlags.UpdateCurrent);
            }

            /// <summary>
            /// On Android N and later each moment gets a fresh id, so several can stay on screen as
            /// one group. Before N the fixed mNotificationId is used, so a new moment replaces the
            /// previous one and DismissMomentNotification can cancel it.
            /// </summary>
            public void ShowNotification()
            {
                bool isNOrLater = (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.N;
                int requestCode = isNOrLater ? getMomentNotificationId() : GeneralNotificationHelper.mNotificationId;

                // The launch, Taken and Snooze intents are all keyed by the same request code,
                // which is also the id the notification is posted under.
                var builder = CreateIntakeNotification(Context, NotificationModel, CreateLaunchIntent(requestCode), CreateTakenIntent(requestCode), CreateSnoozeIntent(requestCode));
                ((NotificationManager)Context.GetSystemService(Context.NotificationService))?.Notify(requestCode, builder.Build());

                if (isNOrLater)
                    ShowSummaryNotification();
            }

            private void ShowSummaryNotification()
            {
            }

            /// <summary>
            /// Static builder for a moment notification. Its title is Message and its text is
            /// Summary. Taken and Snooze actions are added only when their PendingIntent is
            /// non-null. The result is not posted here.
            /// </summary>
            public static NotificationCompat.Builder CreateIntakeNotification(Context context, Models.Helpers.Notification notificationModel, PendingIntent launchIntent, PendingIntent takenIntent = null, PendingIntent snoozeIntent = null)
            {
                //Normale framework objecten ophalen

                ISharedPreferences settings = PreferenceManager.GetDefaultSharedPreferences(context);

                //Notificaties aanmaken
                NotificationChannelHelper.CreateChannel(context, NotificationChannelHelper.MEDICINE_ALARMS_NORMAL);

                NotificationCompat.Builder builder = new NotificationCompat.Builder(context, NotificationChannelHelper.MEDICINE_ALARMS_NORMAL)
                                .SetSmallIcon(Resource.Drawable.ic_notification_medicine)
                                .SetContentTitle(notificationModel.Message)
                                .SetContentText(notificationModel.Summary)
                                .SetColor((int)ResourceHelper.GetInstance.GetColor(context, Resource.Color.primary_light))
                                .SetDefaults((int)NotificationDefaults.Lights)
                                .SetPriority((int)Android.Support.V4.App.NotificationCompat.PriorityMax)
                                .SetCategory(Android.Support.V4.App.NotificationCompat.CategoryAlarm)
                                .SetGroup("nl.gartania.selmetia.moment_notification")
                                .SetAutoCancel(true);

                if (takenIntent != null)
                    builder.AddAction(Resource.Drawable.ic_check, context.GetString(Resource.String.Taken), takenIntent);
                if (snoozeIntent != null)
                    builder.AddAction(Resource.Drawable.ic_snooze, context.GetString(Resource.String.Snooze), snoozeIntent);

                // The Icon value's text, lowercased, is looked up as a drawable name in the app
                // package. GetIdentifier returns 0 when no match exists, and then no large icon is
                // set.
                int iconResId = context.Resources.GetIdentifier(notificationModel.Icon.ToString().ToLower(), "drawable", context.PackageName);
                if (iconResId != 0)
                {
                    Bitmap largeIcon = BitmapFactory.DecodeResource(context.Resources, iconResId);
                    builder.SetLargeIcon(largeIcon);
                }

                // More detail
                NotificationCompat.InboxStyle moreDetailStyle = new NotificationCompat.InboxStyle();
                // Inbox style shows one line per detail message when medicationDetails is on
                // (default true) and the list is non-null. An empty list still uses inbox style
                // with only the title and summary. Otherwise the expanded view shows only Summary
                // as big text.
                if (settings.GetBoolean("medicationDetails", true) && notificationModel.DetailMessages != null)
                {
                    foreach (string message in notificationModel.DetailMessages)
                    {
                        moreDetailStyle.AddLine(message);
                    }
                    moreDetailStyle.SetBigContentTitle(notificationModel.Message).SetSummaryText(notificationModel.Summary);
                    builder.SetStyle(moreDetailStyle);
                }
                else
                {
                    var shortDetailStyle = new NotificationCompat.BigTextStyle();
                    shortDetailStyle.BigText(notificationModel.Summary);
                    builder.SetStyle(shortDetailStyle);
                }
                //Ga terug naar SelmeTia als je op de notificatie drukt
                builder.SetContentIntent(launchIntent);

                //controle muziek of geluid
                if (settings.GetBoolean("notificationSoundEnabled", true))
                {
                    // Same sound fallback as the test notification: the system default
                    // notification URI when nothing is stored.
                    string notificationSelected = settings.GetString("notificationSelected", RingtoneManager.GetDefaultUri(RingtoneType.Notification).ToString());
                    builder = builder.SetSound(Android.Net.Uri.Parse(notificationSelected));
                }
                //controle vibrate
                if (settings.GetBoolean("vibrateEnabled", true))
                {
                    // Vibration follows the same vibrateEnabled preference, default true, as the
                    // test notification.
                    long[] pattern = GeneralNotificationHelper.GetVibrationPattern(settings);
                    builder = builder.SetVibrate(pattern);
                }
                // Returned as a builder, so callers can still change it before calling Build.
                return builder;
            }
        }

        /// <summary>
        /// The trigger is recorded and the volume adapted before the branch, so both the intrusive
        /// and the normal path run after these steps.
        /// </summary>
        private void ShowMomentNotification(Context context, int id, Models.Helpers.Notification notificationModel, Intent intent)
        {
            MomentNotificationHelper helper = new MomentNotificationHelper(context, intent, id, notificationModel);

            helper.SetNotificationTriggered();
            helper.AdaptVolume();

            if(helper.IsIntrusiveAlarm)
            {
                helper.StartIntrusiveAlarmService();
            }
            else
            {
                // Ensures the medicine alarm channel exists before the notification is posted.
                NotificationChannelHelper.CreateChannel(context, NotificationChannelHelper.MEDICINE_ALARMS_NORMAL);
                helper.ShowNotification();

                // The analytics event is logged only on the normal notification path.
                Helpers.Fb.Log("med_alarm_notification_shown");
            }

        }

        /// <summary>
        /// Cancels only the fixed mNotificationId. Moment notifications posted with rotating ids on
        /// Android N and later stay on screen.
        /// </summary>
        public static void DismissMomentNotification(Context context)
        {
            ((NotificationManager)context.GetSystemService(Context.NotificationService))?.Cancel(GeneralNotificationHelper.mNotificationId);
        }

        /// <summary>
        /// Posts nothing when giveDailySummaries is off (default on). Tapping the notification
        /// opens the alarm editing intent from GeneralNotificationHelper.
        /// </summary>
        private void ShowDailySummaryNotification(Context context, int alarmId, Models.Helpers.Notification notificationModel)
        {
            if (!(PreferenceManager.GetDefaultSharedPreferences(context).GetBoolean("giveDailySummaries", true)))
                return;

            NotificationChannelHelper.CreateChannel(context, NotificationChannelHelper.SELMETIA_MESSAGES);
            var builder = new NotificationCompat.Builder(context, NotificationChannelHelper.SELMETIA_MESSAGES)
                        .SetSmallIcon(Resource.Drawable.ic_notification_medicine)
                        .SetColor((int)ResourceHelper.GetInstance.GetColor(context, Resource.Color.primary_light))
                        .SetDefaults((int)NotificationDefaults.Lights)
                        .SetCategory(NotificationCompat.CategoryRecommendation)
                        .SetContentIntent(GeneralNotificationHelper.EditAlarmPendingIntent(context))
                        .SetAutoCancel(true);

            string title, text, bigText;
            int notificationId;
            
            // Weekly type always takes the weekly summary. Otherwise the hour of Date decides: 12
            // or later gives evening, earlier gives morning. For example, 12:00 gives evening and
            // 11:59 gives morning. A null result from the controller posts nothing.
            if (notificationModel.Type == NotificationType.WeeklySummary)
            {
                var week = NotificationController.GetWeeklySummary();
                if (week == null)
                    return;
                (title, bigText, text, _) = week.Value;
                notificationId = GeneralNotificationHelper.mNotificationWeeklySummaryId;
            }
            else if (notificationModel.Date.Hour >= 12)
            {
                var evening = NotificationController.GetEveningSummary();
                if (evening == null)
                    return;
                (title, bigText, text) = evening.Value;

                // Only the evening variant adds an insights action, which opens the main activity.
                Intent insightIntent = new Intent(context, typeof(SelmeTiaActivity));
                PendingIntent insightPendingIntent = PendingIntent.GetActivity(context, 0, insightIntent, PendingIntentFlags.UpdateCurrent);

                builder.AddAction(Resource.Drawable.ic_insight, AppResources.DailySummaryInsightsButtonCaption, insightPendingIntent);
                // Each variant has its own id, so the morning, evening and weekly summaries do not
                // replace one another.
                notificationId = GeneralNotificationHelper.mNotificationEveningSummaryId;
            }
            else
            {
                var morning = NotificationController.GetMorningSummary();
                if (morning == null)
                    return;
                (title, bigText, text) = morning.Value;
                notificationId = GeneralNotificationHelper.mNotificationMorningSummaryId;
            }

            // The short text serves both as the collapsed text and as the summary line under the
            // expanded big text.
            builder.SetContentTitle(title)
                   .SetContentText(text)
                   .SetStyle(new NotificationCompat.BigTextStyle()
                       .BigText(bigText)
                       .SetSummaryText(text));

            // On tap: start notification settings
            var settingsIntent = new Intent(context, typeof(NotificationActivity));
            // The settings action opens NotificationActivity and is added to every summary
            // variant.
            PendingIntent settingsPendingIntent = PendingIntent.GetActivity(context, 0, settingsIntent, PendingIntentFlags.UpdateCurrent);
            builder.AddAction(Resource.Drawable.ic_settings, AppResources.DailySummarySettingsButtonCaption, settingsPendingIntent);

            ((NotificationManager)context.GetSystemService(Context.NotificationService))?.Notify(notificationId, builder.Build());
        }

        private void ShowIntakeErrorNotification(Context context)
        {
            Intent launchIntent = new Intent(context, typeof(SelmeTiaActivity));
            PendingIntent launchPendingIntent = PendingIntent.GetActivity(context, 0, launchIntent, PendingIntentFlags.UpdateCurrent);
            ResourceHelper resourceHelper = ResourceHelper.GetInstance;
            NotificationChannelHelper.CreateChannel(context, NotificationChannelHelper.MEDICINE_ALARMS_NORMAL);

            NotificationCompat.Builder builder = new NotificationCompat.Builder(context, NotificationChannelHelper.MEDICINE_ALARMS_NORMAL)
                        .SetSmallIcon(Resource.Drawable.ic_notification_medicine)
                        .SetContentTitle("U heeft een innamemoment.")
                        .SetContentText("Ik kon niet de gegevens ophalen. Neem contact op met de helpdesk als dit vaker voorkomt.")
                        .SetContentIntent(launchPendingIntent)
                        .SetColor((int)resourceHelper.GetColor(context, Resource.Color.primary_light))
                        .SetCategory(Android.Support.V4.App.NotificationCompat.CategoryAlarm)
                        .SetAutoCancel(true);
        }

        /// <summary>
        /// Lists the amounts whose product loads and is scheduled in the current week according to
        /// shouldScheduleInWeek(DateTime.Now). The label uses the nickname over the brand over the
        /// product name, and a nickname or brand counts only when it is non-blank. A marker is
        /// inserted before the amount for user-defined intakes. The amount and unit follow, with
        /// the unit derived from the amount.
        /// </summary>
        private List<string> GetMedicineList(IntakeMoment intakeMoment)
        {
            List<string> medicineList = new List<string>();
            foreach (var pamount in intakeMoment.MedicineAmounts)
            {
                // The product child must be loaded before Product is read. An amount whose product
                // is still null afterwards is skipped.
                pamount.LoadChild(ProductAmountTable.Child.UserProduct);
                if (pamount.Product is object && pamount.shouldScheduleInWeek(DateTime.Now))
                {
                    string eigenInvoer = "";
                    if (pamount.Product.Type == UserProductType.UserDefinedIntake)
                        eigenInvoer = " (eigen invoer) ";
                    string handelsnaam = pamount.Product.Name;
                    if (pamount.Product.Product is object && !pamount.Product.Product.Brand.IsNullOrEmpty() && !pamount.Product.Product.Brand.IsNullOrWhiteSpace())
                        handelsnaam = pamount.Product.Product.Brand;
                    if (!pamount.Product.Nickname.IsNullOrEmpty() && !pamount.Product.Nickname.IsNullOrWhiteSpace())
                        handelsnaam = pamount.Product.Nickname;
                    medicineList.Add(handelsnaam + " " + eigenInvoer + pamount.Amount.ToString() + " " + pamount.Product.Unit(pamount.Amount));
                }
            }
            return medicineList;
        }

        /// <summary>
        /// Migration notice posted under mNotificationId at maximum priority with all defaults. It
        /// asks the user to open the app, replacing any moment or test notification that uses the
        /// same id.
        /// </summary>
        private void ShowDatebaseMigrationNotification(Context context)
        {
            Intent launchIntent = new Intent(context, typeof(SelmeTiaActivity));
            PendingIntent launchPendingIntent = PendingIntent.GetActivity(context, 0, launchIntent, PendingIntentFlags.UpdateCurrent);

            ResourceHelper resourceHelper = ResourceHelper.GetInstance;
            NotificationChannelHelper.CreateChannel(context, NotificationChannelHelper.MEDICINE_ALARMS_NORMAL);
            NotificationCompat.Builder builder = new NotificationCompat.Builder(context, NotificationChannelHelper.MEDICINE_ALARMS_NORMAL)
                        .SetSmallIcon(Resource.Drawable.ic_notification_medicine)
                        .SetContentTitle("U moet medicijnen innemen")
                        .SetContentText("Open de app om updaten te voltooien.")
                        .SetContentIntent(launchPendingIntent)
                        .SetColor((int)resourceHelper.GetColor(context, Resource.Color.primary_light))
                        .SetDefaults((int)NotificationDefaults.All)
                        .SetPriority((int)Android.Support.V4.App.NotificationCompat.PriorityMax)
                        .SetCategory(Android.Support.V4.App.NotificationCompat.CategoryAlarm)
                        .SetAutoCancel(true);
            NotificationManager mNotificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            mNotificationManager.Notify(GeneralNotificationHelper.mNotificationId, builder.Build());
        }
    }
}

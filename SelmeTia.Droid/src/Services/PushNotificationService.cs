/*
 * Handles Firebase push messages in a background job and turns them into one system notification.
 * OnHandleWork defaults the push type, connects to the database, locks the app for a logged-out
 * push, shows the notification, and refreshes dashboard notification cards unless the app was
 * locked. ShowNotification reads channel, title, message, priority and optional button definitions
 * from the intent extras. It combines these with the user's sound and vibration preferences. Each
 * button becomes an ActionPushMessage, parsed from JSON with defaults for missing fields. It is
 * serialized into a broadcast PendingIntent, and its Do method later opens the button's URL or
 * falls back to the app's message screen.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.Net;
using Android.Preferences;
using Firebase.Messaging;
using Java.Lang;
using SelmeTia.Droid.BroadcastReceivers;
using SelmeTia.Droid.Components.Generic;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.State.App;
using SelmeTia.Util;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Org.Json;
using NotificationCompat = Android.Support.V4.App.NotificationCompat;
using JobIntentService = Android.Support.V4.App.JobIntentService;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Models.UserDB;
using Java.Net;
using System;
using SelmeTia.Controllers;

namespace SelmeTia.Droid.Services
{
    /// <summary>
    /// JobIntentService work is dispatched through JobScheduler on newer Android versions, and that
    /// requires the service to be guarded by BIND_JOB_SERVICE.
    /// </summary>
    [Android.App.Service(Permission = "android.permission.BIND_JOB_SERVICE")]
    public class PushNotificationService : JobIntentService
    {
        /// <summary>
        /// Intent extra keys and push type values expected in the incoming push payload.
        /// </summary>
        public const string KEY_PUSH_TYPE = "type";
        public const string KEY_PUSH_MESSAGE = "message";
        public const string KEY_PUSH_MESSAGE_GUID = "message_guid";
        public const string KEY_PUSH_TITLE = "title";
        public const string KEY_PUSH_CHANNEL = "notification_channel";

        public const string PUSH_TYPE_LOCKED_DEVICE = "selmetia_logged_out";
        public const string PUSH_PHARMACY_STATUS = "PharmacyStatus";
        public const string PUSH_GENERAL_MESSAGE = "message";
        public const string PUSH_ORDER = "pharmacy_order_status";
        public const string PUSH_ACTIONABLE = "actionable";
        public const string PUSH_RECEPT_LOCATION = "recept_locatie";
        public const string PUSH_PHARMACY = "pharmacy";
        /// <summary>
        /// Priority extra values, mapped in ShowNotification to both a notification priority and a
        /// level that gates sound and vibration.
        /// </summary>
        public const string PUSH_PRIORITY_LOW = "low";
        public const string PUSH_PRIORITY_MEDIUM = "middle";
        public const string PUSH_PRIORITY_HIGH = "high";
        public const string PUSH_QUESTION_ID = "id";
        public const string PUSH_BUTTON_ARRAY = "buttonArray";
        public const string PUSH_BUTTON_TEXT = "buttonText";
        public const string PUSH_BUTTON_POSITION = "buttonPosition";
        public const string PUSH_BUTTON_ACTION = "buttonAction";
        public const string PUSH_BUTTON_ACTION_TYPE = "buttonActionType";
        public const string PUSH_BUTTON_SHOW_IN_NOTIFICATION = "showInNotifcation";
        public const string PUSH_BUTTON_KEY = "buttonAnswerKey";

        public const string NOTIFICATION_PHARMACY_PAGE = "PharmacyPage";
        public const string FROM_PUSH_NOTIFICATION = "from_push";
        public const string HANDLE_PUSH_NOTIFICATION = "handle_push";

        /// <summary>
        /// Overloads the base EnqueueWork with this service's fixed job id, so callers only pass
        /// the work intent.
        /// </summary>
        public static void EnqueueWork(Context context, Intent work)
        {
            Class jobServiceName = Class.FromType(typeof(PushNotificationService));
            EnqueueWork(context, new ComponentName(context, jobServiceName), Constants.JOB_ID_PUSH_NOTIFICATION_SERVICE, work);
        }

        protected override void OnHandleWork(Intent intent)
        {
            Logger.Log("FCM PushNotificationService : OnHandleWork");
            // A push without a type extra is handled as a general message.
            string type = intent.HasExtra(KEY_PUSH_TYPE) ? intent.GetStringExtra(KEY_PUSH_TYPE) : PUSH_GENERAL_MESSAGE;

            // Blocks until the database is connected, because locking and the dashboard card
            // refresh may need it.
            DatabaseConnectionHelper.Instance.Connect().GetAwaiter().GetResult();
            bool isLocking = CheckLockedDevice(type);

            // The notification is shown even for a lock push; only the dashboard card refresh is
            // skipped in that case.
            ShowNotification(this, intent, type);
            
            if (!isLocking) DashboardCardFactory.UpdateNotificationCards();
        }

        public void ShowNotification(Context context, Intent intent, string pushType)
        {
            //Fix for erroneous notification if double-tapping on notifications tab, for whatever reason FCM think twice its a background push if first stort wants to access notifications
            if (intent.GetStringExtra("from").Equals("YOUR_FCM_SENDER_ID"))
            {
                // For a push from the sender id compared above, a missing "alert" extra means no
                // notification is shown at all.
                if (!intent.HasExtra("alert"))
                {
                    return;
                }
            }

            var message = intent.GetStringExtra(KEY_PUSH_MESSAGE);

            // Unknown or missing channel values fall back to the regular message channel.
            string channelName = "selmetia_messages";
            if (intent.HasExtra(KEY_PUSH_CHANNEL))
            {
                var pushChannel = intent.GetStringExtra(KEY_PUSH_CHANNEL);

                switch (pushChannel)
                {
                    case "regular":
                        channelName = "selmetia_messages";
                        break;
                    case "important":
                        channelName = "selmetia_messages_important";
                        break;
                    case "order":
                        channelName = "selmetia_messages_order";
                        break;
                    default: break;
                }
            }

            // Stays empty when the push has no guid, so the open link below ends in "messageGuid="
            // with no value.
            string messageGuid = "";
            if (intent.HasExtra(KEY_PUSH_MESSAGE_GUID))
            {
                messageGuid = intent.GetStringExtra(KEY_PUSH_MESSAGE_GUID);
            }

            string questionId = null;
            var actionList = new List<ActionPushMessage>();
            // Buttons are read only for actionable pushes. Each element of the JSON array becomes
            // one ActionPushMessage that shares the push's guid and question id.
            if (pushType.Equals(PUSH_ACTIONABLE))
            {
                if (intent.HasExtra("questionId"))
                {
                    questionId = intent.GetStringExtra("questionId");
                }

                if (intent.HasExtra(PUSH_BUTTON_ARRAY))
                {
                    JSONArray jsonArray = new JSONArray(intent.GetStringExtra(PUSH_BUTTON_ARRAY));
                    for (int i = 0; i < jsonArray.Length(); i++)
                    {
                        actionList.Add(new ActionPushMessage(context, messageGuid, questionId, jsonArray.GetJSONObject(i)));
                    }
                }
            }


            string title = "SelmeTia";
            if (intent.HasExtra(KEY_PUSH_TITLE))
            {
                title = intent.GetStringExtra(KEY_PUSH_TITLE);
            }

            //Intent
            Intent resultIntent = new Intent();
            resultIntent.SetAction(Intent.ActionView);
            // Tapping the notification opens the app's message screen for this guid through an
            // ACTION_VIEW deep link.
            Android.Net.Uri uri = Android.Net.Uri.Parse(AppUri.EnumToPath(PathOptions.open) + "?messageGuid=" + messageGuid);
            resultIntent.SetData(uri);
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, resultIntent, PendingIntentFlags.UpdateCurrent);


            // The message may hold HTML, which is turned into plain text for both the short and
            // the expanded notification text.
            string messageTextSpanned = Android.Text.Html.FromHtml(message).ToString();

            // The channel is created before the builder uses it, because a notification on a
            // channel that does not exist is not shown on Android 8 and later.
            NotificationChannelHelper.CreateChannel(context, channelName);
            var notification = new NotificationCompat.Builder(context, channelName)
                .SetSmallIcon(Resource.Drawable.selmetia_statusbar_icon)
                .SetContentTitle(title)
                .SetContentText(messageTextSpanned)
                .SetColor(ResourceHelper.GetInstance.GetColor(context, Resource.Color.selmetia_lightblue))
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(messageTextSpanned))
                .SetContentIntent(pendingIntent)
                .SetDefaults((int)NotificationDefaults.Lights)
                .SetCategory(Notification.CategoryRecommendation)
                .SetAutoCancel(true);


            // At most one button per position is added: Find returns the first matching action,
            // and actions flagged not to show in the notification are skipped.
            var positiveAction = actionList.Find(a => a.position == ActionPosition.Positive && a.showInNotification);
            if (positiveAction != null)
            {
                var yesIntent = new Intent(this, typeof(PushActionBroadcastReceiver));
                yesIntent.PutExtra("action", JsonConvert.SerializeObject(positiveAction));
                // Each button uses its own request code (0, 1, 2). PendingIntents with the same
                // code and target count as the same, so with CancelCurrent a shared code would
                // cancel the earlier button's intent.
                PendingIntent yesPendingIntent = PendingIntent.GetBroadcast(context, 0, yesIntent, PendingIntentFlags.CancelCurrent);

                notification.AddAction(new NotificationCompat.Action.Builder(Resource.Drawable.selmetia_positive_icon, positiveAction.text, yesPendingIntent).Build());
            }

            var negativeAction = actionList.Find(a => a.position == ActionPosition.Negative && a.showInNotification);
            if (negativeAction != null)
            {
                var noIntent = new Intent(this, typeof(PushActionBroadcastReceiver));
                noIntent.PutExtra("action", JsonConvert.SerializeObject(negativeAction));
                PendingIntent noPendingIntent = PendingIntent.GetBroadcast(context, 1, noIntent, PendingIntentFlags.CancelCurrent);

                notification.AddAction(new NotificationCompat.Action.Builder(Resource.Drawable.selmetia_positive_icon, negativeAction.text, noPendingIntent).Build());
            }

            var neutralAction = actionList.Find(a => a.position == ActionPosition.Neutral && a.showInNotification);
            if (neutralAction != null)
            {
                var neutralIntent = new Intent(this, typeof(PushActionBroadcastReceiver));
                neutralIntent.PutExtra("action", JsonConvert.SerializeObject(neutralAction));
                PendingIntent neutralPendingIntent = PendingIntent.GetBroadcast(context, 2, neutralIntent, PendingIntentFlags.CancelCurrent);

                notification.AddAction(new NotificationCompat.Action.Builder(Resource.Drawable.selmetia_positive_icon, neutralAction.text, neutralPendingIntent).Build());
            }

            // Level 2 allows both sound and vibration, level 1 only vibration, and level 0
            // neither. Without a priority extra the level stays 2 while the builder priority is
            // default, so sound can still play. "middle" gives level 1, so the notification
            // vibrates silently.
            var intNotificationPriority = 2;
            if (intent.HasExtra("priority"))
            {
                var prio = intent.GetStringExtra("priority");
                switch (prio)
                {
                    case PUSH_PRIORITY_LOW:
                        intNotificationPriority = 0;
                        notification.SetPriority(NotificationCompat.PriorityLow);
                        break;
                    case PUSH_PRIORITY_MEDIUM:
                        intNotificationPriority = 1;
                        notification.SetPriority(NotificationCompat.PriorityDefault);
                        break;
                    case PUSH_PRIORITY_HIGH:
                        intNotificationPriority = 2;
                        notification.SetPriority(NotificationCompat.PriorityMax);
                        break;
                    default:
                        intNotificationPriority = 1;
                        notification.SetPriority(NotificationCompat.PriorityDefault);
                        break;
                }
            }
            else
            {
                notification.SetPriority(NotificationCompat.PriorityDefault);
            }

            string soundTag = "notificationSoundEnabled";
            string vibrateTag = "vibrateEnabled";
            string intensityTag = "vibrateIntensity";
            string selectedSoundTag = "notificationSelected";

            var sharedPrefs = PreferenceManager.GetDefaultSharedPreferences(context);
            // Sound uses the stored notificationSelected URI, falling back to the system default
            // notification sound when none is stored.
            if (sharedPrefs.GetBoolean(soundTag, true) && intNotificationPriority >= 2)
            {
                string sound = sharedPrefs.GetString(selectedSoundTag, RingtoneManager.GetDefaultUri(RingtoneType.Notification).ToString());
                notification = notification.SetSound(Android.Net.Uri.Parse(sound));
            }

            if (sharedPrefs.GetBoolean(vibrateTag, true) && intNotificationPriority >= 1)
            {
                var selection = sharedPrefs.GetString(intensityTag, "1");
                // Android vibration patterns start with a delay, followed by alternating on and
                // off times in milliseconds. An intensity value other than "0", "1" or "2" keeps
                // this short default pattern.
                var pattern = new long[] { 100, 100, 100 };
                switch (selection)
                {
                    case "0":
                        pattern = new long[] { 0, 500, 300, 500, 300, 500, 300 };
                        break;
                    case "1":
                        pattern = new long[] { 0, 1000, 500, 1000, 500, 1000, 500 };
                        break;
                    case "2":
                        pattern = new long[] { 0, 5000, 1000, 5000, 1000 };
                        break;
                }
                notification = notification.SetVibrate(pattern);
            }

            var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            // A fixed notification id is used, so each new push replaces the previously shown push
            // notification instead of adding another.
            notificationManager.Notify((int)SelmeTiaNotification.PUSH_NOTIFICATION, notification.Build());
        }

        /// <summary>
        /// Returns true only for the logged-out push type, after locking the app state; the caller
        /// uses the result to skip the dashboard refresh.
        /// </summary>
        private bool CheckLockedDevice(string type)
        {
            if (type == PUSH_TYPE_LOCKED_DEVICE)
            {
                AppState.Current.Lock();
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// One button of an actionable push. Instances are serialized to JSON into the broadcast intent
    /// of a notification action.
    /// </summary>
    public class ActionPushMessage
    {
        public string messageGuid { get; set; }

        public string text { get; set; }

        public ActionPosition position { get; set; }

        public string action { get; set; }

        public ActionType actionType { get; set; }

        public bool showInNotification { get; set; }

        public string answerKey { get; set; }

        public string questionId { get; set; }

        public ActionPushMessage() { }

        /// <summary>
        /// Each group of fields is parsed in its own try block, so one missing JSON field does not
        /// stop the others. Missing text or position gives position Positive, missing action fields
        /// give Browser, and a missing showInNotification flag gives true; each of these failures
        /// is reported. A missing answer key silently gives null.
        /// </summary>
        public ActionPushMessage(Context context, string messageGuid, string questionId, JSONObject json)
        {
            this.messageGuid = messageGuid;
            try
            {
                // If buttonText is present but buttonPosition is missing, text keeps its value
                // while the catch sets position to Positive.
                text = json.GetString("buttonText");

                string parsedPosition = json.GetString("buttonPosition");
                switch (parsedPosition)
                {
                    case "positive":
                        position = ActionPosition.Positive;
                        break;
                    case "negative":
                        position = ActionPosition.Negative;
                        break;
                    case "neutral":
                        position = ActionPosition.Neutral;
                        break;
                    default:
                        position = ActionPosition.Positive;
                        break;
                }
            }
            catch (JSONException)
            {
                position = ActionPosition.Positive;
                CrashReporting.Instance.Report(context, new System.Exception("Action on Push needs a buttonText and a buttonPosition"));
            }

            try
            {
                action = json.GetString("buttonAction");

                string parsedType = json.GetString("buttonActionType");
                switch(parsedType)
                {
                    case "browser":
                        actionType = ActionType.Browser;
                        break;
                    case "post":
                        actionType = ActionType.Post;
                        break;
                    default:
                        actionType = ActionType.Browser;
                        break;
                }
            }
            catch (JSONException)
            {
                actionType = ActionType.Browser;
                CrashReporting.Instance.Report(context, new System.Exception("Action on Push needs an buttonAction and a buttonActionType"));
            }

            this.questionId = questionId;

            try
            {
                showInNotification = json.GetBoolean("showInNotification");
            }
            catch (JSONException)
            {
                showInNotification = true;
                CrashReporting.Instance.Report(context, new System.Exception("Action on Push needs an showInNotification bool"));
            }

            try
            {
                answerKey = json.GetString("buttonAnswerKey");
            }
            catch (JSONException)
            {
                answerKey = null;
            }
        }

        /// <summary>
        /// The async void signature means the caller cannot await this method or catch exceptions
        /// from it.
        /// </summary>
        public async void Do(Context context)
        {
            if (actionType == ActionType.Browser)
            {
                Intent actionIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(action));
                actionIntent.AddFlags(ActivityFlags.NewTask);

                // The target is opened only if an activity resolves for it and is exported. A URL
                // with no handler resolves to null, which counts as false and takes the fallback
                // below.
                if (actionIntent.ResolveActivityInfo(context.PackageManager, PackageInfoFlags.Activities)?.Exported ?? false)
                {
                    context.StartActivity(actionIntent);
                }
                else
                {
                    // The fallback opens the app's own message screen for this guid. NewTask is
                    // required because the context here may not be an activity.
                    Intent replyIntent = new Intent();
                    replyIntent.SetAction(Intent.ActionView);
                    Android.Net.Uri uri = Android.Net.Uri.Parse(AppUri.EnumToPath(PathOptions.open) + "?messageGuid=" + messageGuid);
                    replyIntent.SetData(uri);
                    replyIntent.AddFlags(ActivityFlags.NewTask);
                    context.StartActivity(replyIntent);

                    // The rejected URL is sent with both the analytics event and the crash report,
                    // so bad push payloads can be traced.
                    AnalyticsSDkHelper.Instance.LogEvent("Ongeldige url in push message", null, new Dictionary<string, string>
                    {
                        { "url", action }
                    });
                    CrashReporting.Instance.Report(context, new System.Exception("Ongeldige url in push message"), new Dictionary<string, string>
                    {
                        { "url", action }
                    });
                }
            }
        }
    }
}

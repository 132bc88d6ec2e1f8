/*
 * Entry point for cloud-message intents, accepted only from senders that hold the c2dm SEND
 * permission. Intents with a "message" extra or a true "from_push" flag are queued to
 * PushNotificationService. Any other matching intent is read as a notification payload and turned
 * into a dashboard card, and either success or failure is recorded as an analytics event.
 */
using System;
using Android.App;
using Android.Content;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Services;

namespace SelmeTia.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Permission = "com.google.android.c2dm.permission.SEND")]
    [IntentFilter(new[] {"com.google.android.c2dm.intent.RECEIVE"}, Categories = new string[] {"@PACKAGE_NAME@"})]
    [IntentFilter(new[] {"com.google.android.c2dm.intent.REGISTRATION"}, Categories = new string[] {"@PACKAGE_NAME@"})]
    [IntentFilter(new[] {"com.google.android.gcm.intent.RETRY"}, Categories = new string[] {"@PACKAGE_NAME@"})]
    public class GcmBroadcastReceiver : BroadcastReceiver
    {
        private const string TAG = "PushHandlerBroadcastReceiver";
        
        public override void OnReceive(Context context, Intent intent)
        {
            Logger.Log("FCM GcmBroadcastreciever : OnReceive");

            // from_push defaults to false, so without a message extra only an explicit true takes
            // this branch.
            if (intent.HasExtra("message") || intent.GetBooleanExtra("from_push", false))
            {
                // Start the service, keeping the device awake while it is launching.
                PushNotificationService.EnqueueWork(context, intent);
            }
            else
            {
                // Missing keys read as null and are passed on as null. An exception from building
                // the card is caught after logging fcm_message_exception, so a failed card does
                // not propagate out of OnReceive.
                try
                {
                    string title = intent.GetStringExtra("gcm.notification.title");
                    string body = intent.GetStringExtra("gcm.notification.body");

                    string btnAction = intent.GetStringExtra("button_action");
                    string btnTitle = intent.GetStringExtra("button_title");
                    string imageUrl = intent.GetStringExtra("imageUrl");
                    string videoCode = intent.GetStringExtra("videoCode");
                    string attachmentUrl = intent.GetStringExtra("url");
            
                    SelmeTia.Controllers.Dashboard.DashboardCardFactory.GenerateFireBaseDefaultCard(title, body, "SelmeTia Bericht", btnTitle, btnAction, imageUrl, videoCode, attachmentUrl);

                    AnalyticsSDkHelper.Instance.LogEvent("fcm_message_recieved");
                }
                catch (Exception)
                {
                    AnalyticsSDkHelper.Instance.LogEvent("fcm_message_exception");
                }
            }
        }
    }
}

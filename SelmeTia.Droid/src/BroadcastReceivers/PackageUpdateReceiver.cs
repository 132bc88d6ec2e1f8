/*
 * Runs after this app is replaced by an update. It posts a notification asking the user to open
 * the app, calls the battery-optimization helper, and starts PackageUpdateService.Run. The
 * notification is a plain message on the notification_service channel, and tapping it launches
 * SplashActivity.
 */
using Android.App;
using Android.Content;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.Droid.Services;

namespace SelmeTia.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Name = "nl.gartaNia.selmeTia.PackageUpdateReceiver", Enabled = true)]
    [IntentFilter(new[] { Intent.ActionMyPackageReplaced })]
    public class PackageUpdateReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            ShowUpdateNotification(context);
            BatteryOptimizationHelper.IsIgnoringBatteryOptimizations(context);
            PackageUpdateService.Run(context);
        }

        private static void ShowUpdateNotification(Context context)
        {
            Intent splashActivityIntent = new Intent(context, typeof(SplashActivity));
            // OneShot lets this pending intent be sent only once, so the tap opens the splash
            // screen a single time.
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, splashActivityIntent,
                PendingIntentFlags.OneShot);

            string title = AppResources.AndroidAppUpdateWarningOpenAppTitle;
            string text = AppResources.AndroidAppUpdateWarningOpenAppBody;

            var bigTextStyle = new Android.Support.V4.App.NotificationCompat.BigTextStyle().BigText(text);
            // The channel is created before the builder refers to it, because on Android 8 and
            // later a notification posted to a channel that does not exist is not shown.
            NotificationChannelHelper.CreateChannel(context, "notification_service");
            Android.App.Notification notification = new Android.Support.V4.App.NotificationCompat
                .Builder(context, "notification_service")
                .SetSmallIcon(Resource.Mipmap.ic_stat_notify_icon)
                .SetColor((int)ResourceHelper.GetInstance.GetColor(context, Resource.Color.ic_launcher))
                .SetCategory(Android.Support.V4.App.NotificationCompat.CategoryMessage)
                .SetContentTitle(title)
                .SetContentText(text)
                .SetStyle(bigTextStyle)
                .SetContentIntent(pendingIntent)
                .Build();

            NotificationManager manager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            // The id is fixed at 7, so a notification from a later update replaces the earlier one
            // instead of adding another.
            manager?.Notify(7, notification);
        }
    }
}

/*
 * Does the same ShowGeneralNotificationWork as the job variant, but inside an IntentService. The
 * service first puts itself in the foreground with a quiet, ongoing notification and removes that
 * notification once the work is done.
 */
using Android.App;
using Android.Content;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;

namespace SelmeTia.Droid.Services {
   [Service]
   public class ShowGeneralNotificationService : IntentService {

      private const string TAG = "ShowGeneralNotificationService";

      public static int ALARM_REQUEST_CODE = 492;
      public static int NOTIFICATION_ID = 133229;

      public ShowGeneralNotificationService() : base("ShowGeneralNotificationService") {
      }

      protected override void OnHandleIntent(Intent intent) {
         // Foreground is entered before the blocking work, so the service is shown as running for
         // as long as the work lasts.
         StartForeground();
         new ShowGeneralNotificationWork().DoWork(this, intent).GetAwaiter().GetResult();
         // Passing true also removes the foreground notification.
         StopForeground(true);
      }

      private void StartForeground() {
         // The channel is created first because the notification built next uses its id.
         NotificationChannelHelper.CreateChannel(this, "notification_service");
         Notification notification = new Android.Support.V4.App.NotificationCompat.Builder(this, "notification_service")
                .SetOngoing(true)
                .SetSmallIcon(Resource.Drawable.icon_push)
                .SetColor(ResourceHelper.GetInstance.GetColor(this, Resource.Color.primary))
                .SetPriority((int) NotificationPriority.Min)
                .SetCategory(Notification.CategoryService)
                .Build();

         StartForeground(GeneralNotificationHelper.mNotificationService, notification);

      }
   }
}

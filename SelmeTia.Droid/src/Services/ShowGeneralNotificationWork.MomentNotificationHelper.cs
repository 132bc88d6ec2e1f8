using Android.App;
using Android.Content;
using Android.OS;
using Newtonsoft.Json;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.Models.Helpers;

namespace SelmeTia.Droid.Services
{
    public partial class ShowGeneralNotificationWork
    {
        public partial class MomentNotificationHelper
        {
            /// <summary>
            /// The intrusive reminder (the notification setting "alarmIntrusive"): the alarm service rings and
            /// vibrates until the user opens the alarm screen, and keeps the processor awake until then.
            /// </summary>
            public void StartIntrusiveAlarmService()
            {
                // The wake lock is taken before the service is started, so the processor cannot
                // sleep in the gap before the alarm service runs.
                AlarmAlertWakeLock.AcquireCpuWakeLock(Context);

                Intent alarmIntent = new Intent(Context, typeof(AlarmService));
                // The alarm service gets the same moment extras as the launch intent, under the
                // shared service notification id.
                PutMomentExtras(alarmIntent, GeneralNotificationHelper.mNotificationService);

                // From Android O, a service started from the background has to be started as a
                // foreground service.
                if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
                    Context.StartForegroundService(alarmIntent);
                else
                    Context.StartService(alarmIntent);
            }

            /// <summary>
            /// Tapping the reminder opens the app on the details of the moment.
            /// </summary>
            private PendingIntent CreateLaunchIntent(int requestCode)
            {
                Intent launchIntent = new Intent(Context, typeof(SelmeTiaActivity));
                PutMomentExtras(launchIntent, requestCode);
                launchIntent.PutExtra("from_notification", true);
                // Only a plain moment gets "Id". A snoozed one is found through "HistoryMomentId",
                // which PutMomentExtras sets.
                if (NotificationModel.Type == NotificationType.Moment)
                    launchIntent.PutExtra("Id", NotificationModel.ObjectGuid);
                // The request code is the reminder's own id. With UpdateCurrent, each reminder
                // keeps its own extras instead of sharing one PendingIntent.
                return PendingIntent.GetActivity(Context, requestCode, launchIntent, PendingIntentFlags.UpdateCurrent);
            }

            // What the screens behind the reminder need to find the moment: its id (or that of the moment in the
            // history, for a snoozed one), its planned time, the notification itself and the ids to cancel it.
            private void PutMomentExtras(Intent target, int notificationId)
            {
                // The incoming extras are copied first, so the values set below win on any key
                // they share.
                if (Intent.Extras != null)
                    target.PutExtras(Intent.Extras);
                target.PutExtra(GeneralNotificationHelper.EXTRA_NOTIFICATION_ID, notificationId);
                target.PutExtra(GeneralNotificationHelper.EXTRA_ALARMID, Id);
                target.PutExtra(GeneralNotificationHelper.EXTRA_NOTIFICATION, JsonConvert.SerializeObject(NotificationModel));
                target.PutExtra(NotificationModel.Type == NotificationType.Moment ? "MomentId" : "HistoryMomentId", NotificationModel.ObjectGuid);
                // A snoozed reminder keeps the time it was first planned for. The time is stored
                // as .NET ticks, not Java milliseconds.
                target.PutExtra(GeneralNotificationHelper.KEY_INTAKE_MOMENT_TICKS, (NotificationModel.OriginalDate ?? NotificationModel.Date).Ticks);
            }
        }
    }
}

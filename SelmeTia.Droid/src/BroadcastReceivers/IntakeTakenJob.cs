/*
 * Background work that marks a medicine intake as taken after the user confirms it from a
 * notification. Schedule packs the serialized notification and its id into an intent and enqueues
 * it under a fixed job id. OnHandleWork then runs in the foreground: it connects the database,
 * refreshes intake history, resolves the matching schedule and marks it, blocking on each async
 * step. Marking can call StockLeft to warn about low stock, and a true result triggers
 * ShowConfirmedNotification, which the receiver also uses for its test path.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.App;
using Android.Widget;
using SelmeTia.Droid.Components.Generic;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Medicine.Activities;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.Models.Helpers;
using SelmeTia.Models.UserDB;
using SelmeTia.Util;
using Newtonsoft.Json;
using Notification = Android.App.Notification;

namespace SelmeTia.Droid.BroadcastReceivers
{
    [Service(Permission = Manifest.Permission.BindJobService)]
    public class IntakeTakenJob : JobIntentService
    {
        private const string TAG = "IntakeTakenJob";

        public static void Schedule(Context context, string notification, int notificationId)
        {
            Intent intent = new Intent(context, typeof(IntakeTakenJob));
            intent.PutExtra("NOTIFICATION", notification);
            intent.PutExtra("NOTIFICATIONID", notificationId);
            Java.Lang.Class jobServiceClass = Java.Lang.Class.FromType(typeof(IntakeTakenJob));
            // All intake work shares Constants.JOB_ID_INTAKE_TAKEN, so successive taps are queued
            // to the same job service and handled one after another.
            EnqueueWork(context, new ComponentName(context, jobServiceClass), Constants.JOB_ID_INTAKE_TAKEN, intent);
        }

        protected override void OnHandleWork(Intent intent)
        {
            // The foreground notification is posted before any work, so the service is visible
            // while the database and history calls run; StopForeground(true) at the end removes it
            // again.
            StartForeground(GeneralNotificationHelper.mTakeMedicineService, CreateServiceNotification());
            Fb.Log("med_alarm_notification_taken");
            // OnHandleWork runs on the JobIntentService worker thread, which is why these async
            // calls are waited on synchronously instead of being awaited.
            DatabaseConnectionHelper.Instance.Connect().GetAwaiter().GetResult();
            IntakeHistoryController.UpdateHistory().GetAwaiter().GetResult();
            
            // The NOTIFICATION extra holds JSON and is parsed before the try block below begins.
            Models.Helpers.Notification notification =
                JsonConvert.DeserializeObject<Models.Helpers.Notification>(intent.GetStringExtra("NOTIFICATION"));
            try
            {
                // Type decides which id is set: a History notification yields only historyId, a
                // Moment notification only momentId, and any other type leaves both null.
                // OriginalDate is used when present, otherwise Date.
                string historyId = notification.Type == NotificationType.History ? notification.ObjectGuid : null;
                string momentId = notification.Type == NotificationType.Moment ? notification.ObjectGuid : null;
                var buildingScheduleCompletionSource = new TaskCompletionSource<bool>();
                var schedule = Models.UserDB.Schedule.Moment.GetScheduleForMomentOrHistory(momentId, historyId, notification.OriginalDate ?? notification.Date);
                // MarkFirstMoment receives StockLeft as its low-stock callback, plus the
                // completion source. The job waits on both the returned flag and the source's
                // task, so the foreground service stays up until the source is completed.
                bool showMessage = Models.UserDB.Schedule.Moment.MarkFirstMoment(schedule, StockLeft, buildingScheduleCompletionSource).GetAwaiter().GetResult();
                buildingScheduleCompletionSource.Task.GetAwaiter().GetResult();

                if (showMessage) ShowConfirmedNotification(this);
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(this, e);    
            }

            StopForeground(true);
        }

        /// <summary>
        /// Builds the ongoing, minimum-priority notification that the foreground job needs. It uses
        /// the custom LayoutIntakeTakenJob view on the notification_service channel, which is
        /// created first.
        /// </summary>
        public Notification CreateServiceNotification()
        {
            RemoteViews remoteViews = new RemoteViews (PackageName, Resource.Layout.LayoutIntakeTakenJob);
            NotificationChannelHelper.CreateChannel (this, "notification_service");
            return new NotificationCompat.Builder (this, "notification_service")
                .SetOngoing (true)
                .SetContentTitle ("SelmeTia")
                .SetContentText ("Inname wordt afgevinkt")
                .SetStyle(new NotificationCompat.DecoratedCustomViewStyle ())
                .SetCustomContentView (remoteViews)
                .SetSmallIcon (Resource.Mipmap.ic_stat_notify_icon)
                .SetColor ((int)ResourceHelper.GetInstance.GetColor (this, Resource.Color.ic_launcher))
                .SetPriority ((int)NotificationPriority.Min)
                .SetCategory (NotificationCompat.CategoryService)
                .Build ();
        }

        /// <summary>
        /// Removes a posted notification by id; a null manager is skipped.
        /// </summary>
        public static void CancelNotification(Context context, int notificationId)
        {
            NotificationManager notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            notificationManager?.Cancel(notificationId);
        }

        /// <summary>
        /// Chooses the text by priority. Test mode always shows the test strings. Otherwise the
        /// first and then the second getting-started event are tried, and when TriggerEvent returns
        /// false for both, nothing is posted.
        /// </summary>
        public static void ShowConfirmedNotification(Context context, bool test = false)
        {
            string title, description;
            if (test)
            {
                title = AppResources.TestNotificationTakenTitle;
                description = AppResources.TestNotificationTakenMessage;
            }
            else if( SelmeTiaEvent.TriggerEvent("MomentCheckedOnNotificationFirst"))
            {
                title = AppResources.GettingStartedFirstIntakeTakenNotificationTitle;
                description = AppResources.GettingStartedFirstIntakeTakenNotificationBody;
            } else if( SelmeTiaEvent.TriggerEvent("MomentCheckedOnNotificationSecond"))
            {
                title = AppResources.GettingStartedSecondIntakeTakenNotificationTitle;
                description = AppResources.GettingStartedSecondIntakeTakenNotificationBody;
            }
            else
            {
                return;
            }
            
            // Tapping opens whichever activity handles the MedicalComplaints path as a view
            // intent.
            Intent profilIntent = new Intent();
            profilIntent.SetAction(Intent.ActionView);
            profilIntent.SetData(Android.Net.Uri.Parse(AppUri.EnumToPath(PathOptions.MedicalComplaints)));
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, profilIntent,  PendingIntentFlags.UpdateCurrent);
            Bitmap icon = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.intakeTakenNotification);
            
            NotificationChannelHelper.CreateChannel(context, "selmetia_messages");
            
            Notification notification = new NotificationCompat.Builder(context, "selmetia_messages")
                .SetContentTitle(title)
                .SetContentText(description)
                .SetSmallIcon(Resource.Mipmap.ic_stat_notify_icon)
                .SetLargeIcon(icon)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(description))
                .SetColor((int)ResourceHelper.GetInstance.GetColor(context, Resource.Color.ic_launcher))
                .SetContentIntent(pendingIntent)
                .SetAutoCancel(true)
                .Build();

            NotificationManager manager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            // The id is fixed at 1, so a newer confirmation replaces an earlier one.
            manager?.Notify(1, notification);
        }

        /// <summary>
        /// Posts a high-priority, alarm-category stock warning with two actions. The
        /// snooze-labelled action opens ProductStockActivity, and the ok action opens
        /// SelmeTiaActivity on the pharmacy page for the same product.
        /// </summary>
        private void StockLeft(UserProduct userProduct, string title, string message)
        {
            Random rnd = new Random();
            // A random id from 0 to Int32.MaxValue minus one lets several stock warnings exist
            // side by side. The same id is the request code of both pending intents and is carried
            // in their extras.
            int notificationId = rnd.Next(Int32.MaxValue);
            
            Intent intentSelmeTiaActivity = new Intent(this, typeof(SelmeTiaActivity));
            intentSelmeTiaActivity.PutExtra("showlist", true);
            intentSelmeTiaActivity.PutExtra("USERPRODUCT_ID", userProduct.Id);
            intentSelmeTiaActivity.PutExtra("notificationId", notificationId);
            intentSelmeTiaActivity.PutExtra("type", "PharmacyPage");
            intentSelmeTiaActivity.PutExtra("from_push", true);
            PendingIntent intentPending = PendingIntent.GetActivity(this, notificationId, intentSelmeTiaActivity, PendingIntentFlags.UpdateCurrent);
            
            Intent intentProductStockActivity = new Intent(this, typeof(ProductStockActivity));
            intentProductStockActivity.PutExtra("USERPRODUCT_ID", userProduct.Id);
            intentProductStockActivity.PutExtra("notificationId", notificationId);
            intentProductStockActivity.AddFlags(ActivityFlags.ClearTop);
            PendingIntent intentNewStock = PendingIntent.GetActivity(this, notificationId, intentProductStockActivity, PendingIntentFlags.UpdateCurrent);
            
            NotificationChannelHelper.CreateChannel(this, "selmetia_messages");
            NotificationCompat.Builder notification = new NotificationCompat.Builder(this, "selmetia_messages")
                .SetSmallIcon(Resource.Mipmap.ic_stat_notify_icon)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetStyle(new NotificationCompat.BigTextStyle ().BigText(message))
                .SetColor ((int)ResourceHelper.GetInstance.GetColor (this, Resource.Color.ic_launcher))
                .SetDefaults ((int)NotificationDefaults.All)
                .SetPriority((int)NotificationPriority.Max)
                .SetCategory(NotificationCompat.CategoryAlarm)
                .SetAutoCancel (true)
                .AddAction(0, GetString(Resource.String.MedicineStockPageSnoozeButton), intentNewStock)
                .AddAction(0, GetString(Resource.String.ok), intentPending);
            
            NotificationManager manager = GetSystemService(Context.NotificationService) as NotificationManager;
            manager.Notify(notificationId, notification.Build());
        }
    }
}

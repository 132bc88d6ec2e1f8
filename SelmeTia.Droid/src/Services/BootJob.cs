/*
 * Runs start-up work as a queued job: it opens the database, brings the intake history up to date,
 * then sets all alarms again. Schedule stores the reason as an int extra, and OnHandleWork casts
 * it back to AlarmScheduleReason.
 */
using System;
using Android.App;
using Android.Content;
using SelmeTia.Droid.Components.Generic;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using Android.Support.V4.App;
using Firebase.Messaging;
using Java.Lang;

namespace SelmeTia.Droid.Services {
   [Service(Permission = "android.permission.BIND_JOB_SERVICE")]
   public class BootJob : Android.Support.V4.App.JobIntentService {
      private const string KeyScheduleReason = "KeyScheduleReason";
      public static void Schedule(Context context, AlarmScheduleReason reason) {
         Intent i = new Intent(context, typeof(BootJob));
         i.PutExtra(KeyScheduleReason, (int) reason);
         Java.Lang.Class cls = Java.Lang.Class.FromType(typeof(BootJob));
         EnqueueWork(
                context,
                new ComponentName(context, cls),
                Constants.JOB_ID_ON_BOOT,
                i
                );
      }

      protected override void OnHandleWork(Intent intent) {
         // The connection is awaited synchronously, so it is open before the history update and
         // alarm setup that follow.
         DatabaseConnectionHelper.Instance.Connect().GetAwaiter().GetResult();
         // A failed history update is only reported; it does not stop the alarms from being set.
         try {
            IntakeHistoryController.UpdateHistory().GetAwaiter().GetResult();
         } catch(System.Exception ex) {
            CrashReporting.Instance.Report(this, ex);
         }
         // A missing extra falls back to the enum's default value.
         AlarmScheduleReason alarmScheduleReason = (AlarmScheduleReason) intent.GetIntExtra(KeyScheduleReason, (int) default(AlarmScheduleReason));
         GeneralNotificationHelper.SetAllAlarms(this, alarmScheduleReason);
      }
   }
}

/*
 * Queues notification work as a job. When the job runs, it hands the intent to
 * ShowGeneralNotificationWork and blocks the job thread until that work finishes.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Media;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Firebase.Messaging;
using Java.Lang;
using SelmeTia.Droid.Components.Generic;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using static Android.App.ActivityManager;
using Android.Provider;
using Android.Text;

namespace SelmeTia.Droid.Services {
   [Service(Permission = "android.permission.BIND_JOB_SERVICE")]
   public class ShowGeneralNotificationJob : Android.Support.V4.App.JobIntentService {

      public static void Run(Context context, Intent work) {
         Java.Lang.Class cls = Java.Lang.Class.FromType(typeof(ShowGeneralNotificationJob));
         // The caller's intent is passed through unchanged, so its extras reach DoWork.
         EnqueueWork(
                context,
                new ComponentName(context, cls),
                Constants.JOB_ID_SHOW_NOTIFICATION,
                work
               );
      }

      protected override void OnHandleWork(Intent intent) {
         // Blocking keeps OnHandleWork from returning before the async work completes, since
         // returning ends the job.
         new ShowGeneralNotificationWork().DoWork(this, intent).GetAwaiter().GetResult();
      }
   }
}

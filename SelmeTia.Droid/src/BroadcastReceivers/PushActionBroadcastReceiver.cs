/*
 * Turns a notification action into background work, and shows a reminder notification.
 * PushActionBroadcastReceiver hands the "action" extra, a JSON string, to PushActionJob. On a
 * worker thread, the job connects the database, deserializes the string into an ActionPushMessage
 * and runs it. It then cancels the push notification and closes the notification shade.
 * FeelingNotificationReceiver posts a notification that opens SelmeTiaActivity with a flag marking
 * where it came from.
 */
using Android.Content;
using Android.App;
using Android.Support.V4.App;
using SelmeTia.Droid.Services;
using Newtonsoft.Json;
using Java.Lang;
using SelmeTia.Models.UserDB;
using Android.Media;
using SelmeTia.Droid.Helpers;
using System.Linq;
using Java.IO;
using SelmeTia.Droid.Components.Generic;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Helpers.Notifications;

namespace SelmeTia.Droid.BroadcastReceivers
{
	[BroadcastReceiver]
	public class PushActionBroadcastReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			// Broadcasts without an "action" extra are dropped, and no job is queued for them.
			if(!intent.HasExtra("action"))
			{
				return;
			}
			PushActionJob.Schedule(context, intent.GetStringExtra("action"));
		}
	}

	[Service(Permission = "android.permission.BIND_JOB_SERVICE")]
	public class PushActionJob : JobIntentService
	{
		public static void Schedule(Context context, string action)
		{
			Intent data = new Intent(context, typeof(PushActionJob));
			data.PutExtra("action", action);
			// Every action is enqueued under the same job ID, 1008, for this service class.
			EnqueueWork(context, new ComponentName(context, Java.Lang.Class.FromType(typeof(PushActionJob))), 1008, data);
		}

		protected override void OnHandleWork(Intent intent)
		{
			// JobIntentService counts the work as done once OnHandleWork returns, so Wait holds
			// this thread until the action has run. ContinueWith runs the body even if the
			// connection task failed.
			DatabaseConnectionHelper.Instance.Connect().ContinueWith((t) => 
			{
				// If deserializing or Do throws, the cancel and close steps below do not run.
				JsonConvert.DeserializeObject<ActionPushMessage>(intent.GetStringExtra("action")).Do(this);

				(GetSystemService(Context.NotificationService) as NotificationManager).Cancel((int)SelmeTiaNotification.PUSH_NOTIFICATION);

				// Collapses the notification shade after the action has been handled.
				Intent closeIntent = new Intent(Intent.ActionCloseSystemDialogs);
				SendBroadcast(closeIntent);
			}).Wait();
		}
	}

	[BroadcastReceiver(Enabled = true)]
	public class FeelingNotificationReceiver : BroadcastReceiver
	{
		private const string TAG = nameof(FeelingNotificationReceiver);
		public override void OnReceive(Context context, Intent intent)
		{
			Intent resultIntent = new Intent(context, typeof(SelmeTiaActivity));
			resultIntent.PutExtra("from_feel_notification", true);

			PendingIntent openAppPendingIntent = PendingIntent.GetActivity(context, 0, resultIntent, PendingIntentFlags.UpdateCurrent);

			// The channel is created before the builder uses its ID, so the notification has a
			// channel to post to.
			NotificationChannelHelper.CreateChannel(context, "medicine_alarms_normal");

			var notificationBuilder = new NotificationCompat.Builder(context, "medicine_alarms_normal")
									.SetSmallIcon(Resource.Drawable.notification)
									.SetContentTitle("SelmeTia")
									.SetContentText("Scoor uw klachten")
									.SetContentIntent(openAppPendingIntent)
									.SetColor((int)ResourceHelper.GetInstance.GetColor(context, Resource.Color.colorPrimary))
									.SetDefaults((int)(NotificationDefaults.All))
									.SetPriority(NotificationCompat.PriorityDefault)
									.SetCategory(NotificationCompat.CategoryEvent)
									.SetAutoCancel(true);

			// Reusing mNotificationFeelingId replaces an earlier feeling notification instead of
			// adding a second one.
			var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
			//Show notification
			notificationManager.Notify(GeneralNotificationHelper.mNotificationFeelingId, notificationBuilder.Build());

		}
	}
}

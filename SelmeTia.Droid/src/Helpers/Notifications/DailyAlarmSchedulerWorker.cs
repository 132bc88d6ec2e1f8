/*
 * Runs as a background job that connects to the database, updates the intake history and
 * reschedules every alarm, in that order. Schedule enqueues that job for this service component.
 * Two static helpers record and read the time of the last regular planning, kept in the default
 * shared preferences as milliseconds since the epoch.
 */
using System;

using Android;
using Android.Content;
using Android.Preferences;
using Android.Support.V4.App;
using Java.Lang;
using SelmeTia.Droid.Components.Generic;
using Application = Android.App.Application;

namespace SelmeTia.Droid.Helpers.Notifications
{
	/// <summary>
	///     <para>
	///         Service that rechecks all alarms and plans new alarm notifications
	///     </para>
	/// </summary>
	[Android.App.Service(Permission = Manifest.Permission.BindJobService)]
	public class DailyAlarmSchedulerWorker : JobIntentService
	{
		private const string KeyLastRegularPlanning = "lastRegularAlarmPlanning";

		public static void Schedule(Context context)
		{
			var serviceIntent = new Intent(context, typeof(DailyAlarmSchedulerWorker));
			var @class = Class.FromType(typeof(DailyAlarmSchedulerWorker));
			// Every call uses the same job id, 1002, so repeated calls enqueue work onto one
			// shared job.
			EnqueueWork(context, new ComponentName(context, @class), 1002,
				serviceIntent);
		}

		public static void SaveLastRegularPlanning(Context context)
		{
			var preferences = PreferenceManager.GetDefaultSharedPreferences(context);
			preferences.Edit().PutLong(KeyLastRegularPlanning, SelmeTiaExtensions.MillisecondsSince1970(DateTime.Now))
				.Apply();
		}

		public static DateTime LastRegularPlanning(Context context)
		{
			var preferences = PreferenceManager.GetDefaultSharedPreferences(context);
			// A missing value falls back to 0, so a device that never saved a planning gets Epoch
			// itself back.
			var value = preferences.GetLong(KeyLastRegularPlanning, 0);
			return SelmeTiaExtensions.Epoch.AddMilliseconds(value);
		}

		protected override void OnHandleWork(Intent intent)
		{
			// Blocks until the database is connected, because the history update and the alarm
			// rescheduling that follow both depend on that connection.
			DatabaseConnectionHelper.Instance.Connect().GetAwaiter().GetResult();
			IntakeHistoryController.UpdateHistory().GetAwaiter().GetResult();
			GeneralNotificationHelper.RescheduleAllAlarms(ApplicationContext, AlarmScheduleReason.RegularAlarmService);
		}
	}
}

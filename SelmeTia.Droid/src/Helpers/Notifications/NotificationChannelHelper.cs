/*
 * Creates the app's Android notification channels, which exist only from API 26 (O) onward, and
 * answers whether notifications or a channel are enabled. CreateChannel picks a builder by channel
 * id. A null id creates the default set of alarms, messages and services, but not the intrusive,
 * order or important channels. The sound and vibration of the alarm channel come from the user's
 * preferences at the moment it is created. GetChannel creates a channel before looking it up.
 * MigrateBrokenAlarmChannel copies the settings of a channel under an older id into the current
 * alarm channel and then deletes the old one.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Preferences;
using Java.Lang;

namespace SelmeTia.Droid.Helpers.Notifications
{
	public static class NotificationChannelHelper
	{
		public const string IntrusiveAlarmId = "medicine_alarms_intrusive";
		public const string AlarmId = "medicine_alarms_normal";
		private const string OldAlarmId = "medicine_alarms";
		public const string SelmeTiaMessages = "selmetia_messages";
		public const string ForegroundServiceId = "notification_service";
		public const string SelmeTiaMessagesImportant = "selmetia_messages_important";
		public const string SelmeTiaMessagesOrder = "selmetia_messages_order";
		/// <summary>
		/// These aliases hold the same strings as AlarmId and SelmeTiaMessages, so they name the
		/// same channels.
		/// </summary>
		public const string MEDICINE_ALARMS_NORMAL = AlarmId;
		public const string SELMETIA_MESSAGES = SelmeTiaMessages;

		public static bool HasNotificationChannels => Build.VERSION.SdkInt >= BuildVersionCodes.O;

		public static void CreateChannel(Context context, string id = null)
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
				return;
			// Any id not listed here matches no case, and nothing is created for it.
			switch (id)
			{
				case null:
					CreateChannels(context);
					break;
				case AlarmId:
					CreateAlarmsChannel(context);
					break;
				case IntrusiveAlarmId:
					CreateIntrusiveAlarmsChannel(context);
					break;
				case SelmeTiaMessages:
					CreateMessagesChannel(context, SelmeTiaMessages, NotificationImportance.Default);
					break;
				case SelmeTiaMessagesOrder:
					// The strings "3" and "2" are passed on to GetVibrationPattern to choose the
					// vibration for the channel.
					CreateMessagesChannel(context, SelmeTiaMessagesOrder, NotificationImportance.Default, "3",
						"Belangrijke berichten");
					break;
				case SelmeTiaMessagesImportant: // Important message ~ Eg pharmacist
					CreateMessagesChannel(context, SelmeTiaMessagesImportant, NotificationImportance.Max, "2",
						"Apotheek berichten");
					break;
				case ForegroundServiceId:
					CreateServicesChannel(context);
					break;
			}
		}

		private static void CreateChannels(Context context)
		{
			CreateAlarmsChannel(context);
			// The name given here equals the parameter's default, so this call builds the same
			// channel as the SelmeTiaMessages case.
			CreateMessagesChannel(context, SelmeTiaMessages, NotificationImportance.Default, null, "SelmeTia berichten");
			CreateServicesChannel(context);
		}

		private static void CreateAlarmsChannel(Context context)
		{
			const string name = "Medicijn alarmen";
			var channel = new NotificationChannel(AlarmId, name, NotificationImportance.High)
			{
				LightColor = (int) Color.Teal,
				LockscreenVisibility = NotificationVisibility.Private
			};
			channel.EnableLights(true);

			var preferences = PreferenceManager.GetDefaultSharedPreferences(context);

			var attributes = new AudioAttributes.Builder().SetUsage(AudioUsageKind.Alarm).Build();
			// Sound is on when the preference is absent. Without a chosen sound, the system's
			// default notification ringtone URI is used, played with alarm audio usage.
			if (preferences.GetBoolean("notificationSoundEnabled", true))
			{
				var uriSound = preferences.GetString("notificationSelected",
					RingtoneManager.GetDefaultUri(RingtoneType.Notification).ToString());
				channel.SetSound(Uri.Parse(uriSound), attributes);
			}

			if (preferences.GetBoolean("vibrateEnabled", true))
			{
				var vibrationPattern =
					GeneralNotificationHelper.GetVibrationPattern(preferences);
				channel.SetVibrationPattern(vibrationPattern);
			}

			// Android keeps the user's sound and vibration settings once a channel id exists, so
			// re-running this after a preference change does not update those settings on that
			// channel.
			var notifManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
			notifManager.CreateNotificationChannel(channel);
		}

		private static void CreateIntrusiveAlarmsChannel(Context context)
		{
			const string name = "Uitgebreid alarm";
			var channel = new NotificationChannel(IntrusiveAlarmId, name, NotificationImportance.Max)
			{
				LightColor = (int) Color.Teal,
				LockscreenVisibility = NotificationVisibility.Public
			};
			// Bypasses Do Not Disturb and shows on the lock screen publicly, while the channel
			// itself makes no sound and does not vibrate.
			channel.SetBypassDnd(true);
			channel.EnableLights(true);
			channel.EnableVibration(false);
			channel.SetSound(null, null);
			var notifManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
			notifManager.CreateNotificationChannel(channel);
		}

		private static void CreateMessagesChannel(Context context, string channelId,
			NotificationImportance importance = NotificationImportance.Default, string vibrationIntensity = null,
			string channelName = "SelmeTia berichten")
		{
			var channel = new NotificationChannel(channelId, channelName, importance)
			{
				LightColor = (int) Color.Teal
			};
			channel.EnableVibration(true);
			channel.EnableLights(true);
			channel.LockscreenVisibility = NotificationVisibility.Private;
			// When no intensity is given, vibration stays enabled with the system's default
			// pattern.
			if (vibrationIntensity != null)
				channel.SetVibrationPattern(GeneralNotificationHelper.GetVibrationPattern(vibrationIntensity));

			var notifManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
			notifManager.CreateNotificationChannel(channel);
		}

		private static void CreateServicesChannel(Context context)
		{
			const string name = "Systeem meldingen";
			var channel = new NotificationChannel(ForegroundServiceId, name,
				NotificationImportance.Low)
			{
				LightColor = (int) Color.Teal,
				LockscreenVisibility = NotificationVisibility.Private
			};

			var notifManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
			notifManager.CreateNotificationChannel(channel);
		}

		public static bool NotificationsEnabled(Context context)
		{
			// NotificationManagerCompat is the backport of newer channel feature to older versions so 
			// this only makes sense API >= 26
			// For < 26 devices, it returns if notification are enabled or not
			return NotificationManagerCompat.From(context).AreNotificationsEnabled();
		}

		public static bool NotificationChannelEnabled(Context context, string channelId)
		{
			// Before API 26 there are no channels to disable, so this reports true.
			if (!HasNotificationChannels)
				return true;
			var manager = context.GetSystemService(Context.NotificationService) as NotificationManager;
			var channel = manager.GetNotificationChannel(channelId);
			// A channel that has not been created yet is also reported as enabled.
			if (channel == null)
				return true;
			// A user who turns a channel off leaves it with importance None, and only that
			// importance counts as disabled.
			return channel.Importance != NotificationImportance.None;
		}

		public static NotificationChannel GetChannel(Context context, string channel)
		{
			var notifManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
			// Creating the channel first means the lookup below finds it on API 26 and later, for
			// any id that CreateChannel knows.
			CreateChannel(context, channel);
			return notifManager.GetNotificationChannel(channel);
		}

		/// <summary>
		///     Searches for the old alarm channel, moves its settings to the new one and deletes the old channel
		/// </summary>
		public static void MigrateBrokenAlarmChannel(Context context)
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.O) return;
			var notifManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
			// If the manager or the old channel is missing, there is nothing to migrate and the
			// method returns.
			var oldAlarmsChannel = notifManager?.GetNotificationChannel(OldAlarmId);
			if (oldAlarmsChannel == null)
				return;

			const string name = "Medicijn alarmen";
			// The new channel is always given High importance. Its light color, lock-screen
			// visibility, lights, sound and vibration pattern are copied from the old channel, and
			// the pattern only when the old channel vibrates.
			var channel = new NotificationChannel(AlarmId, name, NotificationImportance.High)
			{
				LightColor = oldAlarmsChannel.LightColor,
				LockscreenVisibility = oldAlarmsChannel.LockscreenVisibility
			};
			channel.EnableLights(oldAlarmsChannel.ShouldShowLights());
			channel.SetSound(oldAlarmsChannel.Sound,
				new AudioAttributes.Builder().SetUsage(AudioUsageKind.Alarm).Build());
			if (oldAlarmsChannel.ShouldVibrate())
				channel.SetVibrationPattern(oldAlarmsChannel.GetVibrationPattern());
			notifManager.CreateNotificationChannel(channel);
			// Deletion comes after the new channel is created, so the old settings have already
			// been read and applied.
			notifManager.DeleteNotificationChannel(oldAlarmsChannel.Id);
		}
	}
}

/*
 * Reacts to two system broadcasts so that scheduled alarms survive a restart or a change of time
 * zone. A boot goes straight to BootJob.Schedule. A zone change first compares the stored zone
 * with TimeZoneInfo.Local. Only when they differ does it reschedule through BootJob, record the
 * new zone and a changed flag in the default shared preferences, and post a warning notification
 * that opens SelmeTiaActivity. The stored PREF_TIMEZONE value is the only state carried from one
 * broadcast to the next.
 */
using System;
using Android.App;
using Android.Content;
using Android.Support.V7.Preferences;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.Droid.Services;
using NotificationCompat = Android.Support.V4.App.NotificationCompat;

namespace SelmeTia.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[]{
        Intent.ActionBootCompleted,
        Intent.ActionTimezoneChanged
    })]
    public class BootReceiver : BroadcastReceiver
    {
        // Preference key for the zone id last acted on; it is written only when a change is
        // detected, so a zone switch with the same base offset leaves the old id in place.
        public const string PREF_TIMEZONE = "PREF_CURRENT_TIMEZONE";
        // Set to true together with PREF_TIMEZONE on each detected change; nothing in this
        // receiver sets it back to false.
        public const string PREF_TIMEZONE_CHANGED = "PREF_CURRENT_TIMEZONE_CHANGED";

        public override void OnReceive(Context context, Intent intent)
        {
            string action = intent.Action;
            switch (action)
            {
                case Intent.ActionBootCompleted:
                    BootJob.Schedule(context, AlarmScheduleReason.SystemBootCompleted);
                    break;
                case Intent.ActionTimezoneChanged:
                    CheckTimeZoneChange(context);
                    break;
            }
        }

        private void CheckTimeZoneChange(Context context)
        {
            ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(context);
            string lastTimeZoneId = preferences.GetString(PREF_TIMEZONE, null);
            string currentTimeZoneId = TimeZoneInfo.Local.Id;
            // A missing stored id counts as a change, so the first zone broadcast always
            // reschedules. After that only base offsets are compared: moving from one +01:00 zone
            // to another does nothing, while moving from +01:00 to +00:00 reschedules.
            if (lastTimeZoneId == null || TimeZoneOffset(lastTimeZoneId) != TimeZoneOffset(currentTimeZoneId))
            {
                Fb.Log("Timezone changed");
                BootJob.Schedule(context, AlarmScheduleReason.DeviceTimezoneChanged);
                preferences.Edit().PutString(PREF_TIMEZONE, currentTimeZoneId).PutBoolean(PREF_TIMEZONE_CHANGED, true)
                    .Apply();
                ShowTimeZoneNotification(context);
            }
        }

        private TimeSpan TimeZoneOffset(string timeZoneId)
        {
            TimeZoneInfo zoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
            return zoneInfo.BaseUtcOffset;
        }

        private void ShowTimeZoneNotification(Context context)
        {
            Intent intent = new Intent(context, typeof(SelmeTiaActivity));
            // Request code 0 with UpdateCurrent reuses one pending intent for every time-zone
            // warning, refreshing it rather than creating a new one each time.
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0,  intent, PendingIntentFlags.UpdateCurrent);
            var resource = ResourceHelper.GetInstance;
            NotificationChannelHelper.CreateChannel(context, "selmetia_messages");
            NotificationCompat.Builder notification = new NotificationCompat.Builder(context, "selmetia_messages")
                .SetSmallIcon(Resource.Mipmap.ic_stat_notify_icon)
                .SetContentTitle("SelmeTia")
                .SetContentText(AppResources.TimeZoneChangeWarning)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(AppResources.TimeZoneChangeWarning))
                .SetContentIntent(pendingIntent)
                .SetColor((int)resource.GetColor(context, Resource.Color.ic_launcher))
                .SetDefaults((int) NotificationDefaults.All)
                .SetAutoCancel(true);

            NotificationManager manager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            manager?.Notify(GeneralNotificationHelper.mNotificationTimeZoneId, notification.Build());
        }
    }
}

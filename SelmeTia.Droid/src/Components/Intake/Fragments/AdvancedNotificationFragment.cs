/*
 * Shows the advanced notification preferences from an XML resource and reacts to two of their keys
 * while the screen is in front. Turning "alarmIntrusive" on first creates its notification
 * channel. After that, a change to either key reschedules the medicine alarms with reason
 * SettingsChanged, and every other key is ignored.
 */
using Android.Content;
using Android.OS;
using Android.Support.V7.Preferences;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;

namespace SelmeTia.Droid.Components.Intake.Fragments
{
    /// <summary>
    /// The advanced notification settings (opened from NotificationFragment): the ringing alarm instead of a
    /// notification, the medicines on the alarm screen and the daily summaries.
    /// </summary>
    public class AdvancedNotificationFragment : PreferenceFragmentCompat, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.notifications_advanced);

            AnalyticsSDkHelper.Instance.LogEvent($"{Tags.NOTIFICATIONS}_advanced_{Tags.SETTINGS}_{Tags.VIEW}");
        }

        public override void OnResume()
        {
            base.OnResume();
            // Registered only while resumed and paired with the unregister in OnPause, so a paused
            // fragment gets no callbacks and changes made while it is paused are not handled here.
            PreferenceManager.SharedPreferences.RegisterOnSharedPreferenceChangeListener(this);
        }

        public override void OnPause()
        {
            PreferenceManager.SharedPreferences.UnregisterOnSharedPreferenceChangeListener(this);
            base.OnPause();
        }

        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            switch (key)
            {
                case "alarmIntrusive":
                    if (sharedPreferences.GetBoolean(key, false))
                    {
                        // The channel is created before the alarms are rescheduled below; turning
                        // the option off creates nothing and only reschedules.
                        NotificationChannelHelper.CreateChannel(Context, "medicine_alarms_intrusive");
                    }
                    // the planned reminders become alarms or notifications
                    GeneralNotificationHelper.SetMedicineAlarms(Context, AlarmScheduleReason.SettingsChanged);
                    break;
                // Rescheduling is all this key needs, and the alarm code reads the new value
                // itself.
                case "giveDailySummaries":
                    GeneralNotificationHelper.SetMedicineAlarms(Context, AlarmScheduleReason.SettingsChanged);
                    break;
            }
        }
    }
}

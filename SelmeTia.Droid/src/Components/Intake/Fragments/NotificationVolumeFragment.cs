/*
 * Keeps the reminder sound and vibration preferences consistent while the screen is shown,
 * reacting to shared preference changes between OnResume and OnPause. The vibration intensity list
 * is disabled when vibration is off, and its summary names the chosen intensity. Switching sound
 * on while no sound has been chosen stores the device's default ringtone.
 */
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Support.V7.Preferences;
using SelmeTia.Droid.Helpers;

namespace SelmeTia.Droid.Components.Intake.Fragments
{
    /// <summary>
    /// Sound and vibration of the reminders (opened from NotificationFragment when the ringing alarm is on, or when
    /// the device has no notification channels to set them in).
    /// </summary>
    public class NotificationVolumeFragment : PreferenceFragmentCompat, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.notifications_volume);

            AnalyticsSDkHelper.Instance.LogEvent($"{Tags.NOTIFICATIONS}_sound_{Tags.SETTINGS}_{Tags.VIEW}");

            // Runs once at creation because the change listener is only registered from OnResume.
            UpdateVibrateIntensity();
        }

        public override void OnResume()
        {
            base.OnResume();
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
                case "vibrateEnabled":
                case "vibrateIntensity":
                    UpdateVibrateIntensity();
                    break;
                case "soundEnabled":
                    // Applies only when sound is switched on and no sound has been chosen yet; an
                    // existing choice is kept.
                    if (sharedPreferences.GetBoolean(key, true) && sharedPreferences.GetString("soundSelected", null) == null)
                    {
                        // the alarm rings the default ringtone until another is chosen
                        sharedPreferences.Edit()
                            .PutString("soundSelected", RingtoneManager.GetDefaultUri(RingtoneType.Ringtone).ToString())
                            .Apply();
                    }
                    break;
            }
        }

        private void UpdateVibrateIntensity()
        {
            var intensityPref = (ListPreference)FindPreference("vibrateIntensity");
            // An unset vibrateEnabled counts as on.
            intensityPref.Enabled = PreferenceManager.SharedPreferences.GetBoolean("vibrateEnabled", true);
            var names = Resources.GetStringArray(Resource.Array.vibrate_intensities);
            // A missing value counts as index 1. TryParse leaves 0 when the value is not a number,
            // so such a value shows the first name.
            int.TryParse(intensityPref.Value ?? "1", out var index);
            // An index outside the array falls back to the second name, so the array needs at
            // least two entries.
            intensityPref.Summary = index >= 0 && index < names.Length ? names[index] : names[1];
        }
    }
}

/*
 * Settings screen for medicine alarm notifications, built from the notifications XML.
 * OnCreatePreferences seeds list defaults from stored values, wires the channel-settings and
 * advanced-settings entries, and links the alarm volume slider to the system alarm stream with a
 * short sound preview when volume adaptation applies. The sound used and the settings screen
 * opened both depend on the alarmIntrusive flag and on whether notification channels exist. While
 * resumed, the fragment listens for preference changes and refreshes the matching summaries
 * through the update methods.
 */
using Java.Interop;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Preferences;
using Android.Widget;
using System;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.Droid.Helpers;
using Application = Android.App.Application;

namespace SelmeTia.Droid.Components.Intake.Fragments
{
    public class NotificationFragment : PreferenceFragmentCompat, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        /// <summary>
        /// Fallback list values are stored as strings, the form ListPreference keeps, and are
        /// parsed to int before use.
        /// </summary>
        public const string TEN_MINUTE_INTERVAL = "2";
        public const string NEVER_INTERVAL = "8";

        Handler _ringtoneHandler = new Handler();
        Ringtone _ringtone;
        /// <summary>
        /// Fallback for every read of alarmIntrusive.
        /// </summary>
        bool intrusiveAlarmDefault;

        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.notifications);

            var prefs = PreferenceManager.SharedPreferences;

            AnalyticsSDkHelper.Instance.LogEvent($"{Tags.NOTIFICATIONS}_{Tags.SETTINGS}_{Tags.VIEW}");

            var pref = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Activity);
            var intervalPref = (ListPreference)FindPreference("snoozeTime");
            var repeatPref = (ListPreference)FindPreference("alarmAutoRepeat");
            int value = int.Parse(pref.GetString("snoozeTime", TEN_MINUTE_INTERVAL));
            int repeatValue = int.Parse(pref.GetString("autoRepeatTime", NEVER_INTERVAL));
            intervalPref.SetDefaultValue(value);
            repeatPref.SetDefaultValue(repeatValue);

            FindPreference("goToNativeSettings").PreferenceClick += (a, b) => {
                // With intrusive alarms on, or without notification channels, the in-app
                // NotificationVolumeFragment replaces this screen and stays on the back stack.
                // Otherwise the system settings for the medicine_alarms_normal channel open.
                if (prefs.GetBoolean("alarmIntrusive", false) || !NotificationChannelHelper.HasNotificationChannels)
                {
                    Activity.SupportFragmentManager
                        .BeginTransaction()
                        .Replace(Resource.Id.settingcontainer, new NotificationVolumeFragment())
                        .AddToBackStack(null)
                        .SetCustomAnimations(Android.Resource.Animator.FadeIn, Android.Resource.Animator.FadeOut)
                        .Commit();
                    return;
                }
                // The channel is created first, because the system channel settings screen needs a
                // channel that exists for this package.
                NotificationChannelHelper.CreateChannel(Context, "medicine_alarms_normal");
                Intent intent = new Intent("android.settings.CHANNEL_NOTIFICATION_SETTINGS");
                intent.PutExtra("android.provider.extra.APP_PACKAGE", Context.PackageName);
                intent.PutExtra("android.provider.extra.CHANNEL_ID", "medicine_alarms_normal");
                StartActivity(intent);
            };

            FindPreference("goToAdvancedSettings").PreferenceClick += (a, b) =>
            {
                // CommitAllowingStateLoss commits even after state was saved, but the change can
                // then be lost if the activity is restored.
                Activity.SupportFragmentManager
                    .BeginTransaction()
                    .Replace(Resource.Id.settingcontainer, new AdvancedNotificationFragment())
                    .AddToBackStack(null)
                    .CommitAllowingStateLoss();
            };


            AudioManager audioManager = (AudioManager)Context.GetSystemService(Context.AudioService);
            var _alarmVolPref = FindPreference("alarmVolPref") as SeekBarPreference;
            if (GeneralNotificationHelper.ShouldAdaptVolume())
            {
                _alarmVolPref.Max = audioManager.GetStreamMaxVolume(Stream.Alarm);
                // -1 marks a volume that was never saved; the slider then starts at the current
                // alarm stream volume.
                if (PreferenceManager.SharedPreferences.GetInt("alarmVolPref", -1) == -1)
                {
                    _alarmVolPref.Value = audioManager.GetStreamVolume(Stream.Alarm);
                }
                _alarmVolPref.PreferenceChange += (object sender, Preference.PreferenceChangeEventArgs args) => {
                    // Cancels any pending stop and the previous preview, so only one ringtone
                    // plays at a time.
                    _ringtoneHandler.RemoveCallbacksAndMessages(null);
                    _ringtone?.Stop();

                    // Flag 0 changes the alarm stream volume without showing the system volume UI.
                    audioManager.SetStreamVolume(
                        Stream.Alarm,
                        (int)args.NewValue,
                        0
                    );

                    _ringtone = RingtoneManager.GetRingtone(Context, GetAlarmUri());
                    // Alarm usage makes the preview play on the alarm stream, at the volume just
                    // set.
                    _ringtone.AudioAttributes = new AudioAttributes.Builder()
                        .SetUsage(AudioUsageKind.Alarm)
                        .Build();
                    _ringtone.Play();

                    // The preview stops after 3000 ms unless a newer change cancels this callback
                    // first.
                    _ringtoneHandler.PostDelayed(() => _ringtone.Stop(), 3000);
                };
            } else
            {
                // Without volume adaptation the slider is removed from the screen.
                PreferenceScreen.RemovePreference(_alarmVolPref);
            }

            updateAllComponents();
        }

        private Android.Net.Uri GetAlarmUri()
        {
            // With intrusive alarms on, or without channels, the sound is the stored soundSelected
            // URI, or the default ringtone when none is stored. Otherwise it is the sound set on
            // the medicine_alarms_normal channel.
            bool intrusive = PreferenceManager.SharedPreferences.GetBoolean("alarmIntrusive", this.intrusiveAlarmDefault);
            if (intrusive || !NotificationChannelHelper.HasNotificationChannels)
            {
                string value = PreferenceManager.SharedPreferences.GetString("soundSelected", null);
                if (value == null)
                    return RingtoneManager.GetDefaultUri(RingtoneType.Ringtone);
                else
                    return Android.Net.Uri.Parse(value);
            } else
            {
                return NotificationChannelHelper.GetChannel(Context, "medicine_alarms_normal").Sound;
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // The listener is registered only between OnResume and OnPause, so changes made while
            // paused do not refresh summaries.
            PreferenceManager.SharedPreferences.RegisterOnSharedPreferenceChangeListener(this);
        }

        public override void OnPause()
        {
            PreferenceManager.SharedPreferences.UnregisterOnSharedPreferenceChangeListener(this);
            base.OnPause();
        }

        /// <summary>
        /// Keys other than the four handled here are ignored.
        /// </summary>
        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            switch (key)
            {
                case "alarmIntrusive":
                    updateAllComponents();
                    Toast.MakeText(Context, "Let op! Deze functionaliteit werkt niet altijd goed op Samsung apparaten.", ToastLength.Long).Show();
                    break;
                case "snoozeTime":
                    updateSnoozeTime();
                    break;
                case "notificationText":
                    updateNotificationTitle();
                    break;
                case "alarmAutoRepeat":
                    updateAutoRepeat();
                    break;
            }
        }

        /// <summary>
        /// Enables the preference only when intrusive alarms are on, and returns that same flag.
        /// </summary>
        public bool enableDependingAlarmState(Preference pref)
        {
            var isAlarmIntrusive = PreferenceManager.SharedPreferences.GetBoolean("alarmIntrusive", intrusiveAlarmDefault);
            pref.Enabled = isAlarmIntrusive;
            return isAlarmIntrusive;
        }

        /// <summary>
        /// updateAutoRepeat is not called here, so the auto-repeat summary and its warning toast
        /// update only when that preference changes.
        /// </summary>
        public void updateAllComponents()
        {
            updateSnoozeTime();
            updateNotificationTitle();
            // The channel settings entry's summary names the alarm or the normal channel, to match
            // alarmIntrusive.
            int id = PreferenceManager.SharedPreferences.GetBoolean("alarmIntrusive", this.intrusiveAlarmDefault) ? Resource.String.notification_channel_alarm : Resource.String.notification_channel_normal;
            this.FindPreference("goToNativeSettings").SetSummary(id);
        }

        public void updateSnoozeTime()
        {
            var snoozePref = (ListPreference)FindPreference("snoozeTime");
            int index = -1;
            int value;
            // A null list value falls back to TEN_MINUTE_INTERVAL.
            if (snoozePref.Value != null)
            {
                value = int.Parse(snoozePref.Value);
            }
            else
            {
                value = int.Parse(TEN_MINUTE_INTERVAL);
            }
            // The stored value is used as an index into the snoozetimes typed array, so value 2
            // takes the string resource at index 2 as the summary. GetResourceId returns -1 when
            // that entry has no resource id, and the summary is then left unchanged.
            var ta = Resources.ObtainTypedArray(Resource.Array.snoozetimes);
            index = ta.GetResourceId(value, -1);
            // Recycle returns the typed array once it has been read, as TypedArray requires.
            ta.Recycle();
            if (index != -1)
            {
                snoozePref.SetSummary(index);
            }
        }

        public void updateAutoRepeat()
        {
            var repeatPref = (ListPreference)FindPreference("alarmAutoRepeat");
            int index = -1;
            int value;
            if (repeatPref.Value != null)
            {
                value = int.Parse(repeatPref.Value);
            }
            else
            {
                // Also falls back to TEN_MINUTE_INTERVAL and reads the same snoozetimes array as
                // updateSnoozeTime.
                value = int.Parse(TEN_MINUTE_INTERVAL);
            }
            var ta = Resources.ObtainTypedArray(Resource.Array.snoozetimes);
            index = ta.GetResourceId(value, -1);
            ta.Recycle();
            if (index != -1)
            {
                repeatPref.SetSummary(index);
            }
            // The warning toast is shown on every call, so every change of alarmAutoRepeat shows
            // it.
            Toast.MakeText(Context, "Let op! Deze functionaliteit wordt nog getest. Mogelijk gaat je alarm te vaak af of is het alarm niet goed uit te zetten.", ToastLength.Long).Show();
        }

        public void updateNotificationTitle()
        {
            var notificationTextPref = (EditTextPreference)FindPreference("notificationText");
            // A null Text is not equal to string.Empty, so it goes to the else branch, which shows
            // the stored text or the default string.
            if (notificationTextPref.Text == string.Empty)
            {
                // Removing the key makes any read of notificationText fall back to its default.
                PreferenceManager.SharedPreferences.Edit().Remove("notificationText").Commit();
                notificationTextPref.SetSummary(Resource.String.notification_text_default);
            }
            else
                notificationTextPref.Summary = PreferenceManager.SharedPreferences.GetString("notificationText", this.Resources.GetString(Resource.String.notification_text_default));
        }
    }
}

/*
 * Runs a medicine alarm as a foreground service. Each start command builds an alarm-category
 * notification from the intent's JSON extra, makes the service foreground with it, and then plays
 * a ringtone and vibrates according to the default shared preferences. Both the notification's tap
 * action and its full-screen action open AlarmActivity with a copy of the incoming extras. The
 * ringtone and vibrator are held in static fields, so they outlive a single start call; they are
 * stopped only in OnDestroy. The wake lock from Notifications.AlarmAlertWakeLock is released in
 * OnDestroy and on both early-exit paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using SelmeTia.Droid.Components.Intake.Activities;
using Newtonsoft.Json;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// The Permission property requires components that start or bind this service to hold
    /// WAKE_LOCK.
    /// </summary>
    [Service(Permission = "android.permission.WAKE_LOCK")]
    class AlarmService : Service
    {
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // A null intent has no alarm data, so nothing is shown and the wake lock is dropped
            // straight away.
            if (intent == null)
            {
                Notifications.AlarmAlertWakeLock.ReleaseCpuLock();
                return StartCommandResult.NotSticky;
            }

            // If the alarm channel is disabled, the service returns before StartForeground.
            // IsNotificationChannelOn has already released the wake lock on that path.
            if (!IsNotificationChannelOn())
                return StartCommandResult.NotSticky;

            // Both pending intents copy the incoming extras, so AlarmActivity receives the same
            // NOTIFICATION payload that is parsed just below.
            var contentIntent = CreatePendingContentIntent(intent);
            var fullScreenIntent = CreatePendingFullScreenIntent(intent);
            (string title, List<string> messages) = GetNotificationInfo(intent);
            var notification = CreateNotification(title, messages, contentIntent, fullScreenIntent);

            // When you start a foreground service, a notification must be shown to the user. If you do not call Service.StartForeground() before the service.StartForegroundService() timeout period passes, Android stops your service and declares your app to be ANR.
            StartForeground(Notifications.GeneralNotificationHelper.mNotificationService, notification);

            // InitAlarm must come first, because Vibrate inside StartAlarm calls the vibration
            // field that InitAlarm fills.
            InitAlarm();
            StartAlarm();

            // With NotSticky, the system does not recreate the service after it is killed unless
            // start intents are still pending.
            return StartCommandResult.NotSticky;
        }

        private bool IsNotificationChannelOn()
        {
            // The channel is created before its enabled state is queried, so the query has a
            // channel to inspect.
            Notifications.NotificationChannelHelper.CreateChannel(this, "medicine_alarms_intrusive");
            if (Notifications.NotificationChannelHelper.NotificationChannelEnabled(this, "medicine_alarms_intrusive"))
                return true;

            // safety net mechanism, shouldn't happen
            Logger.Log(LogLevel.ERROR, new Util.CustomException("Intrusive alarm is off", System.Environment.StackTrace), null);
            Notifications.AlarmAlertWakeLock.ReleaseCpuLock();
            return false;
        }

        private PendingIntent CreatePendingContentIntent(Intent intent)
        {
            var contentIntent = new Intent(this, typeof(AlarmActivity));
            contentIntent.PutExtras(intent);
            // The request code 9292 differs from the full-screen one, which keeps the two
            // PendingIntents separate. UpdateCurrent replaces the extras of an existing match with
            // the newest alarm's extras.
            return PendingIntent.GetActivity(this, 9292, contentIntent, PendingIntentFlags.UpdateCurrent);
        }

        private PendingIntent CreatePendingFullScreenIntent(Intent intent)
        {
            var contentIntent = new Intent(this, typeof(AlarmActivity));
            contentIntent.PutExtras(intent);
            // The action makes this intent distinguishable from the tap intent through
            // Intent.Action.
            contentIntent.SetAction("fullscreen_activity");
            // NewTask is needed to start an activity from a service context. NoUserAction marks
            // the launch as not user-initiated.
            contentIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.NoUserAction);
            return PendingIntent.GetActivity(this, 9293, contentIntent, PendingIntentFlags.UpdateCurrent);
        }

        private (string title, List<string> messages) GetNotificationInfo(Intent intent)
        {
            try
            {
                // A missing extra, malformed JSON or the JSON literal null each throw here or on
                // the next line. All of them land in the catch below.
                var notification = JsonConvert.DeserializeObject<Models.Helpers.Notification>(intent.GetStringExtra("NOTIFICATION"));
                string title = notification.Message;
                List<string> messages = notification.DetailMessages;
                return (title, messages);
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.ERROR, e, null);
                // The fallback is a fixed title with an empty detail list, so CreateNotification
                // skips the inbox style.
                return ("Tijd om medicijnen in te nemen", new List<string>());
            }
        }

        private Notification CreateNotification(string title, List<string> messages, PendingIntent pendingContentIntent, PendingIntent pendingFullScreenIntent)
        {
            var info = "Klik om in te nemen";

            // The channel id must match the one that IsNotificationChannelOn creates and checks,
            // or the enabled check would test a different channel.
            var notification = new NotificationCompat.Builder(this, "medicine_alarms_intrusive")
                .SetOngoing(true)
                .SetAutoCancel(false)
                .SetContentTitle(title)
                .SetContentText(info)
                .SetColor((int)GetNotificationColor())
                .SetCategory(Notification.CategoryAlarm)
                .SetVisibility((int)NotificationVisibility.Public)
                .SetPriority((int)NotificationPriority.Max)
                .SetSmallIcon(Resource.Drawable.notification_icon)
                .SetContentIntent(pendingContentIntent)
                .SetFullScreenIntent(pendingFullScreenIntent, true)
                .SetAutoCancel(true);

            // The expanded inbox layout is added only when there are detail lines, with one line
            // per message. A null or empty list leaves the plain title and text.
            if (messages != null && messages.Count > 0)
            {
                var style = new NotificationCompat.InboxStyle()
                    .SetBigContentTitle(title)
                    .SetSummaryText(info);
                foreach (string m in messages)
                {
                    style.AddLine(m);
                }
                notification.SetStyle(style);
            }
            return notification.Build();
        }

        private Color GetNotificationColor()
        {
            try
            {
                // Any failure to resolve the colour resource is logged, and a fixed teal is used
                // instead.
                return ResourceHelper.GetInstance.GetColor(this, Resource.Color.colorSecondary);
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.ERROR, e, null);
                return Color.Teal;
            }
        }

        public override void OnDestroy()
        {
            // Stopping happens before base.OnDestroy, so sound, vibration and the wake lock all
            // end together with the service.
            StopAlarm();
            base.OnDestroy();
        }

        /// <summary>
        /// These fields are static, so a later start command finds the ringtone already playing and
        /// does not start a second one.
        /// </summary>
        private static Ringtone ringtone = null;
        private static Vibrator vibration = null;

        private void StopAlarm()
        {
            ringtone?.Stop();
            ringtone = null;
            vibration?.Cancel();
            vibration = null;
            Notifications.AlarmAlertWakeLock.ReleaseCpuLock();
        }

        private void InitAlarm()
        {
            // The vibrator is fetched once and reused until StopAlarm clears it.
            if (vibration == null)
            {
                vibration = (Vibrator)GetSystemService(Context.VibratorService);
            }
        }

        private void StartAlarm()
        {
            try
            {
                ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(this);
                if (sharedPreferences.GetBoolean("soundEnabled", true))
                {
                    // A new ringtone is built only when none exists or the current one has stopped
                    // playing.
                    if (ringtone == null || !ringtone.IsPlaying)
                    {
                        // When nothing is stored, the device's default ringtone URI is used. A
                        // stored empty string fails the length check below, so no sound is played.
                        var uriString = sharedPreferences.GetString("soundSelected", RingtoneManager.GetDefaultUri(RingtoneType.Ringtone).ToString());
                        if (uriString.Length > 0)
                        {
                            var uri = Android.Net.Uri.Parse(uriString);
                            ringtone = RingtoneManager.GetRingtone(this, uri);
                            var attributes = new AudioAttributes.Builder()
                                                                .SetUsage(AudioUsageKind.Alarm)
                                                                .Build();
                            // Alarm usage routes playback to the alarm audio stream rather than
                            // the ringer stream.
                            ringtone.AudioAttributes = attributes;

                            ringtone.Play();
                        }
                    }
                }

                // Vibration is controlled separately from sound and defaults to on with intensity
                // "1".
                if (sharedPreferences.GetBoolean("vibrateEnabled", true))
                {
                    Vibrate(sharedPreferences.GetString("vibrateIntensity", "1"));
                }
            }
            catch (ArgumentException e)
            {
                // Inside this handler, any failure of the fallback is reported instead of being
                // rethrown.
                try
                {
                    // When the exception's ParamName is "instance", the alarm retries with the
                    // default ringtone and intensity "1". Any other ArgumentException only
                    // vibrates.
                    if (e.ParamName == "instance")
                    {
                        ringtone = RingtoneManager.GetRingtone(this, RingtoneManager.GetDefaultUri(RingtoneType.Ringtone));
                        ringtone.Play();
                        Vibrate("1");
                        CrashReporting.Instance.Report(this, e);
                    }
                    else
                    {
                        Vibrate("1");
                        CrashReporting.Instance.Report(this, e);
                    }
                }
                catch (Exception e2)
                {
                    CrashReporting.Instance.Report(this, e2);
                }
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(this, e);
            }
        }

        private void Vibrate(string intensity)
        {
            // This pattern is kept for any intensity other than "0", "1" or "2". Each pattern
            // gives a wait, then a vibration, then a pause, in milliseconds. For example, "1"
            // waits 0, vibrates 1000 and pauses 500.
            var pattern = new long[] { 100, 100, 100 };
            switch (intensity)
            {
                case "0":
                    pattern = new long[] { 0, 500, 300 };
                    break;
                case "1":
                    pattern = new long[] { 0, 1000, 500 };
                    break;
                case "2":
                    pattern = new long[] { 0, 5000, 1000 };
                    break;
            }
            // A repeat index of 0 loops the whole pattern until StopAlarm calls Cancel.
            vibration.Vibrate(pattern, 0);
        }

        public override IBinder OnBind(Intent intent)
        {
            // The service is only started, never bound, so no binder is returned.
            return null;
        }
    }
}

using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Intake.Fragments;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using Newtonsoft.Json;

namespace SelmeTia.Droid.Components.Intake.Activities
{
    /// <summary>
    /// The ringing reminder of an intake moment (the intrusive alarm started by AlarmService). The user takes the
    /// moment's medicines (the details: AlarmFragment) or snoozes the reminder.
    /// The intent carries what AlarmService got: "NOTIFICATION" (the notification as JSON), "MomentId" or
    /// "HistoryMomentId", "momentTimeTicks", the alarm id and the notification id.
    /// </summary>
    [Activity(Label = "Herinnering", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop,
        ExcludeFromRecents = true)]
    public class AlarmActivity : SelmeTiaSecureActivity
    {
        private const string KeyDetailsShown = "detailsShown";

        private bool _detailsShown;
        private bool _alarmStopped;

        /// <summary>
        /// Whether the intake history is up to date, so that the moment of the reminder can be found in it
        /// </summary>
        public bool HasLoadedHistory { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_alarm);

            // Lets the reminder show over the lock screen, switch the screen on and keep it on
            // while shown.
            Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.TurnScreenOn | WindowManagerFlags.KeepScreenOn);

            ShowReminder();

            FindViewById<Button>(Resource.Id.btnAlarmDismiss).Click += (sender, e) =>
            {
                Fb.Log("med_alarm_screen_take");
                LoadDetailsFragment();
            };
            FindViewById<Button>(Resource.Id.btnAlarmSnooze).Click += (sender, e) =>
            {
                Fb.Log("med_alarm_screen_snooze");
                SnoozeAlarm();
                Finish();
            };

            LoadHistory();

            // Recreated with the details shown: the fragment manager restores the fragment, so
            // only the flag is restored and the alarm panel hidden.
            if (bundle != null && bundle.GetBoolean(KeyDetailsShown, false))
            {
                // the details fragment is restored by the fragment manager
                _detailsShown = true;
                FindViewById(Resource.Id.llAlarm).Visibility = ViewStates.Gone;
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Single top: a new alarm reaches the running screen. The intent is replaced so the
            // texts, snooze and details read the new alarm's extras. The flags are reset so that
            // alarm can be stopped and its details shown.
            Intent = intent;
            _alarmStopped = false;
            _detailsShown = false;
            FindViewById(Resource.Id.llAlarm).Visibility = ViewStates.Visible;
            ShowReminder();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutBoolean(KeyDetailsShown, _detailsShown);
        }

        private void ShowReminder()
        {
            string title = "Tijd om medicijnen in te nemen";
            List<string> messages = null;
            // Unreadable JSON keeps the default title and no details; it is reported, not thrown.
            try
            {
                var serialized = Intent.GetStringExtra(GeneralNotificationHelper.EXTRA_NOTIFICATION);
                if (serialized != null)
                {
                    var notification = JsonConvert.DeserializeObject<Models.Helpers.Notification>(serialized);
                    title = notification.Message ?? title;
                    messages = notification.DetailMessages;
                }
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(this, e);
            }

            FindViewById<TextView>(Resource.Id.txtAlarmTitle).Text = title;
            FindViewById<TextView>(Resource.Id.txtAlarmInfo).Text = messages != null ? string.Join("\n", messages) : string.Empty;
        }

        private async void LoadHistory()
        {
            try
            {
                await DatabaseConnectionHelper.Instance.Connect();
                // A running update is not started twice; its UpdatedHistory event sets the flag.
                if (IntakeHistoryController.IsUpdatingHistory)
                {
                    // the running update ends with UpdatedHistory
                    IntakeHistoryController.UpdatedHistory += HistoryUpdated;
                    return;
                }

                await IntakeHistoryController.UpdateHistory();
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(this, e);
            }

            // Also set when connecting or updating failed.
            HasLoadedHistory = true;
        }

        private void HistoryUpdated()
        {
            IntakeHistoryController.UpdatedHistory -= HistoryUpdated;
            HasLoadedHistory = true;
        }

        protected override void OnDestroy()
        {
            // Also needed when HistoryUpdated never ran: removing a handler that was not added
            // does nothing.
            IntakeHistoryController.UpdatedHistory -= HistoryUpdated;
            base.OnDestroy();
        }

        /// <summary>
        /// The reminder was seen: the alarm stops and the moment's medicines are shown to take
        /// </summary>
        public void LoadDetailsFragment()
        {
            StopAlarm();

            // The alarm stops even when the details are already shown or the screen is finishing.
            if (_detailsShown || IsFinishing)
            {
                return;
            }

            _detailsShown = true;
            FindViewById(Resource.Id.llAlarm).Visibility = ViewStates.Gone;

            // The fragment gets a copy of the intent's extras, everything AlarmService put in.
            var fragment = new AlarmFragment { Arguments = Intent.Extras != null ? new Bundle(Intent.Extras) : new Bundle() };
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.alarmDetailsContainer, fragment)
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// The alarm stops and rings again after the snooze time of the settings
        /// </summary>
        public void SnoozeAlarm()
        {
            StopAlarm();

            SnoozeJob.Schedule(this,
                Intent.GetStringExtra(GeneralNotificationHelper.EXTRA_NOTIFICATION),
                Intent.GetStringExtra("MomentId"),
                Intent.GetIntExtra(GeneralNotificationHelper.EXTRA_ALARMID, 0));
        }

        /// <summary>
        /// Ends the ringing and vibrating of AlarmService and removes its notification
        /// </summary>
        private void StopAlarm()
        {
            // Take and snooze both stop the alarm, and take may come more than once. The flag
            // makes the rest run once per alarm.
            if (_alarmStopped)
            {
                return;
            }

            _alarmStopped = true;
            StopService(new Intent(this, typeof(AlarmService)));
            AlarmAlertWakeLock.ReleaseCpuLock();

            var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
            // Cancels the service's fixed notification, and the alarm's own notification when the
            // intent carries one; 0 means none.
            notificationManager?.Cancel(GeneralNotificationHelper.mNotificationService);
            var notificationId = Intent.GetIntExtra(GeneralNotificationHelper.EXTRA_NOTIFICATION_ID, 0);
            if (notificationId != 0)
            {
                notificationManager?.Cancel(notificationId);
            }
        }
    }
}

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Intake.Fragments;
using SelmeTia.Droid.Helpers.Notifications;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace SelmeTia.Droid.Components.Intake.Activities
{
    /// <summary>
    /// The notification settings (NotificationFragment), with its sound and advanced screens in the same container.
    /// Opened from the intake moments, the More menu and the settings action of a reminder.
    /// </summary>
    [Activity(Label = "Meldingen", ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(SelmeTiaActivity))]
    public class NotificationActivity : SelmeTiaSecureActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_notification_settings);

            // This is skipped on recreation, because the restored settings fragment is already in
            // the container.
            if (SupportFragmentManager.FindFragmentById(Resource.Id.settingcontainer) == null)
            {
                SupportFragmentManager.BeginTransaction()
                    .Add(Resource.Id.settingcontainer, new NotificationFragment())
                    .CommitAllowingStateLoss();
            }

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Meldingen";
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // Up acts as back here, rather than going to the declared parent activity.
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// OnStop also runs when the user only leaves the app, so the alarms are rescheduled then
        /// as well, not just on close.
        /// </summary>
        protected override void OnStop()
        {
            // The reminders follow the changed settings (text, snooze, alarm or notification)
            GeneralNotificationHelper.SetMedicineAlarms(this, AlarmScheduleReason.SettingsChanged);
            base.OnStop();
        }
    }
}

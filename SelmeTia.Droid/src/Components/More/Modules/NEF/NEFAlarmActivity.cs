using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.More.Modules.NEF
{
    /// <summary>
    /// The epilepsy module's attack alarm: whether it is on, its sound, smart alarms, its text and its volume; kept in the module.
    /// </summary>
    [Activity(Label = "NEFAlarmActivity")]
    public class NEFAlarmActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// AlarmVolume stores one of these texts itself, so their wording and order must stay
        /// matched with stored values.
        /// </summary>
        private static readonly string[] Volumes = { "Zacht", "Gemiddeld", "Hard" };

        private ContentModule module;
        private Switch swNefAlarm;
        private Switch swNefAlarmSound;
        private Switch swNefSmartAlarms;
        private EditText etNefAlarmText;
        private Spinner spNefAlarmVolume;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_nef_alarm);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Aanvalsalarm";
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            swNefAlarm = FindViewById<Switch>(Resource.Id.swNefAlarm);
            swNefAlarmSound = FindViewById<Switch>(Resource.Id.swNefAlarmSound);
            swNefSmartAlarms = FindViewById<Switch>(Resource.Id.swNefSmartAlarms);
            etNefAlarmText = FindViewById<EditText>(Resource.Id.etNefAlarmText);
            spNefAlarmVolume = FindViewById<Spinner>(Resource.Id.spNefAlarmVolume);
            spNefAlarmVolume.Adapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleSpinnerItem, Volumes);
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (IsDatabaseConnected)
            {
                OnDatabaseConnectionChanged(true);
            }

            DatabaseConnectionChanged += OnDatabaseConnectionChanged;
        }

        protected override void OnPause()
        {
            DatabaseConnectionChanged -= OnDatabaseConnectionChanged;
            // The alarm text has no change handler, so leaving the screen is where typed text gets
            // saved.
            SaveSettings();
            base.OnPause();
        }

        private void OnDatabaseConnectionChanged(bool isConnected)
        {
            if (!isConnected || module != null)
                return;

            // Looks the module up by name only.
            module = ContentModule.FirstOrDefault(m => m.Name == ContentModule.NEF);
            if (module == null)
            {
                Toast.MakeText(this, "Zet eerst de epilepsiemodule aan.", ToastLength.Long).Show();
                Finish();
                return;
            }

            swNefAlarm.Checked = module.IsAlarmOn;
            swNefAlarmSound.Checked = module.IsAlarmSoundOn;
            swNefSmartAlarms.Checked = module.UseSmartAlarms;
            etNefAlarmText.Text = module.AlarmText;
            // A stored volume that isn't in Volumes, or is null, selects the first entry.
            spNefAlarmVolume.SetSelection(Math.Max(0, Array.IndexOf(Volumes, module.AlarmVolume)));

            // Handlers are attached after the controls are filled, so loading doesn't save. The
            // module guard above makes sure they are attached once.
            swNefAlarm.CheckedChange += (sender, args) => SaveSettings();
            swNefAlarmSound.CheckedChange += (sender, args) => SaveSettings();
            swNefSmartAlarms.CheckedChange += (sender, args) => SaveSettings();
            spNefAlarmVolume.ItemSelected += (sender, args) => SaveSettings();
        }

        private void SaveSettings()
        {
            if (module == null)
                return;

            module.IsAlarmOn = swNefAlarm.Checked;
            module.IsAlarmSoundOn = swNefAlarmSound.Checked;
            module.UseSmartAlarms = swNefSmartAlarms.Checked;
            // Blank text becomes null, so the attack screen shows the default alarm text.
            module.AlarmText = string.IsNullOrWhiteSpace(etNefAlarmText.Text) ? null : etNefAlarmText.Text;
            // -1 means nothing is selected; the stored volume is then kept.
            if (spNefAlarmVolume.SelectedItemPosition >= 0)
            {
                module.AlarmVolume = Volumes[spNefAlarmVolume.SelectedItemPosition];
            }

            module.Save();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Media;
using Android.OS;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.More.Modules.NEF
{
    /// <summary>
    /// The attack alarm of the epilepsy module, shown after the countdown: the module's alarm text (and sound, if on) for the bystanders.
    /// "Aanval voorbij" stops it and puts the attack, with its start time and duration, in the diary of today.
    /// </summary>
    [Activity(Label = "NEFAttackScreenActivity")]
    public class NEFAttackScreenActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// Set when the screen opens; it is both the start time and the base for the duration.
        /// </summary>
        private DateTime attackStart;
        private Ringtone ringtone;
        private bool saved;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_nef_attack_screen);

            // Local time, so the minutes of day match the user's clock.
            attackStart = DateTime.Now;

            var module = ContentModule.FirstOrDefault(m => m.Name == ContentModule.NEF);

            FindViewById<TextView>(Resource.Id.txtNefAttackAlarm).Text = module?.AlarmText ?? ContentModule.NEFAlarmText;

            if (module != null && module.IsAlarmSoundOn)
            {
                ringtone = RingtoneManager.GetRingtone(this, RingtoneManager.GetDefaultUri(RingtoneType.Alarm));
                ringtone?.Play();
            }

            var btnAttackOver = FindViewById<Button>(Resource.Id.btnNefAttackOver);
            btnAttackOver.Text = "Aanval voorbij";
            btnAttackOver.Click += (sender, args) =>
            {
                SaveAttack();
                SetResult(Result.Ok);
                Finish();
            };
        }

        /// <summary>
        /// Adds the attack to today's attack entry of the diary, or to a new one.
        /// </summary>
        private void SaveAttack()
        {
            // Both "Aanval voorbij" and Back save, and this makes sure only the first one writes
            // the attack.
            if (saved)
                return;
            saved = true;

            StopAlarm();

            // Today's local date, marked UTC without shifting, so the stored date is the calendar
            // day itself. Entries are matched on that exact value.
            var today = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Utc);
            var entry = TimeLineEntry.Where(e => e.DateTime == today && (int)e.Type == (int)TimeLineEntryType.NEF_ATTACK).FirstOrDefault();
            if (entry == null)
            {
                entry = new TimeLineEntry
                {
                    Type = TimeLineEntryType.NEF_ATTACK,
                    DateTime = today,
                    NEF_Attacks = new List<TimeLineEntryNEF_Attack>()
                };
                // The new entry is saved first so it exists before the attack that refers to it is
                // saved.
                entry.Save();
            }

            // TimeMinutes is minutes since midnight: 14:35 gives 875. The duration is whole
            // seconds, truncated.
            var attack = new TimeLineEntryNEF_Attack
            {
                TimeLineEntry = entry,
                NEF_Attack_TimeMinutes = attackStart.Hour * 60 + attackStart.Minute,
                NEF_Attack_DurationSeconds = (int)(DateTime.Now - attackStart).TotalSeconds
            };
            attack.Save();
            entry.Save();
        }

        private void StopAlarm()
        {
            ringtone?.Stop();
            ringtone = null;
        }

        public override void OnBackPressed()
        {
            SaveAttack();
            SetResult(Result.Ok);
            base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            // Stops the sound even when the screen closes without a save.
            StopAlarm();
            base.OnDestroy();
        }
    }
}

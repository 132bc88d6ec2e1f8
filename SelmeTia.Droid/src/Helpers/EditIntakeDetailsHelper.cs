using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Util;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// Fills in a new or changed intake moment from the view intake_edit_details: its name, time, icon and (when
    /// asked) whether it reminds. The icon is chosen in IconSelectorActivity, whose answer the fragment passes on to
    /// OnActivityResult.
    /// </summary>
    public class EditIntakeDetailsHelper
    {
        /// <summary>
        /// Request code for the icon picker; OnActivityResult claims only results with this code.
        /// </summary>
        public const int RequestIcon = 4201;

        private readonly Fragment _fragment;
        private readonly bool _askAlarm;
        private readonly EditText _etName;
        private readonly TextView _txtTime;
        private readonly ImageView _imgIcon;
        private readonly Switch _swAlarm;

        private Moment _moment;
        /// <summary>
        /// Minutes after midnight, one per day of the week (7 entries): 8:30 is 510.
        /// </summary>
        private int[] _timeOfDay;
        private IconType _icon;

        /// <param name="askAlarm">Whether the user chooses if the moment reminds; else it does</param>
        public EditIntakeDetailsHelper(Fragment fragment, View view, bool askAlarm)
        {
            _fragment = fragment;
            _askAlarm = askAlarm;

            _etName = view.FindViewById<EditText>(Resource.Id.etIntakeName);
            _txtTime = view.FindViewById<TextView>(Resource.Id.txtIntakeTime);
            _imgIcon = view.FindViewById<ImageView>(Resource.Id.imgIntakeIcon);
            _swAlarm = view.FindViewById<Switch>(Resource.Id.swIntakeAlarm);
            // When hidden, GetFinalIntake ignores the switch and the moment always reminds.
            _swAlarm.Visibility = askAlarm ? ViewStates.Visible : ViewStates.Gone;

            _txtTime.Click += (sender, args) => PickTime();
            _imgIcon.Click += (sender, args) =>
            {
                Fb.Log("edit_moment_icon");
                _fragment.StartActivityForResult(new Intent(_fragment.Activity, typeof(IconSelectorActivity)), RequestIcon);
            };
        }

        /// <summary>
        /// Starts a new moment: at the next whole hour, the plain icon, with a reminder
        /// </summary>
        public void CreateNewIntake()
        {
            _moment = null;
            // 23:xx wraps to 0, so a moment started after 23:00 is set at midnight; times are kept
            // in minutes, so 14 becomes 840.
            var hour = (DateTime.Now.Hour + 1) % 24;
            _timeOfDay = Enumerable.Repeat(hour * 60, 7).ToArray();
            _etName.Text = string.Empty;
            _swAlarm.Checked = true;
            ShowIcon(IconType.Generic);
            ShowTime();
        }

        /// <summary>
        /// Shows an existing moment to change
        /// </summary>
        public void SetIntake(Moment moment)
        {
            if (moment == null)
            {
                CreateNewIntake();
                return;
            }

            _moment = moment;
            // A copy, so changes stay out of the moment until GetFinalIntake.
            _timeOfDay = moment.TimeOfDay.ToArray();
            _etName.Text = moment.Name;
            _swAlarm.Checked = moment.NotificationsEnabled;
            ShowIcon(moment.Icon);
            ShowTime();
        }

        public bool IsValidInput()
        {
            // Names of only whitespace are refused; the name is stored trimmed.
            if (string.IsNullOrWhiteSpace(_etName.Text))
            {
                _etName.Error = "Vul een naam in voor dit moment";
                return false;
            }

            return true;
        }

        /// <summary>
        /// The moment as entered, saved
        /// </summary>
        public Moment GetFinalIntake()
        {
            // A new moment starts from Moment.GenericMoment; either way it is saved here.
            var moment = _moment ?? Moment.GenericMoment();
            moment.Name = _etName.Text.Trim();
            // Copied so the helper and the moment never share one array.
            moment.TimeOfDay = _timeOfDay.ToArray();
            moment.Icon = _icon;
            moment.NotificationsEnabled = !_askAlarm || _swAlarm.Checked;
            moment.Save();
            return moment;
        }

        /// <returns>Whether the result was the icon this helper asked for</returns>
        public bool OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != RequestIcon)
            {
                return false;
            }

            // A cancelled answer, no data or an unknown icon name keeps the current icon but still
            // counts as handled.
            if (resultCode == Result.Ok && data != null && Enum.TryParse(data.GetStringExtra("IconType"), out IconType icon))
            {
                ShowIcon(icon);
            }

            return true;
        }

        private void PickTime()
        {
            Fb.Log("edit_moment_time");
            // The picker opens on the first day's time, 24-hour: 510 opens at 8:30.
            var time = _timeOfDay[0];
            new TimePickerDialog(_fragment.Activity, (sender, args) =>
            {
                // one time for every day of the week
                _timeOfDay = Enumerable.Repeat(args.HourOfDay * 60 + args.Minute, 7).ToArray();
                ShowTime();
            }, time / 60, time % 60, true).Show();
        }

        private void ShowTime()
        {
            _txtTime.Text = new MomentTimeHelper(_timeOfDay, false).TimeString;
        }

        private void ShowIcon(IconType icon)
        {
            _icon = icon;
            _imgIcon.SetImageResource(BitmapHelpers.GetResourceDrawable(_fragment.Activity, icon));
        }
    }
}

/*
 * Lets the user choose when feeling-score reminders fire: off, weekly or daily at a time of day,
 * on a chosen weekday, or tied to allergy attacks or medicine intake. Each option row has a check
 * mark. CurrentVisibleCheck tracks the one mark that is shown. Saved options are loaded and drawn
 * through SetType. Taps either call SetType directly or first open a list dialog for a time of day
 * or a weekday. Every SetType call, including the first draw in OnCreateView, writes the option,
 * timing and day back, saves them, and reschedules alarms through GeneralNotificationHelper.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.FeelingScore;

namespace SelmeTia.Droid.Components.MedicalFile.FeelingScore
{
    /// <summary>
    /// Marked Obsolete, so the compiler warns where it is used, for example where
    /// FeelingNotificationSettingsActivity creates it.
    /// </summary>
    [Obsolete]
    public class FeelingsNotificationSettingsFragment : Fragment
    {
        /// <summary>
        /// Starts as the Off row's check in OnCreateView. SetType hides it whenever a different
        /// row's check becomes the current one.
        /// </summary>
        View CurrentVisibleCheck = null;

        string[] timingStrings = null;
        string[] dayStrings = null;

        FeelingScoreNotificationOptions options;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_feeling_notification_settings, container, false);

            view.FindViewById<TextView>(Resource.Id.txtWeeky).Text = FeelingScoreResources.FeelingScoreNotificationOptionEveryWeek;
            view.FindViewById<TextView>(Resource.Id.txtDaily).Text = FeelingScoreResources.FeelingScoreNotificationOptionEveryDay;

            CurrentVisibleCheck = view.FindViewById(Resource.Id.checkOff);
            // The array index is the numeric value of FeelingScoreNotificationOptionTiming. The
            // dialog's tapped index is cast to that enum, and SetType reads
            // timingStrings[(int)timing] back, so this order must match the enum's values.
            timingStrings = new string[]
            {
                Android.App.Application.Context.GetString(Resource.String.generic_morning),
                Android.App.Application.Context.GetString(Resource.String.evening),
                Android.App.Application.Context.GetString(Resource.String.generic_noon),
                Android.App.Application.Context.GetString(Resource.String.generic_late_evening)
            };

            var days = new List<string>();
            // Built in Enum.GetValues order. The days dialog casts the tapped index straight to
            // Day, so this only lines up when Day's values run 0, 1, 2 and so on without gaps.
            foreach (Day d in Enum.GetValues(typeof(Day)))
                days.Add(d.ToLocalString());
            dayStrings = days.ToArray();

            // Must load before SetType(view), because that overload reads Value, Timing and Day
            // from options.
            options = FeelingScoreNotificationOptions.GetSavedSettings();

            // This first draw also saves the options and reschedules alarms, because SetType
            // always does.
            SetType(view);

            // Off, the two attack rows and medicine intake apply at once. The weekly and daily
            // rows go through the timing dialog, and the weekday row goes through the days dialog.
            view.FindViewById(Resource.Id.lyt_off).Click += (sender, args) => SetType(view, FeelingScoreNotificationOption.Off);
            view.FindViewById(Resource.Id.lyt_weeklyAt).Click += (sender, args) => ShowTimingDialog(view, FeelingScoreNotificationOption.WeeklyAt);
            view.FindViewById(Resource.Id.lyt_dailyAt).Click += (sender, args) => ShowTimingDialog(view, FeelingScoreNotificationOption.DailyAt);
            view.FindViewById(Resource.Id.lyt_onWeekday).Click += (sender, args) => ShowDaysDialog(view);
            view.FindViewById(Resource.Id.lyt_OnLastAllergyAttack).Click += (sender, args) => SetType(view, FeelingScoreNotificationOption.OnLastAllergyAttack);
            view.FindViewById(Resource.Id.lyt_OnAllergyAttack).Click += (sender, args) => SetType(view, FeelingScoreNotificationOption.OnAllergyAttack);
            view.FindViewById(Resource.Id.lyt_OnMedicinetIntake).Click += (sender, args) => SetType(view, FeelingScoreNotificationOption.OnMedicineUsage);

            return view;
        }

        /// <summary>
        /// Picking a day stores OnWeekday with that day and timing 0. With SetCancelable(false),
        /// the dialog closes only through a list item or the cancel button, and cancel changes
        /// nothing.
        /// </summary>
        private void ShowDaysDialog(View view)
        {
            new AlertDialog.Builder(Activity).SetTitle(Resource.String.picker_day)
                .SetItems(dayStrings, (sender, args) =>
                {
                    SetType(view, FeelingScoreNotificationOption.OnWeekday, (Day)args.Which);
                })
                .SetNegativeButton(Resource.String.cancel, (sender, args) =>
                {

                }).SetCancelable(false).Create().Show();
        }

        /// <summary>
        /// The same time-of-day list serves both WeeklyAt and DailyAt, so the caller's option is
        /// passed through to SetType together with the picked index.
        /// </summary>
        private void ShowTimingDialog(View view, FeelingScoreNotificationOption type)
        {
            new AlertDialog.Builder(Activity).SetTitle(Resource.String.clock_time)
                .SetItems(timingStrings, (sender, args) =>
                {
                    SetType(view, type, (Models.UserDB.FeelingScore.FeelingScoreNotificationOptionTiming)args.Which);

                })
                .SetNegativeButton(Resource.String.cancel, (sender, args) =>
                {

                }).SetCancelable(false).Create().Show();
        }

        /// <summary>
        /// Draws the options exactly as loaded, and also saves them and reschedules alarms again.
        /// </summary>
        private void SetType(View view)
        {
            SetType(view, this.options.Value, this.options.Timing, this.options.Day);

        }
        /// <summary>
        /// Used for weekday choices, which carry a day but no time of day, so timing is stored as
        /// 0.
        /// </summary>
        private void SetType(View view, FeelingScoreNotificationOption type, Day day)
        {
            SetType(view, type, 0, day);
        }

        /// <summary>
        /// Both timing and day default to 0. Choosing Off therefore stores timing 0 and day 0 as
        /// well as the Off option.
        /// </summary>
        private void SetType(View view, FeelingScoreNotificationOption type, Models.UserDB.FeelingScore.FeelingScoreNotificationOptionTiming timing = 0, Day day = 0)
        {

            // The previous check view is kept so it can be hidden once the switch has picked the
            // new one.
            View currentVisibleCheckTemp = CurrentVisibleCheck;

            TextView txtWeeklyAt = view.FindViewById<TextView>(Resource.Id.txtWeeklyTiming);
            TextView txtTimingAt = view.FindViewById<TextView>(Resource.Id.txtDailyTiming);
            TextView txtOnWeekday = view.FindViewById<TextView>(Resource.Id.txtDay);

            // All three detail texts are hidden first. Only the matching case shows its own text
            // again, so switching from weekly to Off clears the weekly time label.
            txtWeeklyAt.Visibility = ViewStates.Gone;
            txtTimingAt.Visibility = ViewStates.Gone;
            txtOnWeekday.Visibility = ViewStates.Gone;

            switch (type)
            {
                case FeelingScoreNotificationOption.Off:
                    CurrentVisibleCheck = view.FindViewById(Resource.Id.checkOff);
                    break;
                case FeelingScoreNotificationOption.WeeklyAt:
                    CurrentVisibleCheck = view.FindViewById(Resource.Id.checkWeekly);
                    txtWeeklyAt.Text = timingStrings[(int)timing];
                    txtWeeklyAt.Visibility = ViewStates.Visible;
                    break;
                case FeelingScoreNotificationOption.DailyAt:
                    CurrentVisibleCheck = view.FindViewById(Resource.Id.checkDaily);
                    txtTimingAt.Text = timingStrings[(int)timing];
                    txtTimingAt.Visibility = ViewStates.Visible;
                    break;
                case FeelingScoreNotificationOption.OnWeekday:
                    CurrentVisibleCheck = view.FindViewById(Resource.Id.check_onWeekday);
                    txtOnWeekday.Text = day.ToLocalString();
                    txtOnWeekday.Visibility = ViewStates.Visible;
                    break;
                case FeelingScoreNotificationOption.OnLastAllergyAttack:
                    CurrentVisibleCheck = view.FindViewById(Resource.Id.checkOnLastAttack);
                    break;
                case FeelingScoreNotificationOption.OnAllergyAttack:
                    CurrentVisibleCheck = view.FindViewById(Resource.Id.checkOnAttack);
                    break;
                case FeelingScoreNotificationOption.OnMedicineUsage:
                    CurrentVisibleCheck = view.FindViewById(Resource.Id.checkOnMedicinUsage);
                    break;
                // An unlisted option keeps the current check, and the options below are still
                // saved.
                default:
                    break;
            }

            // Picking the row that is already checked gives the same view reference, so nothing is
            // toggled and the check stays visible.
            if (currentVisibleCheckTemp != CurrentVisibleCheck)
            {
                currentVisibleCheckTemp.Visibility = ViewStates.Gone;
                CurrentVisibleCheck.Visibility = ViewStates.Visible;
            }

            // These values are saved even when the row did not change.
            this.options.Value = type;
            this.options.Timing = timing;
            this.options.Day = day;
            this.options.Save();

            // Runs after Save with reason SettingsChanged, for every choice including Off.
            GeneralNotificationHelper.SetMedicineAlarms(Activity, global::AlarmScheduleReason.SettingsChanged);
        }
    }
}

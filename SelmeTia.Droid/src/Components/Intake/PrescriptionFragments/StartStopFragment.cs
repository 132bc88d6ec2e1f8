/*
 * Shows and edits the first and last day of the prescription's schedule through the
 * activity-scoped PrescriptionSetupViewModel. Date.MaxValue means no end date: the no-end-date
 * button sets it, and the button is shown only while an end date is set. Date pickers open from
 * the current section content and are limited so the start cannot pass the end and the end cannot
 * come before the start. Section data that arrives before the view exists is kept and applied in
 * OnCreateView.
 */
using System;
using Android.App;
using Android.Arch.Lifecycle;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.ViewModels;
using SelmeTia.ViewModels.Schedule;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.Intake.PrescriptionFragments
{
    /// <summary>
    /// The section of PrescriptionSetupActivity with the first and the last day of the schedule.
    /// </summary>
    public class StartStopFragment : Fragment, ISectionFragment<StartStopContent>
    {
        PrescriptionSetupViewModelContainer ViewModelContainer;
        PrescriptionSetupViewModel ViewModel => ViewModelContainer?.ViewModel;

        View _view;
        TextView txtTitle, txtStartDate, txtEndDate;
        Button btnNoEndDate;
        /// <summary>
        /// Data received before OnCreateView; it is cleared once applied.
        /// </summary>
        Section<StartStopContent> _data;

        public static StartStopFragment Instance()
        {
            return new StartStopFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ViewModelContainer = ViewModelProviders.Of(Activity).Get(Java.Lang.Class.FromType(typeof(PrescriptionSetupViewModelContainer))) as PrescriptionSetupViewModelContainer;

            _view = inflater.Inflate(Resource.Layout.prescription_startstop, container, false);
            _view.Visibility = ViewStates.Gone;

            txtTitle = _view.FindViewById<TextView>(Resource.Id.txtStartStopTitle);
            txtStartDate = _view.FindViewById<TextView>(Resource.Id.txtStartDate);
            txtEndDate = _view.FindViewById<TextView>(Resource.Id.txtEndDate);
            btnNoEndDate = _view.FindViewById<Button>(Resource.Id.btnNoEndDate);

            txtStartDate.Click += (sender, args) => PickStartDate();
            txtEndDate.Click += (sender, args) => PickEndDate();
            btnNoEndDate.Click += (sender, args) =>
            {
                Helpers.Fb.Log("flex_stop_date_removed");
                ViewModel?.SetEndDate(Date.MaxValue);
            };

            if (_data != null)
            {
                SetSectionData(_data);
                _data = null;
            }

            return _view;
        }

        private void PickStartDate()
        {
            // Reads the dates from the view model, not from the labels. Without section content no
            // picker opens.
            var content = ViewModel?.StartStopSection?.Content;
            if (content == null)
            {
                return;
            }

            var start = content.StartDate;
            // DatePickerDialog counts months from 0, hence Month - 1. The picked date is converted
            // back to Date and handed to the view model.
            var dialog = new DatePickerDialog(Activity, (sender, args) =>
            {
                ViewModel.SetStartDate((Date)args.Date);
            }, start.Year, start.Month - 1, start.Day);
            // With no end date, the start can be picked without an upper limit.
            if (content.EndDate != Date.MaxValue)
            {
                dialog.DatePicker.MaxDate = ToMillis(content.EndDate);
            }
            dialog.Show();
        }

        private void PickEndDate()
        {
            var content = ViewModel?.StartStopSection?.Content;
            if (content == null)
            {
                return;
            }

            // With no end date the picker opens six days after the start, e.g. a start on a Monday
            // shows the Sunday of that week.
            var end = content.EndDate != Date.MaxValue ? content.EndDate : content.StartDate.AddDays(6);
            var dialog = new DatePickerDialog(Activity, (sender, args) =>
            {
                ViewModel.SetEndDate((Date)args.Date);
            }, end.Year, end.Month - 1, end.Day);
            // The end can be the start day itself or any later day.
            dialog.DatePicker.MinDate = ToMillis(content.StartDate);
            dialog.Show();
        }

        private static long ToMillis(Date date)
        {
            // Milliseconds since the Unix epoch, the unit DatePicker's MinDate and MaxDate take;
            // the day after the epoch gives 86,400,000. DateTime subtraction ignores DateTimeKind,
            // so only the clock values count.
            return (long)(date.ToDateTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        public void SetSectionData(Section<StartStopContent> data)
        {
            if (txtTitle == null)
            {
                _data = data;
                return;
            }

            // The whole section is hidden for a hidden section or for a medicine without a
            // schedule.
            if (data.Hidden || !data.Content.HasSchedule)
            {
                _view.Visibility = ViewStates.Gone;
                return;
            }

            txtTitle.Text = data.Title;
            txtStartDate.Text = "Startdatum: " + data.Content.StartDateString;
            txtEndDate.Text = "Einddatum: " + data.Content.EndDateString;
            btnNoEndDate.Visibility = data.Content.EndDate != Date.MaxValue ? ViewStates.Visible : ViewStates.Gone;
            _view.Visibility = ViewStates.Visible;
        }
    }
}

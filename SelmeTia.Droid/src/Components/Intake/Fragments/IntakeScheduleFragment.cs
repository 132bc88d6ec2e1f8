/*
 * Shows the current week's intake as one flat list for ScheduleRecyclerAdapter: a header row per
 * day, a row per moment of that day and a row per medicine of that moment. The week is loaded once
 * the database is connected. It is loaded again whenever IntakeHistoryController raises
 * UpdatedHistory while the fragment is resumed. An empty week shows the placeholder text instead
 * of rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Components.Intake.Adapters;
using SelmeTia.Droid.Helpers;
using SelmeTia.Services;
using SelmeTia.ViewModels.Schedule;

namespace SelmeTia.Droid.Components.Intake.Fragments
{
    /// <summary>
    /// The intake tab's week schedule: every day of the current week with its moments and their medicines, taken,
    /// skipped or still to take (ScheduleRecyclerAdapter).
    /// </summary>
    public class IntakeScheduleFragment : DataFragment, TabbedInterface
    {
        private RecyclerView _rvSchedule;
        private TextView _txtEmpty;
        private ScheduleRecyclerAdapter _adapter;
        private readonly ScheduleViewModel _viewModel = new ScheduleViewModel();

        public static IntakeScheduleFragment NewInstance()
        {
            return new IntakeScheduleFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_recycler, container, false);

            _rvSchedule = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            _rvSchedule.SetLayoutManager(new LinearLayoutManager(Activity));
            _adapter = new ScheduleRecyclerAdapter((AppCompatActivity)Activity);
            // The flag is static, so it is set whether or not an overview fragment exists at that
            // moment.
            _adapter.MedicineToggled = () => IntakeOverviewFragment.DataSetChanged = true;
            _rvSchedule.SetAdapter(_adapter);

            _txtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmpty);
            _txtEmpty.Text = _viewModel.PlaceholderTitle + "\n" + _viewModel.PlaceholderBody;
            _txtEmpty.Visibility = ViewStates.Gone;

            return view;
        }

        protected override void OnDatabaseConnected()
        {
            AnalyticsSDkHelper.Instance.LogEvent($"{Tags.INTAKE}_schedule_{Tags.VIEW}");
            LoadWeek();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Subscribed only while resumed and removed again in OnPause, so the static event
            // neither reloads a paused fragment nor keeps it alive.
            IntakeHistoryController.UpdatedHistory += HistoryUpdated;
        }

        public override void OnPause()
        {
            IntakeHistoryController.UpdatedHistory -= HistoryUpdated;
            base.OnPause();
        }

        private void HistoryUpdated()
        {
            // The reload runs on the UI thread, where the adapter and views may be touched; once
            // the fragment is detached Activity is null and nothing happens.
            Activity?.RunOnUiThread(() =>
            {
                // Checked inside the posted action because the fragment can be detached or lose
                // its database between posting and running.
                if (IsAdded && IsDatabaseConnected)
                {
                    ScheduleService.Instance.Reset();
                    LoadWeek();
                }
            });
        }

        /// <summary>
        /// Shows the days of this week, Monday to Sunday
        /// </summary>
        public void LoadWeek()
        {
            // LoadWeek can be called before OnCreateView has built the adapter; it then does
            // nothing.
            if (_adapter == null)
            {
                return;
            }

            var today = Date.Today;
            // Steps back to Monday. Counting Sunday as 0, a Wednesday (3) goes back (3 + 6) % 7 =
            // 2 days and a Sunday goes back (0 + 6) % 7 = 6 days.
            var monday = today.AddDays(-(((int)today.DayOfWeek() + 6) % 7));
            var sunday = monday.AddDays(6);

            var elements = new List<(ScheduleDay, ScheduleMoment, ScheduleMedicine)>();
            try
            {
                foreach (var historyDay in ScheduleService.Instance.GetScheduleDays(monday, sunday).OrderBy(d => d.Date))
                {
                    var moments = historyDay.IntakeHistoryMoments;
                    // A day without moments gets no header row.
                    if (moments == null || moments.Count == 0)
                    {
                        continue;
                    }

                    ScheduleDay day = historyDay;
                    // Which items are null marks the row kind: (day, null, null) is a day header,
                    // (day, moment, null) a moment, and (day, moment, medicine) a medicine.
                    elements.Add((day, null, null));
                    foreach (var historyMoment in moments)
                    {
                        ScheduleMoment moment = historyMoment;
                        elements.Add((day, moment, null));
                        foreach (var historyMedicine in historyMoment.IntakeHistoryMedicines)
                        {
                            elements.Add((day, moment, historyMedicine));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The rows gathered before a failure are still shown, so only part of the week can
                // appear.
                CrashReporting.Instance.Report(Context, e);
            }

            _adapter.ClearItems();
            _adapter.AddItems(elements, ScheduleRecyclerAdapter.Position.End);
            _txtEmpty.Visibility = elements.Count == 0 ? ViewStates.Visible : ViewStates.Gone;

            // Finds the first day header dated today or later. If today has no moments the list
            // scrolls to the next day that has some; if no such day is found it is not scrolled.
            var todayIndex = elements.FindIndex(e => e.Item2 == null && e.Item1.Date >= today);
            if (todayIndex >= 0)
            {
                _rvSchedule.ScrollToPosition(todayIndex);
            }
        }
    }
}

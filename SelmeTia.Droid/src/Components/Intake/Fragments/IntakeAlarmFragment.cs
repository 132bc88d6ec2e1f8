/*
 * Lists the medicines of the moment named in the arguments and passes each toggle on to the parent
 * AlarmFragment. OnCreateView sets up the recycler and adapter and loads the list once.
 * RefreshList rebuilds the whole list from Moment.GetScheduleForMomentOrHistory, using the moment
 * id, the history moment id and the moment's ticks. It shows an empty-state text when no rows are
 * found.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Intake.Adapters;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.ViewModels.Schedule;

namespace SelmeTia.Droid.Components.Intake.Fragments
{
    /// <summary>
    /// The moment of a reminder with its medicines, each to mark taken or not (inside AlarmFragment). Its arguments
    /// are the reminder's: "MomentId" or "HistoryMomentId", and "momentTimeTicks".
    /// </summary>
    public class IntakeAlarmFragment : Android.Support.V4.App.Fragment
    {
        private RecyclerView _rvMedicines;
        private TextView _txtEmpty;
        private ScheduleRecyclerAdapter _adapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_recycler, container, false);

            _rvMedicines = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            _rvMedicines.SetLayoutManager(new LinearLayoutManager(Activity));
            _adapter = new ScheduleRecyclerAdapter((AppCompatActivity)Activity);
            // The toggle reaches a parent only when this fragment is nested in an AlarmFragment;
            // anywhere else the cast gives null and the toggle goes nowhere.
            _adapter.MedicineToggled = () => (ParentFragment as AlarmFragment)?.MedicineToggled();
            _rvMedicines.SetAdapter(_adapter);

            _txtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmpty);
            _txtEmpty.Text = "Dit innamemoment staat niet meer in uw schema.";
            // Stays hidden until RefreshList finds no rows.
            _txtEmpty.Visibility = ViewStates.Gone;

            RefreshList();

            return view;
        }

        /// <summary>
        /// Reads the moment and its medicines again (after they were taken)
        /// </summary>
        public void RefreshList()
        {
            // Does nothing before OnCreateView has made the adapter or when no arguments were
            // given, so an early call is harmless.
            if (_adapter == null || Arguments == null)
            {
                return;
            }

            // The rows are collected here first, so a failing query leaves this list empty: the
            // old rows are still cleared and the empty text is shown, rather than keeping stale
            // items.
            var elements = new List<(ScheduleDay, ScheduleMoment, ScheduleMedicine)>();
            try
            {
                // An absent key reads as null for the ids and 0 for the ticks.
                var schedule = Moment.GetScheduleForMomentOrHistory(
                    Arguments.GetString("MomentId"),
                    Arguments.GetString("HistoryMomentId"),
                    Arguments.GetLong(GeneralNotificationHelper.KEY_INTAKE_MOMENT_TICKS));
                foreach (var element in schedule)
                {
                    elements.Add((element.day, element.moment, element.medicine));
                }
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(Context, e);
            }

            // Clearing and then adding at the end replaces the rows as a whole, so a refresh never
            // duplicates items.
            _adapter.ClearItems();
            _adapter.AddItems(elements, ScheduleRecyclerAdapter.Position.End);
            _txtEmpty.Visibility = elements.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}

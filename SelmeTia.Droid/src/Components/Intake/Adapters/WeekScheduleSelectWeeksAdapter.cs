/*
 * Shows one checkbox per week from a bool array and reports each toggle. The adapter implements
 * its own IListener: each holder calls the adapter, which stores the new value in the array and
 * then forwards it to the outer listener. Without an array it starts with four weeks, all
 * selected.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace SelmeTia.Droid.Components.Intake.Adapters
{
    public class WeekScheduleSelectWeeksAdapter : RecyclerView.Adapter, WeekScheduleSelectWeeksAdapter.IListener
    {
        private bool[] SelectedWeeks;
        private WeekScheduleSelectWeeksAdapter.IListener _listener;

        public WeekScheduleSelectWeeksAdapter(WeekScheduleSelectWeeksAdapter.IListener listener, bool[] selectedWeeks = null)
        {
            _listener = listener;
            if (selectedWeeks == null)
            {
                selectedWeeks = new bool[] { true, true, true, true };
            }
            SelectedWeeks = selectedWeeks;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.CellWeekScheduleWeek, parent, false);

            return new WeeksViewHolder(view, this);
        }

        public void SetWeeks(bool[] selectedWeeks)
        {
            // The array is kept by reference, so WeekSelected later writes into the caller's array
            // and ItemCount follows its length.
            SelectedWeeks = selectedWeeks;
            this.NotifyDataSetChanged();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as WeeksViewHolder)?.OnBind(position, this.SelectedWeeks[position]);
        }

        public override int ItemCount => SelectedWeeks.Length;

        public void WeekSelected(int position, bool selected)
        {
            // Throws if position is outside the array, for example -1 from a holder that has no
            // position.
            SelectedWeeks[position] = selected;
            _listener.WeekSelected(position, selected);
        }

        public interface IListener
        {
            void WeekSelected(int position, bool selected);
        }


        private class WeeksViewHolder : RecyclerView.ViewHolder
        {
            private CheckBox checkbox;

            public WeeksViewHolder(View itemView, WeekScheduleSelectWeeksAdapter.IListener listener) : base(itemView)
            {
                checkbox = itemView.FindViewById<CheckBox>(Resource.Id.checkbox);

                checkbox.CheckedChange += (sender, args) =>
                {
                    // AdapterPosition is read when the event fires, so it refers to the week
                    // currently bound to this holder.
                    listener.WeekSelected(AdapterPosition, checkbox.Checked);
                };
            }

            public void OnBind(int week, bool selected)
            {
                // Weeks are shown starting at 1; position 0 shows "Week 1".
                checkbox.Text = "Week " + (week + 1);
                checkbox.Checked = selected;
            }
        }
    }
}

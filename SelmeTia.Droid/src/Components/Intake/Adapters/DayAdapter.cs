/*
 * Binds a list of day labels to checkbox rows and checks each row whose label also appears in a
 * second list of selected days. UpdateSelectedDays rebuilds that second list from Day values
 * through CalendarHelper.LongString and asks the list to redraw. A row is checked only if the
 * helper's string equals a model label exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Helpers;

namespace SelmeTia.Droid.Components.Intake.Adapters
{
    public class DayAdapter : BaseAdapter<String>
    {
        /// <summary>
        /// Day labels in display order; a row's position indexes this list.
        /// </summary>
        public List<String> _model;
        private Activity _actvitiy;
        /// <summary>
        /// Labels of the selected days; GetView checks rows against them by string equality.
        /// </summary>
        public List<String> _daysData;

        public DayAdapter(List<String> model, Activity actvitiy, List<String> selectedDays)
        {
            this._actvitiy = actvitiy;
            this._model = model;
            this._daysData = selectedDays;
        }

        public override long GetItemId(int position)
        {
            return (position);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                // Inflated without a parent; a recycled convertView skips this and keeps its old
                // text and check state until overwritten below.
                view = _actvitiy.LayoutInflater.Inflate(Resource.Layout.CalendarDayAdapterRow, null);
            }

            var day = _model[position];
            view.FindViewById<TextView>(Resource.Id.txtDay).Text = _model[position];

            var checkBoxDay = view.FindViewById<CheckBox>(Resource.Id.checkboxDay);
            // Both branches set Checked, because a recycled row would otherwise keep the previous
            // row's state.
            if(_daysData.Contains(day))
            {
                checkBoxDay.Checked = true;
            }
            else
            {
                checkBoxDay.Checked = false;
            }
            return view;
        }

        public override int Count
        {
            get { return (_model.Count()); }
        }

        public String GetItem(int index)
        {
            return _model[index];
        }

        public void UpdateSelectedDays(HashSet<Models.UserDB.Day> selectedDays)
        {
            var helper = new CalendarHelper(_actvitiy);
            // Replaces the whole selection rather than merging; an empty set unchecks every row on
            // the redraw.
            this._daysData = selectedDays.AsEnumerable().Select(x => helper.LongString(x)).ToList();
            NotifyDataSetChanged();
        }

        public override String this[int index]
        {
            get { return _model[index]; }
        }
    }
}

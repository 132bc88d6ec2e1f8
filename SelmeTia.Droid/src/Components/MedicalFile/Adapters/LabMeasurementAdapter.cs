/*
 * Feeds an Android list with one row per lab test, showing the test name and its most recent
 * result. The row's date and "value unit" come from the newest entry in that test's Results list.
 * UpdateModel swaps in a new list and asks the list to redraw, and Count treats a null list as
 * empty. GetView inflates a fresh row, fills a holder with its three text views and stores the
 * holder in the row's Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.UserDB.PersonalInfo;

namespace SelmeTia.Droid.Components.MedicalFile.Adapters
{
    public class LabMeasurementAdapter : BaseAdapter<object>
    {
        public List<PersonalInfoLabResult> _model;
        public List<LabResult> _latestInstances;
        private readonly Activity _activity;

        public LabMeasurementAdapter(List<PersonalInfoLabResult> model, Activity activity)
        {
            _model = model;
            _activity = activity;
            Logger.Log("labmeasurement adapter intialized");
        }

        /// <summary>
        /// Replaces the list reference and calls NotifyDataSetChanged, so the attached list asks
        /// again for Count and for each visible row through GetView.
        /// </summary>
        public void UpdateModel(List<PersonalInfoLabResult> model)
        {
            _model = model;
            NotifyDataSetChanged();
        }

        public override int Count
        {
            // A null list reports zero rows, so GetView and the indexer are never asked for a
            // position in that case.
            get { return _model != null ? _model.Count : 0; }
        }

        public override int ViewTypeCount
        {
            get
            {
                return 1;
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Logger.Log("position: " + position.ToString());
            // A new row is inflated on every call, and the passed-in convertView is overwritten
            // rather than reused.
            convertView = _activity.LayoutInflater.Inflate(Resource.Layout.Item_LabMeasurement, null);

            var viewHolder = new LabMeasurementViewHolder()
            {
                TxtTitle = convertView.FindViewById<TextView>(Resource.Id.TxtTitle),
                TxtDate = convertView.FindViewById<TextView>(Resource.Id.TxtDate),
                TxtValueUnit = convertView.FindViewById<TextView>(Resource.Id.TxtValueUnit)
            };


            var item = ((PersonalInfoLabResult)this[position]);
            var results = item.Results;
            LabResult instance = default(LabResult);
            var hasInstance = false;
            // Only a non-empty Results list yields an instance. Otherwise hasInstance stays false
            // and the row falls back to the "no measurement" text below.
            if (results != null && results.Count > 0)
            {
                // Sorting descending by Date and taking the first picks the newest result. With
                // results dated the 1st and the 9th, the one from the 9th is shown.
                instance = results.OrderByDescending(m => m.Date).First();
                hasInstance = true;
            }

            viewHolder.TxtTitle.Text = item.Name;
            viewHolder.TxtDate.Text = "";
            viewHolder.TxtValueUnit.Text = "";

            if (hasInstance)
            {
                viewHolder.TxtDate.Text = instance.Date.ToString("dd-MM-yyyy");
                // The ternary binds before the string concatenation, so a zero value shows just
                // "0" with no unit. A value of 5.2 with Unit "mmol/L" shows "5.2 mmol/L".
                viewHolder.TxtValueUnit.Text = instance.Value == 0 ? "0" : instance.Value.ToString() + " " + item.Unit;
            }
            else
            {
                // With no results the date field carries the "no measurement" string resource and
                // the value field stays empty.
                viewHolder.TxtDate.SetText(Resource.String.PI_GeenMetingWeergeven);
            }

            convertView.Tag = viewHolder;
            return convertView;
        }

        public override object this[int index]
        {
            get { return _model.ElementAt(index); }
        }

        /// <summary>
        /// It derives from Java.Lang.Object so an instance can be assigned to View.Tag.
        /// </summary>
        public class LabMeasurementViewHolder : Java.Lang.Object
        {
            public TextView TxtTitle { get; set; }

            public TextView TxtDate { get; set; }

            public TextView TxtValueUnit { get; set; }
        }
    }
}

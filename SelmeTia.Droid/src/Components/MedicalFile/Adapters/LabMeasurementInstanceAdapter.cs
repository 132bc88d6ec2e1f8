/*
 * Lists every individual result of a single lab test, one row per LabResult, with its date and its
 * value followed by a unit. The unit is fixed at construction and shared by all rows. UpdateModel
 * swaps the list and posts the redraw to the UI thread, so it can be called from other threads.
 * GetView inflates a new row for each position and reads the result through the indexer.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using SelmeTia.Models;
using SelmeTia.Models.UserDB.PersonalInfo;

namespace SelmeTia.Droid.Components.MedicalFile.Adapters
{
    public class LabMeasurementInstanceAdapter : BaseAdapter<LabResult>
    {
        public List<LabResult> _model;

        private readonly Activity _activity;
        /// <summary>
        /// The one unit string is appended after every value in this adapter, whatever the result.
        /// </summary>
        private readonly string _unit;

        public LabMeasurementInstanceAdapter(List<LabResult> model, Activity activity, string unit)
        {
            _model = model;
            _activity = activity;
            _unit = unit;
        }

        public void UpdateModel(List<LabResult> model)
        {
            // Clear empties the previous list object in place before the field points at the new
            // one, so any other code holding that old list sees it empty.
            _model.Clear();
            _model = model;
            // NotifyDataSetChanged is run through RunOnUiThread because the list view may only be
            // touched on the UI thread.
            _activity.RunOnUiThread(() => NotifyDataSetChanged());
        }

        public override int Count
        {
            get { return _model != null ? _model.Count : 0; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Each call inflates a new row, and unlike the lab list adapter no holder is stored in
            // the Tag.
            convertView = _activity.LayoutInflater.Inflate(Resource.Layout.Item_LabMeasurementInstance, null);

            var viewHolder = new LabMeasurementInstanceViewHolder()
            {
                TxtDate = convertView.FindViewById<TextView>(Resource.Id.TxtDate),
                TxtValue = convertView.FindViewById<TextView>(Resource.Id.TxtValue),
            };

            var instance = this[position];
            viewHolder.TxtDate.Text = instance.Date.ToString("dd-MM-yyyy");
            // The unit is always appended, including for zero. A value of 0 with unit "mg" shows
            // "0 mg".
            viewHolder.TxtValue.Text = instance.Value.ToString() + " " + _unit;

            return convertView;
        }

        public override LabResult this[int index]
        {
            get { return _model.ElementAt(index); }
        }

        public class LabMeasurementInstanceViewHolder : Java.Lang.Object
        {
            public TextView TxtDate { get; set; }

            public TextView TxtValue { get; set; }
        }
    }
}

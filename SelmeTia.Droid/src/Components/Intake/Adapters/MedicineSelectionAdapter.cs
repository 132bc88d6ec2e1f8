/*
 * Shows user products as checkbox rows, with each checked state taken from a bool array parallel
 * to the product list. Each row shows the name, the strength, and the name followed by the brand
 * label. View holders are kept in the row's Tag, so recycled rows skip the view lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.Intake.Adapters
{
    public class MedicineSelectionAdapter : BaseAdapter<UserProduct>
    {
        public List<UserProduct> _model;
        /// <summary>
        /// Indexed by the same position as _model. It must be at least as long, or ElementAt throws
        /// during binding.
        /// </summary>
        public bool[] _taken;
        private Activity _activity;

        public MedicineSelectionAdapter(List<UserProduct> model, bool[] taken, Activity activity)
        {
            this._model = model;
            this._taken = taken;
            this._activity = activity;
        }

        public override int Count
        {
            get { return (_model.Count); }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            MedicineViewHolder holder;
            if (convertView == null)
            {
                var inflater = _activity.LayoutInflater;
                holder = new MedicineViewHolder();
                convertView = inflater.Inflate(Resource.Layout.ItemAfneemmedicine, null);
                holder.TxtMedicine = convertView.FindViewById<TextView>(Resource.Id.txtMedicine);
                holder.TxtDose = convertView.FindViewById<TextView>(Resource.Id.txtDose);
                holder.CheckBoxMedicine = convertView.FindViewById<CheckBox>(Resource.Id.checkbox);
                holder.TxtBrand = convertView.FindViewById<TextView>(Resource.Id.txtBrand);
                convertView.Tag = holder;
            }
            else
            {
                holder = (MedicineViewHolder)convertView.Tag;
            }
            // Set on every bind, because a recycled row would otherwise keep the previous row's
            // checkbox state.
            holder.CheckBoxMedicine.Checked = _taken.ElementAt(position);
            
            var product = this[position];

            holder.TxtMedicine.Text = product.Name;
            holder.TxtDose.Text = product.Strength;
            // The two strings are joined with no separator, so any spacing must come from
            // BrandLabelText.
            holder.TxtBrand.Text = product.Name + product.BrandLabelText;

            return convertView;
        }

        /// <summary>
        /// ElementAt throws for an index outside the product list.
        /// </summary>
        public override UserProduct this[int index] => _model.ElementAt(index);

        public class MedicineViewHolder : Java.Lang.Object
        {
            public TextView TxtMedicine;
            public TextView TxtDose;
            public TextView TxtBrand;
            public CheckBox CheckBoxMedicine;
        }
    }
}

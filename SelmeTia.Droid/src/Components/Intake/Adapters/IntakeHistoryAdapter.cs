/*
 * Flattens a list of IntakeHistoryDay groups into one scrolling list with three row kinds: day
 * headers, intake moments and medicines. The indexer walks the days and subtracts each day's
 * ElementCount until the position falls inside one, then asks that day for its element. Count sums
 * the same ElementCount values, so the two stay consistent. GetItemViewType picks the row kind
 * from the element's runtime type, and GetView inflates and caches a holder per kind before
 * filling it. The schedule flag switches between a read-only plan, with checkboxes hidden, rows
 * disabled and product data shown, and a history view with taken state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.MedicineDB;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.Intake.Adapters
{
    public class IntakeHistoryAdapter : BaseAdapter<object>
    {
		/// <summary>
		/// Day groups in display order; each one contributes ElementCount rows.
		/// </summary>
		public List<IntakeHistoryDay> _model;

        private Activity _activity;

        /// <summary>
        /// True for the schedule view. It disables rows and hides checkboxes, and its negation is
        /// passed to the day when elements and date strings are requested.
        /// </summary>
        private bool _schedule;

        /// <summary>
        /// These ids must stay in the range 0 to ViewTypeCount - 1, because ListView uses them to
        /// choose a recycling pool.
        /// </summary>
        public const int TYPE_DAY = 0;
        public const int TYPE_MOMENT = 1;
        public const int TYPE_MEDICINE = 2;

        public IntakeHistoryAdapter(List<IntakeHistoryDay> model, Activity activity, bool schedule)
        {
            this._model = model;
            this._activity = activity;
            _schedule = schedule;
        }

		public override int Count
		{
			get
			{
				// Example: days with 4 and 3 elements give 7 rows.
				int count = 0;
				foreach(IntakeHistoryDay d in _model)
				{
					count += d.ElementCount;
				}
				return count;
			}
		}

        public override int ViewTypeCount => 3;

        public override int GetItemViewType(int position)
        {
            var item = this[position];
            // A position the indexer cannot resolve returns null and is given the medicine layout.
            if (item == null)
            {
                return TYPE_MEDICINE;
            }

            var type = item.GetType();

            // The type is compared exactly rather than with 'is', so a subclass of
            // IntakeHistoryDay falls through to the medicine type.
            if (type == typeof(IntakeHistoryDay))
            {
                return TYPE_DAY;
            }
			if(type == typeof(IntakeHistoryMoment))
            {
                return TYPE_MOMENT;
            }

            return TYPE_MEDICINE;
        }

		public override long GetItemId(int position)
		{
			return position;
		}

        public override bool IsEnabled(int position)
        {
            // In history mode every row is clickable; in schedule mode none is.
            return _schedule != true;
        }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			Java.Lang.Object o;
            // ListView hands back a convertView only from the pool of the same view type, so the
            // holder in its Tag matches the type computed again below.
            if (convertView == null)
			{
                var inflater = _activity.LayoutInflater;

                switch (GetItemViewType(position))
                {
                    case TYPE_DAY:
                        DayViewHolder dayHolder = new DayViewHolder();
                        convertView = inflater.Inflate(Resource.Layout.CellMedicinesDay, null);
                        dayHolder.TxtDay = convertView.FindViewById<TextView>(Resource.Id.txtDay);
                        o = dayHolder;
                        break;
                    case TYPE_MOMENT:
                        MomentViewHolder momentHolder = new MomentViewHolder();
                        convertView = inflater.Inflate(Resource.Layout.CellMedicineMoment, null);
                        momentHolder.TxtName = convertView.FindViewById<TextView>(Resource.Id.title);
                        momentHolder.CheckBoxMoment = convertView.FindViewById<CheckBox>(Resource.Id.checkbox);
                        // The checkbox is hidden only when the holder is created; later reuse
                        // keeps it hidden because _schedule is set once in the constructor.
                        if (_schedule)
                        {
                            momentHolder.CheckBoxMoment.Visibility = ViewStates.Gone;
                        }
                        o = momentHolder;
                        break;
                    case TYPE_MEDICINE:
                    default:
                        MedicineViewHolder medicineHolder = new MedicineViewHolder();
                        convertView = inflater.Inflate(Resource.Layout.ItemAfneemmedicine, null);
                        medicineHolder.TxtMedicine = convertView.FindViewById<TextView>(Resource.Id.txtMedicine);
                        medicineHolder.TxtDose = convertView.FindViewById<TextView>(Resource.Id.txtDose);
                        medicineHolder.CheckBoxMedicine = convertView.FindViewById<CheckBox>(Resource.Id.checkbox);
                        if (_schedule)
                        {
                            medicineHolder.CheckBoxMedicine.Visibility = ViewStates.Gone;
                        }
                        medicineHolder.TxtBrand = convertView.FindViewById<TextView>(Resource.Id.txtBrand);
                        medicineHolder.ColorTag = convertView.FindViewById<ImageView>(Resource.Id.colorTag);
                        o = medicineHolder;
                        break;
                }

                convertView.Tag = o;
			}
			else
			{
				o = convertView.Tag;
            }

            
			// An exception while filling a row is swallowed, and the view is returned with
			// whatever it already showed.
			try
			{
                switch (GetItemViewType(position))
                {
                    case TYPE_DAY:
                        var dayHolder = (DayViewHolder)o;
                        var dayItem = (IntakeHistoryDay)this[position];
                        dayHolder.TxtDay.Text = dayItem.DateString(!_schedule, true, 0);
                        break;
                    case TYPE_MOMENT:
                        var momentHolder = (MomentViewHolder)o;
                        var momentItem = (IntakeHistoryMoment)this[position];
                        // Example: if TitleString returns "Morning" and the moment has three
                        // medicines, the row shows "Morning (3)".
                        momentHolder.TxtName.Text = momentItem.TitleString() + " (" + momentItem.IntakeHistoryMedicines.Count + ")";
                        if (!_schedule)
                        {
                            // Recomputed on every bind from the moment's medicines, so the moment
                            // box follows their taken state.
                            momentHolder.CheckBoxMoment.Checked = momentItem.AllMedicineTaken(true);
                        }
                        break;
                    case TYPE_MEDICINE:
                    default:
                        try
                        {
                            var medicineHolder = (MedicineViewHolder)o;

                            // A non-product element makes this cast throw; the inner catch ends
                            // binding of the row.
                            var medicineItem = (IntakeHistoryProduct)this[position];
                            if (!_schedule)
                            {
                                medicineHolder.CheckBoxMedicine.Checked = medicineItem.Taken;
                                // In history mode LoadChildren runs on every bind, before Product
                                // is read below.
                                medicineItem.LoadChildren();
                            }
                            var product = medicineItem.Product;
                            if (_schedule)
                            {
                                medicineHolder.TxtMedicine.Text = product.Name;
                                // Example: Amount 2, with a product whose Unit(2) returns
                                // "tablets", shows "2 tablets".
                                medicineHolder.TxtDose.Text = $"{medicineItem.Amount} {product.Unit(medicineItem.Amount)}";
                                medicineHolder.TxtBrand.Text = product.BrandLabelText;
                                if (!String.IsNullOrEmpty(product.Color))
                                {
                                    medicineHolder.ColorTag.SetBackgroundColor(Color.ParseColor(product.Color));
                                }
                                else
                                {
                                    // White with zero alpha, which makes the tag fully
                                    // transparent.
                                    medicineHolder.ColorTag.SetBackgroundColor(new Color(255, 255, 255, 0));
                                }
                            }
                            else
                            {
                                // A row with neither Product nor Name keeps whatever text its
                                // recycled view held.
                                if (medicineItem.Product != null || medicineItem.Name != null)
                                {
                                    //Backwards compatability
                                    if (medicineItem.Name == null)
                                    {
                                        // A null Name makes SetProduct run with the row's own
                                        // Product before Name, UnitType, Brand and Color are read
                                        // below.
                                        medicineItem.SetProduct(medicineItem.Product);
                                    }

                                    //Modern
                                    medicineHolder.TxtMedicine.Text = medicineItem.Name;
                                    medicineHolder.TxtDose.Text = $"{medicineItem.Amount} {medicineItem.UnitType}";
                                    medicineHolder.TxtBrand.Text = medicineItem.Brand;

                                    if (!String.IsNullOrEmpty(medicineItem.Color))
                                    {
                                        medicineHolder.ColorTag.SetBackgroundColor(Color.ParseColor(medicineItem.Color));
                                    }
                                    else
                                    {
                                        medicineHolder.ColorTag.SetBackgroundColor(new Color(255, 255, 255, 0));
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                        break;
                }
			}
			catch
			{
			}

            return convertView;
		}

		public override object this[int index]
		{
			get
			{
                try
                {
                    var indexNeeded = index;
                    // Example: with day counts 4 and 3, index 5 gives 5 - 4 = 1, which is not
                    // below zero, so indexNeeded becomes 1; in the second day 1 - 3 is below zero,
                    // so element 1 of that day is returned.
                    for (int dayIndex = 0; dayIndex < _model.Count; dayIndex++)
                    {
                        if (indexNeeded - _model.ElementAt(dayIndex).ElementCount < 0)
                        {
                            return _model.ElementAt(dayIndex).GetElementAt(indexNeeded, !_schedule);
                        }
                        indexNeeded -= _model.ElementAt(dayIndex).ElementCount;
                    }
                }
                catch
                {
                }
                // Reached for indexes past the last day or after any exception from a day lookup.
                return null;
			}
		}
        
		/// <summary>
		/// Holders extend Java.Lang.Object so they can be stored in View.Tag.
		/// </summary>
		public class DayViewHolder : Java.Lang.Object
		{
			public TextView TxtDay;
		}

		public class MomentViewHolder : Java.Lang.Object
		{
			public TextView TxtName;
			public CheckBox CheckBoxMoment;
		}

		public class MedicineViewHolder : Java.Lang.Object
		{
			public TextView TxtMedicine;
			public TextView TxtDose;
            public TextView TxtBrand;
            public CheckBox CheckBoxMedicine;
            public ImageView ColorTag;
        }
    }
}

/*
 * Shows an Android date picker for a date view-model item and writes the user's choice back into
 * it. The holder is the picker's own change listener. OnBind detaches the model while it pushes
 * the date and limits into the picker and reattaches it at the end, so only changes made after
 * binding reach the model.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using SelmeTia.ViewModels.Schedule;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class DatePickerViewHolder : Adapters.AbstractViewHolder, Android.Widget.DatePicker.IOnDateChangedListener
    {
        
        public static Adapters.AbstractViewHolder CreateViewHolder(Context context, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.generic_datepicker, parent, false);
            return new DatePickerViewHolder(itemView);
        }

        private Android.Widget.DatePicker _picker;
        private SelmeTia.ViewModels.ViewModelItems.DatePicker _pickerItem;
        private bool _datePickerIsInit;

        private DatePickerViewHolder(View itemView) : base(itemView)
        {
            _picker = itemView.FindViewById<Android.Widget.DatePicker>(Resource.Id.datepicker);
        }

        public override View OnBind(object item)
        {
            // Cleared before anything else so that date changes raised by Init or UpdateDate below
            // are ignored by OnDateChanged.
            _pickerItem = null;

            if (!(item is SelmeTia.ViewModels.ViewModelItems.DatePicker datePicker))
                throw new NotSupportedException($"object type {item.GetType().Name} is not supported by AbstractViewHolder");

            if (!_datePickerIsInit)
            {
                _datePickerIsInit = true;
                // Android counts months from 0 and the model from 1, so a March date (3) is passed
                // as 2; Init registers this holder as listener and is needed only on the first
                // bind.
                _picker.Init(datePicker.Date.Year, datePicker.Date.Month - 1, datePicker.Date.Day, this);
            }
            else
            {
                _picker.UpdateDate(datePicker.Date.Year, datePicker.Date.Month - 1, datePicker.Date.Day);
            }

            // With no minimum, 0 milliseconds since the epoch is used as the lower limit.
            _picker.MinDate = datePicker.MinDate == null
                ? 0
                : ((DateTime)datePicker.MinDate.Value).MillisecondsSince1970();

            _picker.MaxDate = ((DateTime)(datePicker.MaxDate ?? new Date(2100, 12, 31))).MillisecondsSince1970();

            _pickerItem = datePicker;

            return View;
        }

        /// <summary>
        /// Adds 1 back to the 0-based month, so picker month 11 becomes 12 in the model.
        /// </summary>
        void Android.Widget.DatePicker.IOnDateChangedListener.OnDateChanged(Android.Widget.DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            if (_pickerItem != null)
                _pickerItem.Date = new Date(year, monthOfYear + 1, dayOfMonth);
        }
    }
}

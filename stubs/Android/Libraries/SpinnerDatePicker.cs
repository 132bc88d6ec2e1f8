// Stands in for the SpinnerDatePicker library (Dramero.SpinnerDatePicker): a date dialog with day, month and year spinners.
// (Its ICU class is 004's own binding.) The device sets the picker's date and taps the dialog's OK.
using System;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Dramero.SpinnerDatePicker
{
    [AndroidStandIn.JavaName("com.tsongkha.spinnerdatepicker.DatePicker")]
    public partial class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
            var today = DateTime.Today;
            UpdateDate(today.Year, today.Month - 1, today.Day);
        }

        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var today = DateTime.Today;
            UpdateDate(today.Year, today.Month - 1, today.Day);
        }

        public int Year { get; private set; }
        // Zero-based, as on Android.
        public int Month { get; private set; }
        public int DayOfMonth { get; private set; }

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            Year = year;
            Month = month;
            DayOfMonth = dayOfMonth;
        }
    }

    public partial class DatePickerDialog : Android.App.AlertDialog
    {
        readonly IOnDateSetListener _callback;

        internal DatePickerDialog(Context context, int theme, IOnDateSetListener callback, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            _callback = callback;
            // The theme is only kept in Theme here, where the library wraps the context in it to
            // style the spinners it builds.
            Theme = theme;
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            SetView(DatePicker);
            SetButton((int)Android.Content.DialogButtonType.Positive, context.GetString(Android.Resource.String.Ok), (s, e) =>
                _callback?.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
            SetButton((int)Android.Content.DialogButtonType.Negative, context.GetString(Android.Resource.String.Cancel), (s, e) => Cancel());
        }

        public int Theme { get; }
        public DatePicker DatePicker { get; }

        public partial interface IOnDateSetListener
        {
            void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth);
        }
    }

    public partial class SpinnerDatePickerDialogBuilder : Java.Lang.Object
    {
        Context _context;
        DatePickerDialog.IOnDateSetListener _callback;
        int _theme;
        DateTime _default = DateTime.Today;

        public SpinnerDatePickerDialogBuilder Context(Context context)
        {
            _context = context;
            return this;
        }

        public SpinnerDatePickerDialogBuilder Callback(DatePickerDialog.IOnDateSetListener callback)
        {
            _callback = callback;
            return this;
        }

        public SpinnerDatePickerDialogBuilder SpinnerTheme(int theme)
        {
            _theme = theme;
            return this;
        }

        // The month is zero-based, as on Android.
        public SpinnerDatePickerDialogBuilder DefaultDate(int year, int monthOfYear, int dayOfMonth)
        {
            _default = new DateTime(year, monthOfYear + 1, dayOfMonth);
            return this;
        }

        public DatePickerDialog Build()
        {
            return new DatePickerDialog(_context, _theme, _callback, _default.Year, _default.Month - 1, _default.Day);
        }
    }
}

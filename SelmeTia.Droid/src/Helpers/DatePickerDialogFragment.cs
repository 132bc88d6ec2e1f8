/*
 * Shows a date picker dialog and passes the chosen date on. The constructor stores the date and
 * the onlyPast flag both in fields and in the Arguments bundle. A fragment the system recreates
 * through the empty constructor still gets them back from Arguments, but its context and listener
 * are then null.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// A date picker for the framework fragments (Android.App.FragmentManager): it starts on the given date and hands
    /// the chosen date to the listener. With onlyPast no day after today can be chosen.
    /// </summary>
    public class DatePickerDialogFragment : DialogFragment, DatePickerDialog.IOnDateSetListener
    {
        private readonly Context _context;
        private readonly DateTime _date;
        private readonly DatePickerDialog.IOnDateSetListener _listener;
        private readonly bool _onlyPast;

        public DatePickerDialogFragment()
        {
            _date = DateTime.Today;
        }

        public DatePickerDialogFragment(Context context, DateTime date, DatePickerDialog.IOnDateSetListener listener, bool onlyPast = false)
        {
            _context = context;
            // The default DateTime counts as no date, so the picker opens on today.
            _date = date == default(DateTime) ? DateTime.Today : date;
            _listener = listener;
            _onlyPast = onlyPast;
            var args = new Bundle();
            args.PutLong("date", _date.Ticks);
            args.PutBoolean("onlyPast", onlyPast);
            Arguments = args;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var date = Arguments != null ? new DateTime(Arguments.GetLong("date", _date.Ticks)) : _date;
            var onlyPast = _onlyPast || (Arguments != null && Arguments.GetBoolean("onlyPast", false));
            // DatePickerDialog counts months from 0 and DateTime from 1, so March is passed as 2.
            var dialog = new DatePickerDialog(_context ?? Activity, this, date.Year, date.Month - 1, date.Day);
            if (onlyPast)
            {
                dialog.DatePicker.MaxDate = Java.Lang.JavaSystem.CurrentTimeMillis();
            }
            return dialog;
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // When there is no listener field, as after recreation, the target fragment and then
            // the activity are used if they implement the listener.
            var listener = _listener
                ?? TargetFragment as DatePickerDialog.IOnDateSetListener
                ?? Activity as DatePickerDialog.IOnDateSetListener;
            listener?.OnDateSet(view, year, monthOfYear, dayOfMonth);
        }
    }
}

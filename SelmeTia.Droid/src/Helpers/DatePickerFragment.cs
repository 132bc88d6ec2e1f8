/*
 * Wraps a platform DatePickerDialog in a support DialogFragment and forwards the chosen date to a
 * listener. NewInstance stores the listener, the optional cancel action and the optional start
 * date in static fields that OnCreateDialog and OnDateSet read later, so the most recent
 * NewInstance call decides the behavior of every instance. The overload without a date leaves any
 * earlier stored date in place.
 */
using Android.App;
using Android.Content;
using Java.Lang;
using System;
using Android.OS;
using AlertDialog = Android.App.AlertDialog;
using Android.Views;
using Android.Runtime;
using Android.Widget;

namespace SelmeTia.Droid.Helpers
{
    public class DatePickerFragment : Android.Support.V4.App.DialogFragment, DatePickerDialog.IOnDateSetListener
    {
        public static readonly string TAG = "X:" + typeof(DatePickerFragment).Name.ToUpper();
        private static DateTime setDateTime;
        private static DatePickerDialog.IOnDateSetListener setListener;
        private static event Action OnCancelClick;

        public static DatePickerFragment NewInstance(DatePickerDialog.IOnDateSetListener onDateSelected, Action onCancel = null)
        {
            var frag = new DatePickerFragment();
            setListener = onDateSelected;
            OnCancelClick = onCancel;

            return frag;
        }

        public static DatePickerFragment NewInstance(DatePickerDialog.IOnDateSetListener onDateSelected, DateTime _setDateTime, Action onCancel = null)
        {
            setDateTime = _setDateTime;
            var frag = new DatePickerFragment();
            setListener = onDateSelected;
            OnCancelClick = onCancel;

            return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Context context = Activity;

            if (IsBrokenSamsungDevice())
            {
                // On the devices matched by IsBrokenSamsungDevice the dialog is built from a
                // ContextThemeWrapper with the given numeric theme instead of the Activity.
                context = new ContextThemeWrapper(Activity, 16973939);
            }

            // default(DateTime) means no date was given; the Android dialog takes a zero-based
            // month, so March (3) is passed as 2.
            var now = setDateTime == default(DateTime) ? DateTime.Now : setDateTime;
            var dialog = new DatePickerDialog(context, this, now.Year, now.Month - 1, now.Day);

            // Dates later than 43,200,000 ms (twelve hours) after now cannot be picked.
            dialog.DatePicker.MaxDate = JavaSystem.CurrentTimeMillis() + 43200000;

            // Only when a cancel action exists is the dialog made non-cancelable and given a
            // negative button that calls it, so back presses and outside taps cannot close it
            // without that action running.
            if (OnCancelClick != null)
            {
                dialog.SetCancelable(false);

                dialog.SetButton((int)DialogButtonType.Negative, GetString(Resource.String.cancel), (sender, args) =>
                {
                    OnCancelClick();
                });
            }

            return dialog;
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // The month is forwarded zero-based, exactly as the dialog reports it.
            setListener.OnDateSet(view, year, monthOfYear, dayOfMonth);
        }

        static bool IsBrokenSamsungDevice()
        {
            // True only on SDK 21 and 22 for the manufacturer named here, compared ignoring case.
            return Build.Manufacturer.Equals("samsung", StringComparison.OrdinalIgnoreCase) && IsBetweenAndroidVersions(BuildVersionCodes.Lollipop, BuildVersionCodes.LollipopMr1);
        }

        static bool IsBetweenAndroidVersions(BuildVersionCodes min, BuildVersionCodes max)
        {
            return Build.VERSION.SdkInt >= min && Build.VERSION.SdkInt <= max;
        }
    }
}

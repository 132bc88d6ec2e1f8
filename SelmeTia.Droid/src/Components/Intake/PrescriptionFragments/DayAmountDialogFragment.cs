/*
 * Builds a dialog with one number field per selected weekday, prefilled from the given amounts,
 * and reports the outcome to the target fragment. Index i of the arrays is shown as (Day)i, and
 * seven entries are read. Save reads the fields back into seven amounts. Delete sends an intent
 * without amounts, and Cancel does not call the target at all.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace SelmeTia.Droid.Components.Intake.PrescriptionFragments
{
    /// <summary>
    /// The amount of a moment per day of the week (variable doses). Answers its target fragment through
    /// OnActivityResult with the action "Saved" and "ResultAmountArray" (seven amounts, Monday first), or "Deleted".
    /// </summary>
    public class DayAmountDialogFragment : DialogFragment
    {
        private const string KeyName = "name";
        private const string KeySelectedDays = "selectedDays";
        private const string KeyAmounts = "amounts";

        /// <summary>
        /// Indexed by weekday. Days that are not selected keep a null entry, which SendResult reads
        /// as amount 0.
        /// </summary>
        private readonly EditText[] _amountFields = new EditText[7];

        public static DayAmountDialogFragment NewInstance(string momentName, bool[] selectedDays, float[] amounts)
        {
            var fragment = new DayAmountDialogFragment { Arguments = new Bundle() };
            fragment.Arguments.PutString(KeyName, momentName);
            fragment.Arguments.PutBooleanArray(KeySelectedDays, selectedDays);
            fragment.Arguments.PutFloatArray(KeyAmounts, amounts ?? new float[7]);
            return fragment;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Missing arguments mean all seven days are selected. A shorter selectedDays array
            // leaves the days past its end unselected.
            var selectedDays = Arguments.GetBooleanArray(KeySelectedDays) ?? new[] { true, true, true, true, true, true, true };
            var amounts = Arguments.GetFloatArray(KeyAmounts) ?? new float[7];
            var calendar = new CalendarHelper(Activity);

            var layout = new LinearLayout(Activity) { Orientation = Orientation.Vertical };
            for (int i = 0; i < 7; i++)
            {
                if (i >= selectedDays.Length || !selectedDays[i])
                {
                    continue;
                }

                var row = new LinearLayout(Activity) { Orientation = Orientation.Horizontal };
                var label = new TextView(Activity) { Text = calendar.LongString((Day)i) };
                // Amounts of 0.001 or less show an empty field. Others are shown with at most two
                // decimals and a comma, e.g. 1.5 gives "1,5" and 2 gives "2"; SendResult turns the
                // comma back into a point.
                var field = new EditText(Activity)
                {
                    InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal,
                    Text = i < amounts.Length && amounts[i] > 0.001 ? amounts[i].ToString("0.##", CultureInfo.InvariantCulture).Replace('.', ',') : string.Empty
                };
                row.AddView(label);
                row.AddView(field);
                layout.AddView(row);
                _amountFields[i] = field;
            }

            // The negative button's handler is empty, so the target only ever hears of Save and
            // Delete.
            return new Android.Support.V7.App.AlertDialog.Builder(Activity)
                .SetTitle(Arguments.GetString(KeyName))
                .SetView(layout)
                .SetPositiveButton("Opslaan", (sender, args) => SendResult("Saved"))
                .SetNeutralButton("Verwijderen", (sender, args) => SendResult("Deleted"))
                .SetNegativeButton("Annuleren", (sender, args) => { })
                .Create();
        }

        private void SendResult(string action)
        {
            var data = new Intent(action);
            if (action == "Saved")
            {
                var amounts = new float[7];
                for (int i = 0; i < 7; i++)
                {
                    // A comma typed as decimal sign is read as a point, so "1,5" parses as 1.5.
                    // Empty, unparsable, zero or negative text leaves that day at 0.
                    var text = _amountFields[i]?.Text?.Trim().Replace(',', '.');
                    if (!string.IsNullOrEmpty(text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var amount) && amount > 0)
                    {
                        amounts[i] = amount;
                    }
                }
                data.PutExtra("ResultAmountArray", amounts);
            }

            // Without a target fragment the result is dropped. The result code is always Ok; the
            // intent's action tells Save from Delete.
            TargetFragment?.OnActivityResult(TargetRequestCode, (int)Result.Ok, data);
        }
    }
}

/*
 * Edits one stop week cycle with two pickers of 1 to 52 weeks and returns it to the target
 * fragment. The cycles travel as JSON strings, both in the arguments and in the result. Only the
 * first given cycle is shown, and Save always returns a list holding exactly one cycle built from
 * the pickers.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Services;
using Newtonsoft.Json;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace SelmeTia.Droid.Components.Intake.PrescriptionFragments
{
    /// <summary>
    /// A stop week cycle: so many weeks taking the medicine, then so many weeks not. Answers its target fragment
    /// through OnActivityResult with the action "Saved" and "ResultWeekCycleArray" (the cycles as JSON), or "Deleted".
    /// </summary>
    public class WeekCycleDialogFragment : DialogFragment
    {
        private const string KeyWeekCycles = "weekCycles";

        private NumberPicker _npWeeksOn;
        private NumberPicker _npWeeksOff;

        public static WeekCycleDialogFragment NewInstance(List<StopWeekCycle> stopWeekCycles)
        {
            var fragment = new WeekCycleDialogFragment { Arguments = new Bundle() };
            fragment.Arguments.PutString(KeyWeekCycles, JsonConvert.SerializeObject(stopWeekCycles ?? new List<StopWeekCycle>()));
            return fragment;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Missing or null JSON yields an empty list, so the dialog opens with its defaults.
            var cycles = JsonConvert.DeserializeObject<List<StopWeekCycle>>(Arguments.GetString(KeyWeekCycles) ?? "[]") ?? new List<StopWeekCycle>();
            var current = cycles.FirstOrDefault();

            var layout = new LinearLayout(Activity) { Orientation = Orientation.Vertical };

            layout.AddView(new TextView(Activity) { Text = "Aantal weken innemen" });
            // Value is set after MinValue and MaxValue in the initializer, so it is applied within
            // 1 to 52. With no cycle or a non-positive count, the pickers start at 3 weeks on and
            // 1 week off.
            _npWeeksOn = new NumberPicker(Activity) { MinValue = 1, MaxValue = 52, Value = current?.WeeksOn > 0 ? current.WeeksOn : 3 };
            layout.AddView(_npWeeksOn);

            layout.AddView(new TextView(Activity) { Text = "Aantal weken stoppen" });
            _npWeeksOff = new NumberPicker(Activity) { MinValue = 1, MaxValue = 52, Value = current?.WeeksOff > 0 ? current.WeeksOff : 1 };
            layout.AddView(_npWeeksOff);

            var builder = new Android.Support.V7.App.AlertDialog.Builder(Activity)
                .SetTitle("Stopweek")
                .SetView(layout)
                .SetPositiveButton("Opslaan", (sender, args) => SendSaved())
                .SetNegativeButton("Annuleren", (sender, args) => { });

            // Delete is only offered when there is a cycle to delete.
            if (cycles.Count > 0)
            {
                builder.SetNeutralButton("Verwijderen", (sender, args) =>
                    TargetFragment?.OnActivityResult(TargetRequestCode, (int)Result.Ok, new Intent("Deleted")));
            }

            return builder.Create();
        }

        private void SendSaved()
        {
            var cycles = new List<StopWeekCycle>
            {
                new StopWeekCycle { WeeksOn = _npWeeksOn.Value, WeeksOff = _npWeeksOff.Value }
            };
            var data = new Intent("Saved");
            data.PutExtra("ResultWeekCycleArray", JsonConvert.SerializeObject(cycles));
            // Without a target fragment the result is dropped; Cancel sends nothing at all.
            TargetFragment?.OnActivityResult(TargetRequestCode, (int)Result.Ok, data);
        }
    }
}

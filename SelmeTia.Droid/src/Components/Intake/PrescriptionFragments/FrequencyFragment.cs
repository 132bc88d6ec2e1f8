/*
 * Shows the frequency step of the prescription setup and sends the user's choices to a view model
 * that is shared through the activity. SetSectionData copies a Section<FrequencyContent> onto the
 * widgets. If it is called before OnCreateView, the section is stored and applied once the views
 * exist. Widget events such as spinner picks, day taps, text edits and the stop-week dialog result
 * go to the view model. They are forwarded only after the first full SetSectionData sets
 * dataIsLoaded, so filling the widgets does not write back to the view model.
 */
using System;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Support.V4.App;
using Android.Arch.Lifecycle;
using System.Collections.Generic;
using SelmeTia.ViewModels;
using SelmeTia.ViewModels.Schedule;
using SelmeTia.Droid.Components.Generic.Interface;
using static Android.Support.V7.Widget.RecyclerView;
using SelmeTia.Services;
using Newtonsoft.Json;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Models.UserDB;
using SelmeTia.Droid.Helpers;

namespace SelmeTia.Droid.Components.Intake.PrescriptionFragments
{
    public class FrequencyFragment : Fragment, ISectionFragment<FrequencyContent>
    {
        /// <summary>
        /// Obtained in OnCreateView. It is null until then, so the ViewModel property must not be
        /// read earlier.
        /// </summary>
        PrescriptionSetupViewModelContainer ViewModelContainer;
        PrescriptionSetupViewModel ViewModel => ViewModelContainer.ViewModel;

        View _view;
        View llDaySelection, llMonthSelection, llStopWeekOption, llMoreOptions, llAmountTypeSelection;
        EditText etFrequency;
        ImageView imgToggleArrow;
        TextView txtTitle, txtFooter, txtStopWeek, txtMoreOptions, txtDoseHint, txtDosesInputTypeHeader;
        Spinner spFrequencyType, spMonthTypeSelection, spDosePerDay;
        /// <summary>
        /// Stays false until a non-hidden section has been fully applied, and is never reset. Until
        /// then the Select and Entered helpers change only the views.
        /// </summary>
        bool dataIsLoaded;
        bool showMoreOptions;
        public Dictionary<Day, View> dayViews = new Dictionary<Day, View>();
        List<View> days = new List<View>();

        /// <summary>
        /// Holds a section that arrived before the views existed. Only the latest such section is
        /// kept, and it is cleared once applied.
        /// </summary>
        Section<FrequencyContent> _data;
        /// <summary>
        /// The enum values behind the dose-type spinner, in the same order as its labels.
        /// </summary>
        DosesInputType[] _possibleInputTypes;

        public static FrequencyFragment Instance()
        {
            return new FrequencyFragment();
        }

        /// <summary>
        /// Each entry holds a weekday, the short label written on its view, and the layout id of
        /// that view.
        /// </summary>
        public static readonly List<(Day, string, int)> DayKeys = new List<(Day day, string key, int resId)>
        {
            (Day.Monday, "Ma", Resource.Id.llMonday),
            (Day.Tuesday, "Di", Resource.Id.llTuesday),
            (Day.Wednesday, "Wo", Resource.Id.llWednesday),
            (Day.Thursday, "Do", Resource.Id.llThursday),
            (Day.Friday, "Vr", Resource.Id.llFriday),
            (Day.Saturday, "Za", Resource.Id.llSaturday),
            (Day.Sunday, "Zo", Resource.Id.llSunday)
        };

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Scoped to the activity, so this fragment gets the same container instance as others
            // in that activity.
            ViewModelContainer = ViewModelProviders.Of(Activity).Get(Java.Lang.Class.FromType(typeof(PrescriptionSetupViewModelContainer))) as PrescriptionSetupViewModelContainer;

            var view = inflater.Inflate(SelmeTia.Droid.Resource.Layout.frequency_instructions, container, false);
            _view = view;
            // Kept hidden until SetSectionData has filled the widgets, so empty defaults are never
            // shown.
            view.Visibility = ViewStates.Gone;

            llDaySelection = view.FindViewById(Resource.Id.llDaySelection);

            etFrequency = view.FindViewById<EditText>(Resource.Id.etFrequency);
            etFrequency.FocusChange += (sender, args) =>
            {
                // On focus, the default "1" is cleared so typing replaces it. If the field is left
                // blank it is set back to "1".
                if (args.HasFocus)
                {
                    if (etFrequency.Text == "1")
                    {
                        etFrequency.Text = "";
                    }
                }
                else if (etFrequency.Text.IsNullOrWhiteSpace())
                {
                    etFrequency.Text = "1";
                }
            };
            etFrequency.TextChanged += (sender, args) =>
            {
                // Only text that parses as an integer is forwarded. An empty or non-numeric field
                // leaves the view model at its last value.
                if (int.TryParse(args.Text.ToString(), out var amount))
                {
                    EnteredFrequency(amount);
                }
            };

            txtTitle = view.FindViewById<TextView>(Resource.Id.txtTitle);
            txtFooter = view.FindViewById<TextView>(Resource.Id.txtFooter);

            spFrequencyType = view.FindViewById<Spinner>(Resource.Id.spFrequencyType);
            // Placeholder labels, replaced by data.Content.FrequencyTypeOptions in SetSectionData.
            spFrequencyType.Adapter = new ArrayAdapter<String>(Activity, Resource.Layout.text_view_header, new string[] { "dag", "week", "maand" });
            spFrequencyType.ItemSelected += (sender, args) =>
            {
                // The spinner position is cast straight to IntakeFrequencyType. Option order must
                // therefore match the enum, for example position 1 maps to the enum value 1.
                SelectFrequencyType((IntakeFrequencyType)args.Position);
            };

            foreach (var (day, key, resId) in DayKeys)
            {
                var dayView = view.FindViewById<TextView>(resId);
                dayViews[day] = dayView;
                dayView.Text = key;
                // All days start activated. SetSectionData later sets their real state when day
                // selection is shown.
                dayView.Activated = true;
                dayView.Click += (sender, args) =>
                {
                    // A tap toggles the day: an activated day becomes deselected and the reverse.
                    SelectDay(day, !dayView.Activated);
                };
            }

            llMonthSelection = view.FindViewById(SelmeTia.Droid.Resource.Id.llMonthSelection);
            spMonthTypeSelection = view.FindViewById<Spinner>(Resource.Id.spMonthTypeSelect);
            spMonthTypeSelection.ItemSelected += (sender, args) =>
           {
               if (!dataIsLoaded)
               {
                   return;
               }
               // The position is cast to MonthSelectionType, so MonthSelectionOptions must list
               // the options in enum order.
               ViewModel?.SetMonthSelectionType((MonthSelectionType)args.Position);
           };

            llMoreOptions = view.FindViewById(Resource.Id.llMoreOptions);
            llMoreOptions.Click += (a, b) =>
            {
                ViewModel?.ToggleMoreOptionsFrequencySection();
            };

            txtMoreOptions = view.FindViewById<TextView>(Resource.Id.txtMoreOptions);
            imgToggleArrow = view.FindViewById<ImageView>(Resource.Id.imgToggleArrow);

            llStopWeekOption = view.FindViewById(Resource.Id.llStopWeekOption);
            txtStopWeek = view.FindViewById<TextView>(Resource.Id.txtStopWeek);
            llStopWeekOption.Click += (a, b) =>
            {
                // Opens the dialog with the current cycles, with this fragment as target and
                // request code 0. The result comes back through OnActivityResult.
                var dialog = WeekCycleDialogFragment.NewInstance(ViewModel.FrequencySection.Content.StopWeekCycles);
                dialog.SetTargetFragment(this, 0);
                dialog.Show(FragmentManager, null);
            };

            llAmountTypeSelection = view.FindViewById(Resource.Id.llAmountTypeSelection);
            txtDosesInputTypeHeader = view.FindViewById<TextView>(Resource.Id.txtDosesInputTypeHeader);
            spDosePerDay = view.FindViewById<Spinner>(Resource.Id.spDosePerDay);
            spDosePerDay.ItemSelected += (sender, args) =>
            {
                // Sends the displayed label, the readable string of the chosen type, rather than
                // the enum value itself.
                SelectDosesInputType(spDosePerDay.SelectedItem.ToString());
            };
            txtDoseHint = view.FindViewById<TextView>(Resource.Id.txtDoseHint);

            // Applies a section that SetSectionData stored before the views existed.
            if (_data != null)
            {
                SetSectionData(_data);
                _data = null;
            }

            return view;
        }

        private void SelectFrequencyType(IntakeFrequencyType type)
        {
            if (!dataIsLoaded)
            {
                return;
            }
            ViewModel.SelectFrequencyType(type);
        }

        private void SelectDay(Day day, bool selected)
        {
            // The view is updated even before data is loaded, so SetSectionData can set day states
            // without sending them back to the view model.
            dayViews[day].Activated = selected;

            if (!dataIsLoaded)
            {
                return;
            }
            ViewModel.SelectDay(day, selected);
        }

        private void SelectDosesInputType(string type)
        {
            if (!dataIsLoaded)
            {
                return;
            }
            ViewModel.SelectDosesInputType(type);
        }

        private void EnteredFrequency(int number)
        {
            if (!dataIsLoaded)
            {
                return;
            }
            ViewModel.EnterFrequency(number);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Handles only OK results for request code 0 from the stop-week dialog. "Saved"
            // replaces the cycles with the JSON list in the extra, and "Deleted" clears them.
            // Other results go to the base class.
            if (resultCode == (int)Android.App.Result.Ok && requestCode == 0)
            {
                switch (data.Action)
                {
                    case "Saved":
                        var weekCycles = JsonConvert.DeserializeObject<List<StopWeekCycle>>(data.GetStringExtra("ResultWeekCycleArray"));
                        ViewModel.SetStopWeek(weekCycles);
                        return;
                    case "Deleted":
                        ViewModel.SetStopWeek(new List<StopWeekCycle>());
                        return;
                }
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public void SetSectionData(Section<FrequencyContent> data)
        {
            // txtTitle is set in OnCreateView, so null here means the views do not exist yet.
            if (txtTitle == null)
            {
                _data = data;
                return;
            }

            // A hidden section returns before dataIsLoaded is set. If this is the first section,
            // widget events therefore stay local until a visible one arrives.
            if (data.Hidden)
            {
                _view.Visibility = ViewStates.Gone;
                return;
            }

            // Each part has its own try block. A failure is reported with a location tag, and the
            // remaining parts are still filled.
            try
            {
                txtTitle.Text = data.Title;
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(Context, e, new Dictionary<string, string> { { "location", "Title" } });
            }

            try
            {
                spFrequencyType.Adapter = new ArrayAdapter<String>(Activity, Resource.Layout.text_view_header, data.Content.FrequencyTypeOptions);
                spFrequencyType.SetSelection((int)data.Content.FrequencyType);
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(Context, e, new Dictionary<string, string> { { "location", "FrequencyType" } });
            }

            try
            {
                // Text is rewritten only when the value differs. This avoids an extra TextChanged
                // and moves the cursor to the end only when the number really changed.
                if (etFrequency.Text != data.Content.Frequency.ToString())
                {
                    etFrequency.Text = data.Content.Frequency.ToString();
                    etFrequency.SetSelection(etFrequency.Text.Length);
                }
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(Context, e, new Dictionary<string, string> { { "location", "Frequency" } });
            }

            try
            {
                llDaySelection.Visibility = data.Content.ShowDaySelection ? ViewStates.Visible : ViewStates.Gone;
                if (data.Content.ShowDaySelection)
                {
                    foreach (Day day in System.Enum.GetValues(typeof(Day)))
                    {
                        // SelectedDays is indexed by the numeric value of each Day, so it needs an
                        // entry for every Day value.
                        SelectDay(day, data.Content.SelectedDays[(int)day]);
                    }
                }
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(Context, e, new Dictionary<string, string> { { "location", "Day selection" } });
            }

            try
            {
                llMonthSelection.Visibility = data.Content.ShowMonthSelection ? ViewStates.Visible : ViewStates.Gone;
                if (data.Content.ShowMonthSelection)
                {
                    spMonthTypeSelection.Adapter = new ArrayAdapter<String>(Activity, Resource.Layout.text_view_header, data.Content.MonthSelectionOptions);
                    spMonthTypeSelection.SetSelection((int)data.Content.MonthSelectionType);
                }
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(Context, e, new Dictionary<string, string> { { "location", "Month selection" } });
            }

            try
            {
                if (data.Content.HasMoreOptions)
                {
                    llMoreOptions.Visibility = ViewStates.Visible;
                    txtMoreOptions.Text = data.Content.DisplayMoreOptions ? "Minder opties" : "Meer opties";
                    // The arrow is turned 180 degrees while the extra options are expanded and 0
                    // when they are collapsed.
                    imgToggleArrow.Rotation = data.Content.DisplayMoreOptions ? 180 : 0;
                }
                else
                {
                    llMoreOptions.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(Context, e, new Dictionary<string, string> { { "location", "More options" } });
            }

            try
            {
                llStopWeekOption.Visibility = data.Content.ShowStopWeekOptions ? ViewStates.Visible : ViewStates.Gone;
                if (data.Content.ShowStopWeekOptions)
                {
                    txtStopWeek.Text = data.Content.StopWeekCycleText;
                }
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(Context, e, new Dictionary<string, string> { { "location", "Stop week" } });
            }

            try
            {
                llAmountTypeSelection.Visibility = data.Content.ShowVariableAmountOptions ? ViewStates.Visible : ViewStates.Gone;

                txtDosesInputTypeHeader.Text = data.Content.DosesInputTypeHeader;

                txtDoseHint.Text = data.Content.DosesInputTypeExplanation;

                _possibleInputTypes = data.Content.PossibleInputTypes;
                // Labels come from ToReadableString of each possible type. The current type is
                // selected by its index in the same array.
                spDosePerDay.Adapter = new ArrayAdapter<String>(Activity, Resource.Layout.text_view_header, _possibleInputTypes.Select(i => i.ToReadableString()).ToArray());
                spDosePerDay.SetSelection(Array.IndexOf(_possibleInputTypes, data.Content.DosesInputType));

            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(Context, e, new Dictionary<string, string> { { "location", "Doses type" } });
            }

            try
            {
                txtFooter.Text = data.Content.Summary;
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(Context, e, new Dictionary<string, string> { { "location", "Footer" } });
            }

            // Set only after every part has been attempted, so events fired while the widgets were
            // being filled were not forwarded.
            dataIsLoaded = true;
            _view.Visibility = ViewStates.Visible;
        }
    }
}

/*
 * Loads or creates one diary entry, shows it in a form, and either writes it back on save or
 * removes it on delete. Both save and delete finish the host activity with an OK result. OnCreate
 * settles the entry before OnCreateView fills the fields from it. The chosen date lives in
 * dateOfInput until SaveEntry copies it, along with the field values, into the entry. When the
 * "diary_editable" extra is false (it defaults to true), the fields are disabled, the delete
 * button is hidden and the save menu is left out.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.Fragments
{
    /// <summary>
    /// A diary entry (blood pressure, heart rate, cough, symptom, mood, note…): its date, title and description and, for a mood,
    /// how the user feels. Opened by <c>DiaryInputActivity</c> for a new entry of a type or an existing entry ("entry_id").
    /// </summary>
    public class TimeLineEntryInputFragment : Android.App.Fragment
    {
        /// <summary>
        /// Upper end of the mood slider, which starts at 0.
        /// </summary>
        private const int FEELING_MAX = 10;

        private TimeLineEntry entry;
        private DateTime dateOfInput;

        private EditText etDateField;
        private EditText etTitle;
        private EditText etDescription;
        private SeekBar sbFeeling;
        private TextView txtFeeling;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var entryId = Activity.Intent.GetStringExtra("entry_id");
            if (entryId != null)
            {
                entry = TimeLineEntry.Get(entryId);
            }

            // Reached when there is no id or the id finds no entry. A new entry is made with the
            // type from the extra, or Note when the extra is absent, and dated now.
            if (entry == null)
            {
                entry = new TimeLineEntry
                {
                    Type = (TimeLineEntryType)Activity.Intent.GetIntExtra("diary_entry_type", (int)TimeLineEntryType.Note),
                    DateTime = DateTime.Now
                };
            }

            // Date changes stay in this field until SaveEntry, so leaving without saving leaves
            // the entry's date unchanged.
            dateOfInput = entry.DateTime;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_timeline_entry_input, container, false);

            bool editable = Activity.Intent.GetBooleanExtra("diary_editable", true);

            etDateField = view.FindViewById<EditText>(Resource.Id.iet_date);
            etTitle = view.FindViewById<EditText>(Resource.Id.etDiaryTitle);
            etDescription = view.FindViewById<EditText>(Resource.Id.etDiaryDescription);
            sbFeeling = view.FindViewById<SeekBar>(Resource.Id.sbDiaryFeeling);
            txtFeeling = view.FindViewById<TextView>(Resource.Id.txtDiaryFeeling);
            var deleteButton = view.FindViewById<Button>(Resource.Id.btDiaryEntryDelete);

            // With no key listener the field accepts no typing. The date changes only through the
            // picker that opens on click.
            etDateField.KeyListener = null;
            etDateField.Text = dateOfInput.ToString("dd-MM-yyyy");
            etDateField.Click += (sender, args) => ShowDatePicker();

            etTitle.Text = entry.Title;
            etDescription.Text = entry.Description;

            var isMood = entry.Type == TimeLineEntryType.MOOD;
            sbFeeling.Visibility = isMood ? ViewStates.Visible : ViewStates.Gone;
            txtFeeling.Visibility = isMood ? ViewStates.Visible : ViewStates.Gone;
            sbFeeling.Max = FEELING_MAX;
            // A saved entry, which has an Id, shows its stored feeling. An unsaved one starts at
            // FEELING_MAX / 2 = 5.
            sbFeeling.Progress = entry.Id == null ? FEELING_MAX / 2 : entry.Feeling;
            txtFeeling.Text = FeelingText(sbFeeling.Progress);
            sbFeeling.ProgressChanged += (sender, args) => txtFeeling.Text = FeelingText(args.Progress);

            // Deleting needs an entry that already has an Id and a screen that is editable.
            deleteButton.Visibility = entry.Id != null && editable ? ViewStates.Visible : ViewStates.Gone;
            deleteButton.Click += (sender, args) =>
            {
                new AlertDialog.Builder(Activity)
                    .SetTitle(GetString(Resource.String.diary_deleteDiaryEntry_title))
                    .SetMessage(GetString(Resource.String.diary_deleteDiaryEntry_message))
                    .SetPositiveButton(GetString(Resource.String.yes), (a, b) => DeleteEntry())
                    .SetNegativeButton(GetString(Resource.String.no), (a, b) => { })
                    .Show();
            };

            if (!editable)
            {
                etDateField.Enabled = false;
                etTitle.Enabled = false;
                etDescription.Enabled = false;
                sbFeeling.Enabled = false;
            }

            // The save item is offered only when editing is allowed.
            SetHasOptionsMenu(editable);

            return view;
        }

        private static string FeelingText(int feeling)
        {
            return "Hoe voelt u zich: " + feeling + " van de " + FEELING_MAX;
        }

        private void ShowDatePicker()
        {
            var dialog = new DatePickerDialog(Activity, (sender, args) =>
            {
                // The picker counts months from 0, hence the +1 here and the -1 when opening it.
                // The hour and minute of the previous value are kept.
                var date = new DateTime(args.Year, args.MonthOfYear + 1, args.DayOfMonth, dateOfInput.Hour, dateOfInput.Minute, 0);
                // A future result is clamped to now. For example, with 14:30 kept and today picked
                // at 10:00, the result becomes 10:00 today.
                if (date > DateTime.Now)
                {
                    date = DateTime.Now;
                }

                dateOfInput = date;
                etDateField.Text = dateOfInput.ToString("dd-MM-yyyy");
            }, dateOfInput.Year, dateOfInput.Month - 1, dateOfInput.Day);
            dialog.Show();
        }

        private void SaveEntry()
        {
            // An entry needs a title or a description, except a mood, whose slider value is its
            // content.
            if (string.IsNullOrWhiteSpace(etTitle.Text) && string.IsNullOrWhiteSpace(etDescription.Text) && entry.Type != TimeLineEntryType.MOOD)
            {
                etTitle.Error = "Vul een titel of beschrijving in";
                return;
            }

            entry.DateTime = dateOfInput;
            entry.Title = etTitle.Text;
            entry.Description = etDescription.Text;
            // Feeling is written only for a mood, so other types keep whatever value it already
            // held.
            if (entry.Type == TimeLineEntryType.MOOD)
            {
                entry.Feeling = sbFeeling.Progress;
            }

            entry.Save();

            Activity.SetResult(Result.Ok);
            Activity.Finish();
        }

        private void DeleteEntry()
        {
            entry.Delete();
            Activity.SetResult(Result.Ok);
            Activity.Finish();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            // Clears the menu first so it holds only the items of the save menu.
            menu.Clear();
            inflater.Inflate(Resource.Menu.save_simple_attributes_menu, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.item_save)
            {
                SaveEntry();
                return true;
            }

            // Any item other than save closes the screen without saving.
            Activity.Finish();
            return base.OnOptionsItemSelected(item);
        }
    }
}

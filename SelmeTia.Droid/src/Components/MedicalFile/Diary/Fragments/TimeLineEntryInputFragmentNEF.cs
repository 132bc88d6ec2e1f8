/*
 * Lets the user create or edit one NEF attack diary entry: pick a date, add, edit or remove
 * attacks, then save or delete. OnCreate loads an existing entry when the activity's intent
 * carries an entry id, and OnCreateView builds a blank entry otherwise. Attacks live in
 * entry.NEF_Attacks, which is shared by reference with the list adapter and changed through
 * HandlerNEFAttackDialog callbacks. Saving writes the entry and its attacks. If another NEF attack
 * entry has the exact same date, the attacks are then merged into it before the activity finishes
 * with an OK result.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.More.Modules.NEF;
using SelmeTia.Droid.Components.MedicalFile.Dialogs;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.PersonalInfo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.Fragments
{
    public class TimeLineEntryInputFragmentNEF : Android.App.Fragment, DatePickerDialog.IOnDateSetListener, View.IOnTouchListener
    {
        EditText etDateField;
        DateTime dateOfInput;
        /// <summary>
        /// Set only when an existing entry is edited, and used only in the merge log line.
        /// </summary>
        DateTime originalDate;
        TextView tvAddAttack;
        TimeLineEntryNEF_Attack NEFAttackEntry;
        /// <summary>
        /// True when OnCreateView had to build a blank entry; it decides whether a date clash is
        /// merged silently or after asking.
        /// </summary>
        Boolean newEntry;
        View view;
        Button deleteButton;
        TimeLineEntry entry;
        Android.Support.V7.Widget.RecyclerView RecyclerView;
        NEFAttackInputFragmentAdapter Adapter;

        string entryID;
        PersonalInfo PersonalInfo;

        List<TimeLineEntry> existingEntries = null;

        /// <summary>
        /// Becomes true once the user picks a date; only then does SaveEntry copy dateOfInput onto
        /// the entry.
        /// </summary>
        private bool dateSet;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            PersonalInfo = PersonalInfo.Instance;

            entryID = Activity.Intent.GetStringExtra("entry_id");
            existingEntries = null;
            // Skipped when entry is already set, so a view recreated on the same fragment keeps
            // its in-memory edits. If the lookup throws a NullReferenceException, it is reported
            // and entry stays null, so the screen falls back to a new entry.
            if (entryID != null && entry == null)
            {
                try
                {
                    entry = TimeLineEntry.Get(entryID);
                }
                catch (NullReferenceException e)
                {
                    // error handling
                    SelmeTia.Droid.Helpers.CrashReporting.Instance.Report(Activity, e);
                }
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.TimeLineEntryInputFragmentNEF, container, false);

            bool editable = Activity.Intent.GetBooleanExtra("diary_editable", true);
            int entryType = Activity.Intent.GetIntExtra("diary_entry_type", 0);

            etDateField = view.FindViewById<EditText>(Resource.Id.iet_date);
            tvAddAttack = view.FindViewById<TextView>(Resource.Id.tvAddAttack);

            view.FindViewById<TextView>(Resource.Id.tvAddAttack).Click += delegate
            {
                FragmentTransaction ft = Activity.FragmentManager.BeginTransaction();
                new HandlerNEFAttackDialog(new HandlerNEFAttackDialog.AddAttack(NEFAttackReturnCallback), new HandlerNEFAttackDialog.DeleteAttack(OnItemLongClick)).Show(ft, "dialog");
            };

            // Without a key listener the field cannot be typed into; the date comes only from the
            // picker opened on focus or click.
            etDateField.KeyListener = null;
            etDateField.FocusChange += delegate
            {
                if (etDateField.HasFocus)
                {
                    DatePickerDialogFragment frag = new DatePickerDialogFragment(Activity, dateOfInput, this, true);
                    frag.SetTargetFragment(this, 0);
                    frag.Show(base.FragmentManager, null);
                }
            };

            etDateField.Click += delegate
            {
                DatePickerDialogFragment frag = new DatePickerDialogFragment(Activity, dateOfInput, this, true);
                frag.SetTargetFragment(this, 0);
                frag.Show(base.FragmentManager, null);
            };

            // Today's local year, month and day are labelled UTC without conversion. OnDateSet
            // stores dates the same way, so ExistingEntries can match them by exact equality.
            dateOfInput = DateTime.SpecifyKind(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day), DateTimeKind.Utc);
            RecyclerView = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.rvAttacks);

            RecyclerView.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(Activity));

            if (entry == null)
            {
                entry = new TimeLineEntry();
                entry.Type = TimeLineEntryType.NEF_ATTACK;
                entry.NEF_Attacks = new List<TimeLineEntryNEF_Attack>();
                entry.DateTime = dateOfInput;

                newEntry = true;

                etDateField.Text = dateOfInput.ToString("dd-MM-yyyy");
            }
            else
            {
                entry.LoadChildren();

                originalDate = entry.DateTime;
                dateOfInput = entry.DateTime;
                etDateField.Text = entry.DateTime.ToString("dd-MM-yyyy");

                Button deleteButton = view.FindViewById<Button>(Resource.Id.btDiaryEntryNEFDelete);

                if (editable)
                {
                    deleteButton.Visibility = ViewStates.Visible;
                }

                // The delete button is made visible only for editable entries, and the entry is
                // removed only after the user confirms.
                deleteButton.Click += delegate
                {
                    new Android.App.AlertDialog.Builder(Activity)
                        .SetTitle(GetString(Resource.String.diary_deleteDiaryEntry_title))
                        .SetMessage(GetString(Resource.String.diary_deleteDiaryEntry_message))
                        .SetPositiveButton(GetString(Resource.String.yes), (a, b) =>
                        {
                            DeleteDiaryEntry();
                        })
                        .SetNegativeButton(GetString(Resource.String.no), (a, b) =>
                        {
                        })
                        .Show();
                };
            }

            // The adapter gets the entry's own list, so changes to entry.NEF_Attacks appear once
            // the adapter is told to refresh.
            Adapter = new NEFAttackInputFragmentAdapter(entry.NEF_Attacks);
            RecyclerView.SetAdapter(Adapter);

            Adapter.OnItemClick = OnItemClick;
            Adapter.OnItemLongClick = OnItemLongClick;

            SetHasOptionsMenu(true);


            // Read-only mode hides the date field and the add link, but the attacks are still
            // listed.
            if (!editable)
            {
                etDateField.Visibility = ViewStates.Gone;
                tvAddAttack.Visibility = ViewStates.Gone;
            }


            return view;
        }

        private void OnItemClick(TimeLineEntryNEF_Attack attack)
        {
            FragmentTransaction ft = Activity.FragmentManager.BeginTransaction();
            new HandlerNEFAttackDialog(new HandlerNEFAttackDialog.AddAttack(NEFAttackReturnCallback), new HandlerNEFAttackDialog.DeleteAttack(OnItemLongClick), attack).Show(ft, "dialog");
        }

        /// <summary>
        /// Also passed to HandlerNEFAttackDialog as its delete action, so removing an attack from
        /// the edit dialog asks for the same confirmation.
        /// </summary>
        private void OnItemLongClick(TimeLineEntryNEF_Attack attack)
        {
            Android.Support.V7.App.AlertDialog.Builder alertDialogBuilder = new Android.Support.V7.App.AlertDialog.Builder(Activity);

            alertDialogBuilder.SetTitle(GetString(Resource.String.remove_item_dialog_title));
            alertDialogBuilder.SetMessage(GetString(Resource.String.remove_item_dialog_msg));
            alertDialogBuilder.SetCancelable(true);
            alertDialogBuilder.SetPositiveButton(Resource.String.yes, (a, b) =>
            {
                RemoveNEFAttackFromList(attack);
            });
            alertDialogBuilder.SetNegativeButton(Activity.GetString(Resource.String.no), (a, b) =>
            {
            });
            alertDialogBuilder.Create().Show();
        }

        /// <summary>
        /// Drops the attack from the in-memory list and deletes it from storage at once, not at
        /// save time, then hands the shorter list to the adapter.
        /// </summary>
        private void RemoveNEFAttackFromList(TimeLineEntryNEF_Attack attack)
        {
            if (entry.NEF_Attacks != null)
            {
                entry.NEF_Attacks.Remove(attack);
            }
            attack.Delete();
            Adapter.SetAttacks(entry.NEF_Attacks);
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            // Returning false leaves the event unconsumed while letting the parent intercept
            // touches again.
            v.Parent.RequestDisallowInterceptTouchEvent(false);
            return false;
        }

        public void StretchListViewToChildren(ListView lv)
        {
            // Only lists backed by SimpleAttributeAdapter are resized; any other list is left
            // alone.
            if (!(lv.Adapter is Adapters.SimpleAttributeAdapter))
                return;

            // Rows are measured with an unspecified height so each reports its natural height. The
            // list's height becomes the sum of the rows plus its top and bottom padding: padding
            // 8+8 and three rows of 40 give 136.
            int heightSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            int totalHeight = lv.PaddingTop + lv.PaddingBottom;
            int widthSpec;

            for (int i = 0; i < lv.Count; i++)
            {
                View item = lv.Adapter.GetView(i, null, lv);
                widthSpec = View.MeasureSpec.MakeMeasureSpec(item.Width, MeasureSpecMode.AtMost);
                if (item.GetType() == typeof(ViewGroup))
                {
                    item.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                }
                item.Measure(widthSpec, heightSpec);

                totalHeight += item.MeasuredHeight;
                Logger.Log("Hoogte item: " + item.MeasuredHeight.ToString());
            }

            lv.LayoutParameters.Height = totalHeight;
            lv.RequestLayout();
        }

        public void NEFAttackReturnCallback(TimeLineEntryNEF_Attack attack, Boolean isNew)
        {
            // A new attack is appended to the shared list; an edited one was changed in place, so
            // only a redraw is needed.
            if (isNew == true)
            {
                entry.NEF_Attacks.Add(attack);
                Adapter.SetAttacks(entry.NEF_Attacks);
            }
            else
            {
                Adapter.NotifyDataSetChanged();
            }
        }

        public void SaveEntry()
        {
            if (entry == null)
            {
                entry = new TimeLineEntry();
                entry.Type = TimeLineEntryType.NEF_ATTACK;

                entry.DateTime = dateOfInput;

                Logger.Log("entryID after creation: " + entry.Id);
            }

            // Without a picked date, an existing entry keeps its stored date and a new entry keeps
            // the date set in OnCreateView.
            if (dateSet)
            {
                entry.DateTime = dateOfInput;
            }
            // The entry is saved first so each attack can be linked to it and saved before any
            // merge moves them.
            entry.Save();

            foreach (TimeLineEntryNEF_Attack attack in entry.NEF_Attacks)
            {
                attack.TimeLineEntry = entry;
                attack.Save();
            }

            // A date clash is merged silently for a new entry. For an edited entry,
            // NEFAttackMergeRequestDialog asks first and passes its answer to
            // MergeExistingEntriesOnDate.
            if (ExistingEntries())
            {
                if (!newEntry)
                {
                    ShowMergeRequestDialog();
                }
                else
                {
                    MergeExistingEntriesOnDate(true);
                }
            }
            else
            {
                SaveDiaryEntry();
            }
        }

        public void ShowMergeRequestDialog()
        {
            FragmentTransaction ft = Activity.FragmentManager.BeginTransaction();
            new NEFAttackMergeRequestDialog(MergeExistingEntriesOnDate).Show(ft, "dialog");
        }

        public Boolean ExistingEntries()
        {
            // Matches other NEF attack entries by exact DateTime equality, excluding this entry,
            // and keeps them for the merge step.
            existingEntries = TimeLineEntry.Where(e => e.DateTime == entry.DateTime && e.Id != entry.Id && (int)e.Type == (int)TimeLineEntryType.NEF_ATTACK).ToList();

            return (existingEntries.Count > 0);
        }

        public void MergeExistingEntriesOnDate(bool merge)
        {
            if (merge)
            {
                Logger.Log("merge attacks with date: " + originalDate.ToString());
                // Only the first match receives the attacks; each is relinked to it and saved,
                // then this entry is deleted. When merge is false the entry stays as saved, and
                // the activity finishes with OK either way.
                TimeLineEntry mergeWithExistingEntry = existingEntries[0];
                mergeWithExistingEntry.LoadChildren();
                var data = mergeWithExistingEntry.NEF_Attacks;
                foreach (TimeLineEntryNEF_Attack attack in entry.NEF_Attacks)
                {
                    data.Add(attack);
                    attack.TimeLineEntry = mergeWithExistingEntry;

                    attack.Save();
                }
                mergeWithExistingEntry.NEF_Attacks = data;
                mergeWithExistingEntry.Save();
                entry.Delete();
            }
            SaveDiaryEntry();
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // monthOfYear is zero-based, so 0 becomes month 1; a pick after today is clamped to
            // today.
            DateTime date = new DateTime(year, monthOfYear + 1, dayOfMonth, 0, 0, 0);

            if (date > DateTime.Today)
            {
                date = DateTime.Today;
            }
            date = DateTime.SpecifyKind(date, DateTimeKind.Utc);

            etDateField.Text = date.ToString("dd-MM-yyyy");
            dateOfInput = date;

            dateSet = true;
        }

        public void SaveDiaryEntry()
        {
            // Reports Result.Ok to the starting activity and closes the screen.
            Activity.SetResult(Result.Ok);
            Activity.Finish();
        }

        /// <summary>
        /// Verwijderd de huidige entry.
        /// </summary>
        public void DeleteDiaryEntry()
        {
            // Deletes the entry and closes the screen without setting a result.
            entry.Delete();
            Activity.Finish();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            // Cleared first so the menu shows only this fragment's save items.
            menu.Clear();
            inflater.Inflate(Resource.Menu.save_simple_attributes_menu, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Logger.Log(Resources.GetResourceName(item.ItemId));
            if (item.ItemId == Resource.Id.item_save)
            {
                SaveEntry();
                return true;
            }

            // Any item other than save closes the screen without saving before the base handler
            // runs.
            Activity.Finish();

            return base.OnOptionsItemSelected(item);
        }
    }
}

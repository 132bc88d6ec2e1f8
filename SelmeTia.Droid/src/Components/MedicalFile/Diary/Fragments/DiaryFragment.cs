/*
 * Shows the diary entries in a RecyclerView as one flat list that mixes month-name strings and
 * entries, and starts the input screens for new entries. The list is built only once the view
 * exists and the database is connected. Each later Reload hands a fresh list to the same adapter.
 * Connecting and disconnecting the database turns the parent's add button on and off. Any activity
 * started from the type dialog triggers a reload when it returns.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.MedicalFile.Diary.Activities;
using SelmeTia.Droid.Components.MedicalFile.Diary.Adapters;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.Fragments
{
    /// <summary>
    /// The diary tab of the profile: the diary entries, newest first, under the month they belong to. The add button of the
    /// profile opens <see cref="ShowTypeSelectorDialog"/>; a tap on an entry opens it.
    /// </summary>
    public class DiaryFragment : DataFragment
    {
        /// <summary>
        /// The screen holding the diary tab, which shows its add button when the diary can take entries.
        /// </summary>
        public interface TabListener
        {
            /// <summary>
            /// Called with true when the database connects and with false when it disconnects. The
            /// parent only receives it if it implements this interface.
            /// </summary>
            void SetShowFabDiary(bool showFab);
        }

        /// <summary>
        /// Request code used for every input screen that OpenInput starts.
        /// </summary>
        public const int REQUEST_UPDATE_DIARY = 4;

        /// <summary>
        /// Month headers are formatted in this culture, so they carry Dutch month names.
        /// </summary>
        private static readonly CultureInfo Dutch = new CultureInfo("nl-NL");

        private RecyclerView recyclerView;
        private TextView txtEmpty;
        private DiaryAdapter adapter;

        /// <summary>
        /// One choice in the add dialog. Either EntryType is set, for a diary entry form, or
        /// MediaType is set, for a photo or sound input. The other stays null.
        /// </summary>
        private struct InputType
        {
            public string Title;
            public TimeLineEntryType? EntryType;
            public string MediaType;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_recycler, container, false);

            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            // A new view brings a new RecyclerView, so the old adapter is dropped here. Reload
            // then creates a new one and attaches it.
            adapter = null;
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            txtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmpty);
            txtEmpty.Text = "U heeft nog niets in uw dagboek geschreven. Voeg een notitie toe met de plusknop.";

            return view;
        }

        protected override void OnDatabaseConnected()
        {
            (ParentFragment as TabListener)?.SetShowFabDiary(true);
            // The entries can only be read while the database is connected, so this is where the
            // list is first filled.
            Reload();
        }

        protected override void OnDatabaseDisconnected()
        {
            (ParentFragment as TabListener)?.SetShowFabDiary(false);
        }

        /// <summary>
        /// The entries, newest first, each month preceded by its name.
        /// </summary>
        private IList<object> DiaryItems()
        {
            var items = new List<object>();
            string lastMonth = null;

            // Sorting newest first keeps each month's entries together, so comparing each month
            // with the previous one is enough to place one header per month.
            foreach (var entry in TimeLineEntry.GetAll().OrderByDescending(e => e.DateTime))
            {
                // Month and year together form the key. Two entries from one month and one from
                // the month before give header, entry, entry, header, entry. The same month in
                // another year gets its own header.
                var month = entry.DateTime.ToString("MMMM yyyy", Dutch);
                if (month != lastMonth)
                {
                    items.Add(month);
                    lastMonth = month;
                }
                items.Add(entry);
            }

            return items;
        }

        public void Reload()
        {
            // Before OnCreateView, or while the database is disconnected, there is nothing to
            // fill. OnDatabaseConnected calls back here later.
            if (recyclerView == null || !IsDatabaseConnected)
                return;

            var items = DiaryItems();
            if (adapter == null)
            {
                adapter = new DiaryAdapter(this, items);
                recyclerView.SetAdapter(adapter);
            }
            else
            {
                adapter.renewDatabase(items);
            }

            // An empty list has no headers either, and the empty text takes the list's place.
            txtEmpty.Visibility = items.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            recyclerView.Visibility = items.Count == 0 ? ViewStates.Gone : ViewStates.Visible;
        }

        private List<InputType> InputTypes()
        {
            var types = new List<InputType>
            {
                new InputType { Title = GetString(Resource.String.diary_mood), EntryType = TimeLineEntryType.MOOD },
                new InputType { Title = GetString(Resource.String.diary_bloodpressure), EntryType = TimeLineEntryType.BLOODPRESSURE },
                new InputType { Title = GetString(Resource.String.diary_heartrate), EntryType = TimeLineEntryType.HEARTRATE },
                new InputType { Title = GetString(Resource.String.diary_cough), EntryType = TimeLineEntryType.COUGH },
                new InputType { Title = GetString(Resource.String.diary_symptom), EntryType = TimeLineEntryType.SYMPTOM },
                new InputType { Title = "Foto", MediaType = DiaryEntryMediaInputActivity.DIARY_MEDIA_IMAGES },
                new InputType { Title = "Geluidsopname", MediaType = DiaryEntryMediaInputActivity.DIARY_MEDIA_AUDIO }
            };

            // The NEF choice is appended last and only when the module is on, so the positions of
            // the other choices stay the same.
            if (ContentModule.IsNEFModuleOn)
            {
                types.Add(new InputType { Title = "Epilepsieaanval", EntryType = TimeLineEntryType.NEF_ATTACK });
            }

            return types;
        }

        /// <summary>
        /// Asks what to add to the diary and opens the input for it.
        /// </summary>
        public void ShowTypeSelectorDialog()
        {
            var types = InputTypes();

            new Android.Support.V7.App.AlertDialog.Builder(Context)
                .SetTitle("Wat wilt u toevoegen?")
                .SetItems(types.Select(t => t.Title).ToArray(), (sender, args) => OpenInput(types[args.Which]))
                .SetNegativeButton(Android.Resource.String.Cancel, (sender, args) => { })
                .Show();
        }

        private void OpenInput(InputType type)
        {
            Intent intent;
            // Media choices go to the media input. Every other choice carries an EntryType, so the
            // .Value below does not fail for them.
            if (type.MediaType != null)
            {
                intent = new Intent(Activity, typeof(DiaryEntryMediaInputActivity));
                intent.PutExtra(DiaryEntryMediaInputActivity.DIARY_MEDIA_TYPE, type.MediaType);
            }
            else
            {
                intent = new Intent(Activity, typeof(DiaryInputActivity));
                intent.PutExtra(DiaryInputActivity.ENTRY_TYPE, (int)type.EntryType.Value);
                // Only the NEF attack type gets its own form fragment. The input activity receives
                // that fragment's class name.
                intent.PutExtra(DiaryInputActivity.FRAGMENT_TYPE, type.EntryType == TimeLineEntryType.NEF_ATTACK
                    ? typeof(TimeLineEntryInputFragmentNEF).FullName
                    : typeof(TimeLineEntryInputFragment).FullName);
            }

            StartActivityForResult(intent, REQUEST_UPDATE_DIARY);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Reloads whatever the request code or result, so a save or delete made in the input
            // screen shows on return.
            Reload();
        }
    }
}

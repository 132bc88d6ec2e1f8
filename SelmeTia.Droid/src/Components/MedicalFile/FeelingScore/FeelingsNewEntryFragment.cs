/*
 * Lets the user score each feeling type in one step. SetFeelings builds one blank
 * FeelingScoreEntry per type and shows them in a list. It runs when the view is created and again
 * when the DataFragment base reports a database connection. The save menu item takes the entries
 * back from the adapter, stores each with the current UTC time, and closes the activity. When no
 * types exist, tapping the empty text opens the type overview with its new-type dialog.
 */
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.MedicalFile.FeelingScore.Adapters;
using SelmeTia.Models.UserDB.FeelingScore;

namespace SelmeTia.Droid.Components.MedicalFile.FeelingScore
{
    public class FeelingsNewEntryFragment : DataFragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        private FeelingScoreEntryAdapter _Adapter;
        /// <summary>
        /// Request code passed to StartActivityForResult when the type overview is opened.
        /// </summary>
        const int REQUEST_EDIT_ENTRIES = 0x00;

        RecyclerView RecyclerView;
        TextView TxtEmpty;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_recycler, container, false);

            RecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);

            TxtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmpty);
            TxtEmpty.SetText(Resource.String.empty_no_types);
            // The empty text only shows when there are no types. It doubles as a shortcut that
            // opens FeelingScoreEntriesOverviewActivity with KEY_SHOW_NEW set to true, which makes
            // that screen open its add-type dialog at once.
            TxtEmpty.Click += (sender, args) =>
            {
                Intent intent = new Intent(Activity, typeof(FeelingScoreEntriesOverviewActivity));
                intent.PutExtra(FeelingScoreEntriesOverviewActivity.KEY_SHOW_NEW, true);
                StartActivityForResult(intent, REQUEST_EDIT_ENTRIES);
            };

            SetFeelings();

            HasOptionsMenu = true;

            return view;
        }

        /// <summary>
        /// SetFeelings also runs in OnCreateView, so it can run twice. The second call reuses the
        /// existing adapter through SetEntries.
        /// </summary>
        protected override void OnDatabaseConnected()
        {
            SetFeelings();
        }

        private void SetFeelings()
        {
            var types = FeelingScoreType.GetAllOrdered();

            List<FeelingScoreEntry> data = new List<FeelingScoreEntry>();

            foreach (var type in types)
            {
                FeelingScoreEntry entry = new FeelingScoreEntry();
                entry.Type = type;
                // Every row starts with Amount -1 before the user sets a score.
                entry.Amount = -1;
                data.Add(entry);
            }

            // On the first call the layout manager and _Adapter are created. Later calls only
            // replace the adapter's entries, so _Adapter stays the same instance that the save
            // handler reads.
            if (RecyclerView.GetAdapter() == null)
            {
                Android.Support.V7.Widget.LinearLayoutManager linearLayoutManager = new Android.Support.V7.Widget.LinearLayoutManager(Activity);
                RecyclerView.SetLayoutManager(linearLayoutManager);

                _Adapter = new FeelingScoreEntryAdapter(data);
                RecyclerView.SetAdapter(_Adapter);
            }
            else
            {
                (RecyclerView.GetAdapter() as FeelingScoreEntryAdapter).SetEntries(data);
            }

            // Visibility is based on the number of types just built, not on any stored scores.
            TxtEmpty.Visibility = (data.Count == 0 ? ViewStates.Visible : ViewStates.Gone);
            RecyclerView.Visibility = (data.Count == 0 ? ViewStates.Gone : ViewStates.Visible);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.fragment_feeling_entries, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_save)
            {
                // GetEntries(true) decides which rows come back for saving. Only those are stored.
                var entries = _Adapter.GetEntries(true);

                foreach (var entry in entries)
                {
                    // TypeId is copied from the attached Type object before Save, so the stored
                    // row points at its type.
                    entry.TypeId = entry.Type.Id;
                    // Each entry gets the current UTC time as it is saved in this loop.
                    entry.Date = System.DateTime.UtcNow;
                    entry.Save();
                    // The type's Entries child is loaded, then the saved entry is appended, so
                    // that in-memory list includes the new score.
                    entry.Type.LoadChild(FeelingScoreTypeTable.Child.Entries);
                    entry.Type.Entries.Add(entry);
                }

                // Saving finishes the hosting activity right after the loop.
                Activity.Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);

        }
    }
}

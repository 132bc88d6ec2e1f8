/*
 * Lists every recorded score for one feeling type, newest first. The type id comes from the
 * fragment arguments that FeelingScoreEntrieDetailActivity fills from its intent. If there are no
 * entries, an empty-state text is shown instead of the list.
 */
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.MedicalFile.FeelingScore.Adapters;
using SelmeTia.Models.UserDB.FeelingScore;

namespace SelmeTia.Droid.Components.MedicalFile.FeelingScore
{
    public class FeelingScoreEntrieDetailFragment : Android.App.Fragment
    {
        FeelingDetailRecyclerViewAdapter _Adapter;

        TextView TxtEmpty;
        RecyclerView RecyclerView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_recycler, container, false);

            // The hosting activity finishes before adding this fragment when its intent lacks
            // KEY_ENTRY_TYPE, so Arguments is set whenever this runs. The type's Entries child is
            // loaded before Entries is read.
            FeelingScoreType type = FeelingScoreType.Get(Arguments.GetString(FeelingScoreEntrieDetailActivity.KEY_ENTRY_TYPE));
            type.LoadChild(FeelingScoreTypeTable.Child.Entries);
            RecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);

            TxtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmpty);
            TxtEmpty.SetText(Resource.String.empty_no_data);

            Android.Support.V7.Widget.LinearLayoutManager linearLayoutManager = new Android.Support.V7.Widget.LinearLayoutManager(Activity);
            RecyclerView.SetLayoutManager(linearLayoutManager);

            List<FeelingScoreEntry> entries = type.Entries;
            // The lambda's parameters are swapped, so the later date comes first. For entries on
            // Monday and Wednesday, Wednesday is listed on top.
            entries.Sort((e2, e1) => e1.Date.CompareTo(e2.Date));

            // SetVisiblityEmptyView is handed to the adapter as a callback, alongside the sorted
            // list.
            _Adapter = new FeelingDetailRecyclerViewAdapter(Activity, entries, SetVisiblityEmptyView);

            RecyclerView.SetAdapter(_Adapter);

            SetVisiblityEmptyView();

            HasOptionsMenu = true;

            return view;
        }

        /// <summary>
        /// Shows exactly one of the empty text and the list, based on the adapter's current
        /// ItemCount. It needs _Adapter and both views to be set first.
        /// </summary>
        void SetVisiblityEmptyView()
        {
            TxtEmpty.Visibility = (_Adapter.ItemCount == 0 ? ViewStates.Visible : ViewStates.Gone);
            RecyclerView.Visibility = (_Adapter.ItemCount == 0 ? ViewStates.Gone : ViewStates.Visible);
        }
    }
}

/*
 * Lists all feeling types in their stored order and lets the user reorder them by dragging. An
 * ItemTouchHelper built from SimpleItemTouchHelperCallback wraps the adapter. The adapter gets
 * this fragment as its OnStartDragListener, and OnStartDrag hands the drag to the helper. Tapping
 * a type opens its entry history. The add menu item, or a true KEY_SHOW_NEW argument, opens a
 * dialog that saves a new type at the end of the order.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Components.MedicalFile.FeelingScore.Adapters;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB.FeelingScore;

namespace SelmeTia.Droid.Components.MedicalFile.FeelingScore
{
    public class FeelingScoreEntriesOverviewFragment : Fragment, OnStartDragListener
    {
        FeelingScoreEntriesOverviewAdapter _Adapter;
        ItemTouchHelper touchHelper;
        TextView TxtEmpty;
        RecyclerView RecyclerView;
        /// <summary>
        /// Kept from OnCreateView so ShowNewTypeDialog can inflate the dialog layout later.
        /// </summary>
        LayoutInflater _inflater;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_recycler, container, false);

            RecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);

            TxtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmpty);
            TxtEmpty.SetText(Resource.String.empty_no_feelings);

            Android.Support.V7.Widget.LinearLayoutManager linearLayoutManager = new Android.Support.V7.Widget.LinearLayoutManager(Activity);

            _inflater = inflater;
            RecyclerView.SetLayoutManager(linearLayoutManager);

            var data = FeelingScoreType.GetAllOrdered();
            // The adapter receives OnClick for taps, this fragment as the drag listener, and
            // SetVisiblityEmptyView as a callback.
            _Adapter = new FeelingScoreEntriesOverviewAdapter(Activity, data.ToList(), OnClick, this, SetVisiblityEmptyView);
            RecyclerView.SetAdapter(_Adapter);

            // The callback wraps the adapter, and attaching the helper to the RecyclerView makes
            // it handle the drag gestures.
            ItemTouchHelper.Callback callback = new SimpleItemTouchHelperCallback(_Adapter);
            touchHelper = new ItemTouchHelper(callback);
            touchHelper.AttachToRecyclerView(RecyclerView);


            SetVisiblityEmptyView();

            // All three checks are needed: Arguments is null when the activity got no extra, and
            // the key may be present but false.
            if (Arguments != null && Arguments.ContainsKey(FeelingScoreEntriesOverviewActivity.KEY_SHOW_NEW) && Arguments.GetBoolean(FeelingScoreEntriesOverviewActivity.KEY_SHOW_NEW, false))
            {
                ShowNewTypeDialog();
            }

            HasOptionsMenu = true;

            return view;
        }

        void SetVisiblityEmptyView()
        {
            TxtEmpty.Visibility = (_Adapter.ItemCount == 0 ? ViewStates.Visible : ViewStates.Gone);
            RecyclerView.Visibility = (_Adapter.ItemCount == 0 ? ViewStates.Gone : ViewStates.Visible);
        }

        /// <summary>
        /// type.Id is sent as an extra, and the detail fragment reads it back with GetString.
        /// </summary>
        void OnClick(FeelingScoreType type)
        {
            Intent intent = new Intent(Activity, typeof(FeelingScoreEntrieDetailActivity));
            intent.PutExtra(FeelingScoreEntrieDetailActivity.KEY_ENTRY_TYPE, type.Id);
            StartActivity(intent);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.fragment_feelings, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_add)
            {
                ShowNewTypeDialog();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }


        /// <summary>
        /// etText starts as a throwaway EditText. The positive-button lambda captures the variable,
        /// not its value, so reassigning it after Show makes the lambda read the text typed into
        /// the dialog's own field.
        /// </summary>
        public void ShowNewTypeDialog()
        {
            EditText etText = new EditText(Activity);

            var dialog = new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.feelings_new_type_add)
                .SetView(_inflater.Inflate(Resource.Layout.dialog_add_textfield, null, false))
                .SetPositiveButton(Resource.String.add, (sender, args) =>
                {
                    FeelingScoreType newType = new FeelingScoreType(etText.Text);

                    // The current count becomes the new type's position, which places it last.
                    // With three types, the new one gets 3.
                    newType.OrderInTable = _Adapter.GetTypes().Count;
                    newType.Save();

                    // Runs after Save, so the stored order includes the new row.
                    FeelingScoreType.SetOrderToIntegers();

                    // The list can go from zero items to one here, so the empty view is refreshed
                    // after the adapter gets the type.
                    _Adapter.AddType(newType);

                    SetVisiblityEmptyView();

                })
                .SetNegativeButton(Resource.String.cancel, (sender, args) =>
                {

                })
                .Create();
            dialog.Show();
            // The inflated layout's views can be found through the dialog only once it is shown,
            // so the field and its hint are looked up after Show.
            etText = dialog.FindViewById<EditText>(Resource.Id.editText);
            TextInputLayout textInputLayout = dialog.FindViewById<TextInputLayout>(Resource.Id.textInputLayout);
            textInputLayout.Hint = GetString(Resource.String.feeling_round);
        }

        /// <summary>
        /// Called through the OnStartDragListener given to the adapter. It starts a drag on the
        /// touched row.
        /// </summary>
        public void OnStartDrag(RecyclerView.ViewHolder viewHolder)
        {
            touchHelper.StartDrag(viewHolder);
        }
    }
}

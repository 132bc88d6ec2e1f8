/*
 * Lists a user product's prescriptions in a recycler view under a title, with a button that asks
 * the hosting activity to open the schedule editor. The fragment starts collapsed. The host makes
 * it visible by calling SetSectionData, where null data shows a progress indicator, or collapses
 * it again with Hide.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Components.Medicine.Adapters;
using SelmeTia.ViewModels;
using Android.Content;
using SelmeTia.Models.UserDB.Schedule;
using Android.Support.V4.App;
using Android.Support.V7.Widget;

namespace SelmeTia.Droid.Components.Medicine.Detail
{
    public class PrescriptionsFragment : Android.Support.V4.App.Fragment, ISectionFragment<ILocalPrescription[]>, IHideable
    {
        private View pbMoments;
        private View txtNoMoments;
        private TextView txtTitle;
        private PrescriptionsAdapter PrescriptionsAdapter;
        private IFragmentInterface fragmentInterface;
        private string userProductId;

        public interface IFragmentInterface
        {
            void ChangeMomentsClicked();
        }

        /// <summary>
        /// The id is stored in the arguments bundle so it is still there when the framework
        /// recreates the fragment; OnCreateView reads it back.
        /// </summary>
        public static PrescriptionsFragment NewInstance(string userProductId)
        {
            var fragment = new PrescriptionsFragment {
                Arguments = new Bundle(),
            };
            fragment.Arguments.PutString("KeyUserProductId", userProductId);
            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_momentselector, container, false);
            userProductId = Arguments.GetString("KeyUserProductId");
            txtTitle = view.FindViewById<TextView>(Resource.Id.title);
            pbMoments = view.FindViewById(Resource.Id.pbMoments);
            txtNoMoments = view.FindViewById(Resource.Id.txtNoMoments);
            Button btnChangeMoments = view.FindViewById<Button>(Resource.Id.btnChangeMoments);
            btnChangeMoments.Text = "Nieuwe toevoegen";
            btnChangeMoments.Click += (object sender, EventArgs args) =>
            {
                fragmentInterface?.ChangeMomentsClicked();
            };

            RecyclerView recyclerView = view.FindViewById<RecyclerView>(Resource.Id.rvChips);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            PrescriptionsAdapter = new PrescriptionsAdapter();
            recyclerView.SetAdapter(PrescriptionsAdapter);

            // Starts collapsed so nothing is shown before SetSectionData delivers data.
            view.Visibility = ViewStates.Gone;

            return view;
        }

        public override void OnAttach(Context context)
        {
            // Null when the host does not implement IFragmentInterface, in which case the button
            // does nothing.
            fragmentInterface = context as IFragmentInterface;
            base.OnAttach(context);
        }

        /// <summary>
        /// Requires OnCreateView to have run, since it writes to View and the cached child views.
        /// </summary>
        public void SetSectionData(Section<ILocalPrescription[]> sectionData)
        {
            View.Visibility = ViewStates.Visible;

            if (sectionData == null)
            {
                pbMoments.Visibility = ViewStates.Visible;
                return;
            }
            txtTitle.Text = sectionData.Title;
            PrescriptionsAdapter.SetData(sectionData.Content);

            // An empty array shows the no-moments message: 0 prescriptions shows the message, 3
            // shows only the list.
            txtNoMoments.Visibility = sectionData.Content.Length == 0 ? ViewStates.Visible : ViewStates.Gone;
            pbMoments.Visibility = ViewStates.Gone;
        }

        public void Hide()
        {
            View.Visibility = ViewStates.Gone;
        }
    }
}

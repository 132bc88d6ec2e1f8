using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using SelmeTia.Droid.Components.Dashboard;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Generic.Fragments;
using SupportFragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.Intake.Fragments
{
    /// <summary>
    /// The home tab of the main screen: the timeline of dashboard cards (DashboardFragment).
    /// </summary>
    public class HomeFragment : MedTabbedFragment
    {
        /// <summary>
        /// The only page index, since NrOfPages is 1. Timeline looks up its fragment under this id.
        /// </summary>
        public const int TIMELINE_TAB_ID = 0;

        /// <summary>
        /// This is null until the page fragment is registered, so callers use ?. and do nothing
        /// before then.
        /// </summary>
        private DashboardFragment Timeline => RegisteredFragment(TIMELINE_TAB_ID) as DashboardFragment;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_home, container, false);

            var parentActivity = (AppCompatActivity)Activity;
            // The toolbar must become the support action bar before SupportActionBar is used
            // below.
            parentActivity.SetSupportActionBar(view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar));
            // The Up button is shown only when this fragment is hosted outside SelmeTiaActivity.
            if (!(Activity is SelmeTiaActivity))
            {
                parentActivity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                parentActivity.SupportActionBar.SetHomeButtonEnabled(true);
            }
            parentActivity.SupportActionBar.SetTitle(Resource.String.nav_home);

            InitTabs(view);

            return view;
        }

        public override int NrOfPages => 1;

        public override SupportFragment CreateNewFragment(int page)
        {
            return new DashboardFragment();
        }

        public override string GetTitle(int page)
        {
            return GetString(Resource.String.DashboardTitle);
        }

        /// <summary>
        /// Shows the newest card of the timeline.
        /// </summary>
        public void ScrollTimelineToTop()
        {
            Timeline?.ScrollToPosition(0, true);
        }

        /// <summary>
        /// Shows the card of the (push) message; waits for the database when it is not connected yet.
        /// </summary>
        public void ScrollTimelineToMessgae(string messageGuid)
        {
            // A null or empty guid gives nothing to look up, so the call is ignored.
            if (string.IsNullOrEmpty(messageGuid))
            {
                return;
            }

            Timeline?.ScrollToMessage(messageGuid);
        }
    }
}

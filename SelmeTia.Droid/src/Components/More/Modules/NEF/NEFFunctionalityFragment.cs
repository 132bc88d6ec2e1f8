/*
 * Shows the NEF functionality screen, whose two buttons each open a separate activity. The alarm
 * button starts NEFAlarmActivity and the overview button starts NEFCalendarActivity. Each handler
 * logs the tap before starting its activity. The handlers are attached to the freshly inflated
 * views every time OnCreateView runs.
 */
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

namespace SelmeTia.Droid.Components.More.Modules.NEF {
    public class NEFFunctionalityFragment : Fragment {

        #region Fields

        private CoordinatorLayout BaseView;

        #endregion

        /// <summary>
        /// Android recreates fragments through a public parameterless constructor; a fragment built
        /// this way has no BaseView.
        /// </summary>
        public NEFFunctionalityFragment() {

        }

        public NEFFunctionalityFragment(CoordinatorLayout bv) {
            this.BaseView = bv;
        }

        /// <summary>
        /// Factory that passes the coordinator layout through to the constructor.
        /// </summary>
        public static NEFFunctionalityFragment Instantiate(CoordinatorLayout bv) {
            NEFFunctionalityFragment fragment = new NEFFunctionalityFragment(bv);
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            // Inflated with attachToRoot false because the framework adds the returned view to the
            // container itself.
            View view = inflater.Inflate(Resource.Layout.nef_functionaliy_layout, container, false);
            View attackAlarmBtn = view.FindViewById(Resource.Id.NEFAlarmButton);
            View attackOverviewBtn = view.FindViewById(Resource.Id.attackOverviewButton);

            // Activity, the fragment's host, is used as the intent's context; the intent carries
            // no extras.
            attackAlarmBtn.Click += (object sender, System.EventArgs args) => {
                Logger.Log("NEFFunctionalityFragment.cs: attackAlarmBtn");
                Intent intent = new Intent(Activity, typeof(NEFAlarmActivity));
                StartActivity(intent);
            };

            attackOverviewBtn.Click += (object sender, System.EventArgs args) => {
                Logger.Log("NEFFunctionalityFragment.cs: attackOverviewBtn");
                Intent intent = new Intent(Activity, typeof(NEFCalendarActivity));
                StartActivity(intent);
            };

            return view;
        }
    }
}

using System.Collections.Generic;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Helpers;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.More.MoreMenu
{
    /// <summary>
    /// The More tab: its segments (more functions, modules, settings, pharmacy, about SelmeTia and, when activated, the developer options), each a <see cref="SimpleMenuFragment"/>.
    /// </summary>
    public class MoreMenuFragment : Fragment
    {
        /// <summary>
        /// Passed to each segment fragment as its page name.
        /// </summary>
        private const string PAGE_NAME = "more_menu";
        /// <summary>
        /// A segment's tag is this prefix plus the enum name, e.g. "more_menu_segment_Modules".
        /// </summary>
        private const string TAG_SEGMENT = "more_menu_segment_";

        public static MoreMenuFragment NewInstance()
        {
            return new MoreMenuFragment
            {
                Arguments = new Bundle()
            };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_more_menu_segments, container, false);

            var activity = Activity as AppCompatActivity;
            var toolbar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            if (activity != null && toolbar != null)
            {
                activity.SetSupportActionBar(toolbar);
                activity.SupportActionBar.Title = GetString(Resource.String.nav_more);
                // The Up button is shown only when the host is not a SelmeTiaActivity.
                if (!(Activity is SelmeTiaActivity))
                {
                    activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    activity.SupportActionBar.SetHomeButtonEnabled(true);
                }
            }

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // After recreation, the child manager restores the segments itself. Adding them again
            // would show every segment twice.
            if (ChildFragmentManager.FindFragmentByTag(TAG_SEGMENT + MoreMenuHelper.MoreMenuSegment.MoreFunctionality) == null)
            {
                SetMenuContent();
            }
        }

        private List<MoreMenuHelper.MoreMenuSegment> VisibleSegments()
        {
            var segments = new List<MoreMenuHelper.MoreMenuSegment>
            {
                MoreMenuHelper.MoreMenuSegment.MoreFunctionality,
                MoreMenuHelper.MoreMenuSegment.Modules,
                MoreMenuHelper.MoreMenuSegment.Settings,
                MoreMenuHelper.MoreMenuSegment.PharmacySubscription,
                MoreMenuHelper.MoreMenuSegment.AboutSelmeTia
            };

            if (MoreMenuHelper.Instance.IsDevOptionsOn(Context))
            {
                segments.Add(MoreMenuHelper.MoreMenuSegment.DeveloperOptions);
            }

            return segments;
        }

        /// <summary>
        /// Shows the segments again, from the top: the developer options appear or disappear as they are turned on or off.
        /// </summary>
        public void SetMenuContent()
        {
            var transaction = ChildFragmentManager.BeginTransaction();

            // Removes every segment the enum defines, not just the visible ones, so a
            // DeveloperOptions segment disappears once it is turned off.
            foreach (MoreMenuHelper.MoreMenuSegment segment in System.Enum.GetValues(typeof(MoreMenuHelper.MoreMenuSegment)))
            {
                var existing = ChildFragmentManager.FindFragmentByTag(TAG_SEGMENT + segment);
                if (existing != null)
                {
                    transaction.Remove(existing);
                }
            }

            // Added in list order within one transaction, so they stack in this order in the
            // container.
            foreach (var segment in VisibleSegments())
            {
                transaction.Add(Resource.Id.llMoreMenuSegments, SimpleMenuFragment.NewInstance(segment, PAGE_NAME), TAG_SEGMENT + segment);
            }

            // Allows the commit after the state is saved; if so, the change is not kept across
            // recreation.
            transaction.CommitAllowingStateLoss();
        }
    }
}

using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.Pharmacy.Fragments;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// Navigation that passes through the main screen to a place within one of its tabs.
    /// </summary>
    public class TransitiveNavigationHelper
    {
        private static readonly object locker = new object();
        private static TransitiveNavigationHelper _instance;

        /// <summary>
        /// Created once, under the lock, on first use.
        /// </summary>
        public static TransitiveNavigationHelper GetInstance
        {
            get
            {
                lock (locker)
                {
                    if (_instance == null)
                    {
                        _instance = new TransitiveNavigationHelper();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Shows the given page of the pharmacy tab: switches the page when the tab is shown, otherwise opens the tab on that page.
        /// </summary>
        public void SelmeTiaActivitySwitchToPharmacyFragmentTab(SelmeTiaActivity activity, int tab)
        {
            var current = activity.SupportFragmentManager.FindFragmentById(Resource.Id.content_frame);
            // Pager is null before the tab's view exists; then the tab is opened anew on the page.
            if (current is PharmacyFragment pharmacyFragment && pharmacyFragment.Pager != null)
            {
                pharmacyFragment.Pager.SetCurrentItem(tab, true);
                return;
            }

            var fragment = MedTabbedFragment.NewInstance<PharmacyFragment>(tab);
            activity.MainFragment = fragment;

            var transaction = activity.SupportFragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.content_frame, fragment);
            // Does not throw when the activity has already saved its state; the change can then be
            // lost when it is restored.
            transaction.CommitAllowingStateLoss();
        }
    }
}

/*
 * Shows a header text taken from the Remote Config page data above a web page hosted in a
 * WebviewFragment. The page URL is generated from the page name and the MedApi username, with the
 * page name also sent as a location parameter. An analytics event is logged on each OnCreate, and
 * the up button closes the activity.
 */
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Api;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Fragments;
using SelmeTia.Droid.Helpers;
using SelmeTia.Services;

namespace SelmeTia.Droid.Components.Pharmacy
{
    /// <summary>
    /// Signing up with the SelmeTia pharmacy: the header of the subscription page (Remote Config) above the pharmacy's sign-up page.
    /// </summary>
    [Activity(Label = "PharmacySubscriptionActivity")]
    public class PharmacySubscriptionActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// Used both as the page name for the URL and as the value of its location parameter.
        /// </summary>
        private const string PAGE_NAME = "pharmacy_subscription";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_pharmacy_subscription);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetTitle(Resource.String.more_title_pharmacy_subscription);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            var header = FindViewById<TextView>(Resource.Id.txtSubscriptionHeader);
            var pageData = RemoteconfigHelper.GetSelmeTiaPharmacySubscriptionPageData();
            header.Text = pageData?.headerText;
            // Hidden when the page data or its header text is null or empty.
            header.Visibility = string.IsNullOrEmpty(pageData?.headerText) ? ViewStates.Gone : ViewStates.Visible;

            // Logged on every OnCreate, including a recreation after rotation.
            AnalyticsSDkHelper.Instance.LogEvent("pharmacy_subscription_shown");

            // Only adds the web fragment when none was restored, so recreation neither stacks a
            // second page nor generates a new URL.
            if (SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) == null)
            {
                var url = SharedFirebaseConfigService.Instance.GenerateLandingPageUrl(PAGE_NAME, MedApi.Username, new Dictionary<string, string> { { "location", PAGE_NAME } });
                var transaction = SupportFragmentManager.BeginTransaction();
                transaction.Add(Resource.Id.fragmentContainer, WebviewFragment.NewInstance(url, "SelmeTia Apotheek", true));
                transaction.CommitAllowingStateLoss();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The up arrow simply finishes this activity rather than navigating to a parent.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}

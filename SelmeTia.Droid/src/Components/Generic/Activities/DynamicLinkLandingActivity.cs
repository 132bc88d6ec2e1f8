/*
 * Shows a landing screen for an incoming dynamic link. The intent's BUNDLE_KEY bundle holds the
 * landing type under DL_LANDING_KEY, and that type chooses the fragment placed in flContent. Only
 * PHARMACY_CONFIG_OPTION is recognised: it builds the pharmacy fragment and fills the header views
 * from the view model held by InviteHelper. Any other value, including a missing landing string,
 * finishes the activity with Result.Canceled.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using SelmeTia.ViewModels.DynamicLink;

namespace SelmeTia.Droid.Components.Generic.Activities
{
    [Activity(Label = "DynamicLinkLandingActivity")]
    public class DynamicLinkLandingActivity : SelmeTiaSecureActivity
    {
        public const string DL_LANDING_KEY = "DL_LANDING_KEY";
        public const string PHARMACY_CONFIG_OPTION = "PHARMACY_CONFIG_OPTION";
        public const string PHARMACY_CONFIG_OPTION_KEY = "PHARMACY_CONFIG_OPTION_KEY";
        public const string PHARMACY_SERVICE_ID_KEY = "PHARMACY_SERVICE_ID_KEY";
        public const string BUNDLE_KEY = "BUNDLE_KEY";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ActivityDynamicLinkLanding);

            // The BUNDLE_KEY bundle extra must be present; a missing landing string inside it
            // leads to the canceled path.
            var landingType = Intent.GetBundleExtra(BUNDLE_KEY).GetString(DL_LANDING_KEY);

            SetFragment(landingType);
        }

        void SetFragment(string type)
        {
            Android.Support.V4.App.Fragment fragment = null;

            if (type == PHARMACY_CONFIG_OPTION)
            {
                fragment = Components.Generic.DynamicLink.DynamicLinkPharmacyLandingFragment.NewInstance(Helpers.InviteHelper.ViewModel);
                PopulateView(Helpers.InviteHelper.ViewModel);
            }

            if (fragment is null)
            {
                FinishWithResult(Result.Canceled);
                return;
            }

            var transaction = SupportFragmentManager.BeginTransaction();
            // Adds the fragment when flContent is empty and replaces the existing one otherwise,
            // so the container holds one fragment from this call.
            if (SupportFragmentManager.FindFragmentById(Resource.Id.flContent) == null)
            {
                transaction.Add(Resource.Id.flContent, fragment).Commit();
            }
            else
            {
                transaction.Replace(Resource.Id.flContent, fragment).Commit();
            }
        }

        /// <summary>
        /// Sets the result code before finishing, so the calling activity receives it as its
        /// activity result.
        /// </summary>
        public void FinishWithResult(Result result)
        {
            SetResult(result);
            Finish();
        }

        void PopulateView(DynamicLinkConfigurationOptionViewModel model)
        {
            // Decodes the pharmacy icon and scales it, with filtering, to 256×256 px whatever its
            // source size or aspect ratio.
            var bmp = Bitmap.CreateScaledBitmap(BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_pharmacy), 256, 256, true);

            var imgPharmacy = FindViewById<ImageView>(Resource.Id.imgPharmacyLogo);
            imgPharmacy.SetImageBitmap(bmp);

            var title = FindViewById<TextView>(Resource.Id.txtDynamicLinkTitle);
            title.Text = model.Title;

            var subTitle = FindViewById<TextView>(Resource.Id.txtDynamicLinkSubTitle);
            subTitle.Text = model.SubTitle;

            var description = FindViewById<TextView>(Resource.Id.txtDynamicLinkDescription);
            description.Text = model.Description;
        }
    }
}

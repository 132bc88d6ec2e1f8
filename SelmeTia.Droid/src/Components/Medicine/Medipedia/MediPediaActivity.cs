/*
 * Hosts the medicine search screen, which can be opened from inside the app or through view links
 * on the web and custom schemes declared below. It reads whether items can be selected and whether
 * to add to an intake, then places a MediPediaFragment with those flags in the container and sets
 * up the toolbar. The home button simply finishes the activity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Droid.App;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Medicine.Fragments;
using System.Linq;

namespace SelmeTia.Droid.Components.Medicine.Medipedia
{
	// Info met IntentFilter: http://developer.android.com/training/app-links/deep-linking.html#handling-intents
	[IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "links.medipedia.example", DataPathPrefix = "/medipedia")]
	[IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "links.medipedia.example", DataPathPrefix = "/medipedia")]

	[IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataScheme = "selmetia", DataHost = "medication", DataPathPrefix = "/search")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataScheme = "selmetia", DataHost = "medication", DataPathPrefix = "/SearchManual")]
    
    [Activity(Label = "SelmeTia", ParentActivity = typeof(SelmeTiaActivity))]
    public class MediPediaActivity : SelmeTiaSecureActivity
    {
        private bool fromMedicat;
        private bool addToIntake = false;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            MedApplication.DatabaseConnectionEstablished();

            SetContentView(Resource.Layout.medipedia);

            // The extra is the default; a link's "select" query parameter overrides it below.
            fromMedicat = Intent.GetBooleanExtra("FromMedicat", false);

            // Checks that the parameter exists first, so a link without "select" keeps the extra's
            // value instead of resetting it to false; for example, a query of select=true makes
            // the flag true.
            if (Intent?.Data?.QueryParameterNames?.Contains("select") == true)
            {
                fromMedicat = Intent.Data.GetBooleanQueryParameter("select", false);
            }

            addToIntake = Intent.GetBooleanExtra("AddToIntake", false);

            var fragment = SupportFragmentManager.FindFragmentById(Resource.Id.container);
            // After recreation the fragment manager restores the existing fragment, so a new one
            // is added only on first creation, which avoids a second copy in the container.
            if (fragment == null)
            {
                fragment = MediPediaFragment.NewInstance(fromMedicat, addToIntake);

                var ft = SupportFragmentManager.BeginTransaction();
				ft.Add(Resource.Id.container, fragment);
                // Does not throw if the activity state was already saved, at the cost of possibly
                // losing this transaction.
                ft.CommitAllowingStateLoss();
            }
            InitToolBar();
        }

		void InitToolBar()
        {
			var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			SupportActionBar.Title = AppResources.MedipediaViewTitle;
			SupportActionBar.SetHomeButtonEnabled(true);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
            // Home finishes the activity directly instead of navigating to the declared parent.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

			return base.OnOptionsItemSelected(item);
		}
	}
}

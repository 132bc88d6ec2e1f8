/*
 * Hosts the medicine list in selector mode for one intake moment, under a toolbar whose up button
 * closes the screen. The list fragment is added only on first creation and receives the intake id
 * read from the bundle extra.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Medicine.Fragments;
using SelmeTia.Droid.Helpers;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace SelmeTia.Droid.Components.Medicine.Activities
{
    /// <summary>
    /// The user's medicines to choose one for an intake moment (the bundle SelmeTiaIntent.KEY_INTENT_BUNDLE with
    /// SelmeTiaIntent.KEY_INTAKE_ID). Choosing a medicine opens its schedule setup; a new one can be added too.
    /// </summary>
    [Activity(Label = "Kies een medicijn", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MyProductsChooserActivity : SelmeTiaSecureActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LayoutGenericFragmentHost);

            // After recreation the fragment manager has already restored the list fragment, so
            // adding it again would put a second one in the container.
            if (SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) == null)
            {
                // This is null when the bundle or the id is missing, and the fragment is then
                // created with a null intake id.
                var intakeId = Intent.GetBundleExtra(SelmeTiaIntent.KEY_INTENT_BUNDLE)?.GetString(SelmeTiaIntent.KEY_INTAKE_ID);
                SupportFragmentManager.BeginTransaction()
                    .Add(Resource.Id.fragmentContainer, MyProductsFragment.NewSelectorInstance(intakeId))
                    .CommitAllowingStateLoss();
            }

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Kies een medicijn";
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // Up closes this screen directly.
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}

/*
 * Shows the privacy settings screen as a single PrivacyFragment under a toolbar, reachable from
 * inside the app or through a web link under the privacy settings path. OnCreate builds the
 * toolbar and adds the fragment only when the container is still empty. The Up button finishes the
 * activity, or navigates to the parent with a path when the activity was opened from a link.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Fragments;
using Xamarin.Essentials;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;

namespace SelmeTia.Droid.Components.Generic.Activities
{
    [Activity(Label = "SelmeTia", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ParentActivity = typeof(SelmeTiaActivity))]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "https", DataHost = "open.selmetia.example", DataPathPrefix = "/settings/privacy",
    Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault })]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "http", DataHost = "open.selmetia.example", DataPathPrefix = "/settings/privacy",
    Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault })]
    public class PrivacyActivity : SelmeTiaSecureActivity
    {
        

        #region Lifecycle
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_fragment_single);
            InitToolBar();

            // After a configuration change or a state restore, the fragment manager already holds
            // the restored fragment in the container, so returning here avoids stacking a second
            // PrivacyFragment on top of it.
            var fragment = SupportFragmentManager.FindFragmentById(Resource.Id.containView);
            if (fragment != null) return;
            fragment = new PrivacyFragment();

            // add fragment to the activity
            FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
            transaction.Add(Resource.Id.containView, fragment);
            // CommitAllowingStateLoss does not throw when the activity state has already been
            // saved, unlike a plain Commit.
            transaction.CommitAllowingStateLoss();
        }


        private void InitToolBar()
        {
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetTitle(Resource.String.PrivacyTitle);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        #endregion

        #region Menu
        // Returning true without inflating anything leaves the options menu empty; the Up button
        // is handled separately in OnOptionsItemSelected.
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // Intent.Data is only present when the activity was started from a link matching
                // the intent filters. Then the app's own screens are not known to sit beneath it,
                // so the user is sent to the parent with a path instead of simply finishing.
                if (Intent.Data != null)
                {
                    NavHelper.ToParentWithPath(this, "/more");
                }
                else
                {
                    Finish();

                }
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
        #endregion
    }
}

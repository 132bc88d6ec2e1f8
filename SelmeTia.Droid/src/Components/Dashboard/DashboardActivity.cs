/*
 * Runs the dashboard screen on top of the secure base activity. It sets up a toolbar whose up
 * button closes the activity and reacts to view intents that point at a message. OnCreate and
 * OnNewIntent both go through HandleIntent, so a message link scrolls the dashboard fragment
 * whether the activity has just been created or is already running.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Helpers;
using SelmeTia.ViewModels.Interfaces;

namespace SelmeTia.Droid.Components.Dashboard
{
    [Activity(Label = "Dashboard")]
    public class DashboardActivity : SelmeTiaSecureActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_dashboard);

            InitToolBar();

            HandleIntent();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // HandleIntent reads the Intent property, not the parameter, so it must be replaced
            // first. Without this step the earlier intent would be handled again.
            Intent = intent;
            HandleIntent();
        }

        private void InitToolBar()
        {
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = GetString(Resource.String.DashboardTitle);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                // Up closes this activity rather than going to a declared parent activity.
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void HandleIntent()
        {
            // Only ACTION_VIEW data whose first path segment is "message" passes this check. For
            // example, a URI ending in message?messageGuid=abc scrolls to "abc". If the container
            // holds no DashboardFragment, the null-conditional call does nothing.
            if (Intent.Action != Intent.ActionView || Intent.Data == null ||
                Intent.Data.PathSegments.Count == 0 ||
                Intent.Data.PathSegments[0] != "message") return;

            (SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) as DashboardFragment)
                ?.ScrollToMessage(Intent.Data.GetQueryParameter("messageGuid"));
        }
    }
}

/*
 * Shows the feeling-score notification settings screen by placing a
 * FeelingsNotificationSettingsFragment inside the generic toolbar layout. The toolbar's home
 * button closes the activity.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Activities;

namespace SelmeTia.Droid.Components.MedicalFile.FeelingScore
{
    [Activity(Label = "FeelingNotificationSettingsActivity")]
    public class FeelingNotificationSettingsActivity : SelmeTiaSecureActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.generic_with_toolbar);

            InitToolBar();

            // The fragment is added only when the content container is empty. When the activity is
            // recreated, Android restores the earlier fragment, and adding another would stack a
            // second copy on top of it.
            if (FragmentManager.FindFragmentById(Resource.Id.content) == null)
            {
                FragmentManager.BeginTransaction().Add(Resource.Id.content, new FeelingsNotificationSettingsFragment()).CommitAllowingStateLoss();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }


        /// <summary>
        /// Must run after SetContentView, because the toolbar view comes from the
        /// generic_with_toolbar layout.
        /// </summary>
        private void InitToolBar()
        {
            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetTitle(Resource.String.feelings_name);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {

            // The toolbar's up arrow only closes this activity. It does not navigate to a parent
            // screen.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

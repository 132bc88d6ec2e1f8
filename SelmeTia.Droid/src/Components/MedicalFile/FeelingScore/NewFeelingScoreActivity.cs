/*
 * Shows FeelingsNewEntryFragment, where the user records a new score for each feeling type, under
 * a toolbar. The fragment is added only when the content container is empty. The toolbar's home
 * button finishes the activity.
 */
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Activities;
using Android.OS;
using Android.App;

namespace SelmeTia.Droid.Components.MedicalFile.FeelingScore
{
    [Activity(Label = "NewFeelingScoreActivity")]
    public class NewFeelingScoreActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// Public key name for an intent extra.
        /// </summary>
        public const string FROM_FEEL_NOTIFICATION = "from_feel_notification";

        protected override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.generic_with_toolbar);

            InitToolBar();

            // SupportFragmentManager is used because the result is assigned to a support-library
            // Fragment, which FeelingsNewEntryFragment must be for this assignment to compile.
            Android.Support.V4.App.Fragment initialFragment = SupportFragmentManager.FindFragmentById(Resource.Id.content);
            if (initialFragment == null)
            {
                initialFragment = new FeelingsNewEntryFragment();

                Android.Support.V4.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                transaction.Add(Resource.Id.content, initialFragment);
                transaction.CommitAllowingStateLoss();
            }

        }

        private void InitToolBar()
        {
            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetTitle(Resource.String.new_feelings);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {

            // Closes the screen without saving. Only the fragment's save item stores entries.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

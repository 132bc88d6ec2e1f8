/*
 * Shows the score history of one feeling type. The activity copies the KEY_ENTRY_TYPE string from
 * its intent into a new FeelingScoreEntrieDetailFragment's arguments. If the intent lacks that
 * extra, it finishes before adding any fragment. An existing fragment from a recreated activity is
 * left in place.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Activities;

namespace SelmeTia.Droid.Components.MedicalFile.FeelingScore
{
    [Activity(Label = "FeelingScoreEntrieDetailActivity")]
    public class FeelingScoreEntrieDetailActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// Intent extra and argument key for the type id. FeelingScoreEntriesOverviewFragment puts
        /// type.Id here, and the detail fragment reads it with GetString.
        /// </summary>
        public const string KEY_ENTRY_TYPE = "entry_type";

        protected override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.generic_with_toolbar);
            InitToolBar();

            Fragment fragment = FragmentManager.FindFragmentById(Resource.Id.content);
            if (fragment == null)
            {
                fragment = new FeelingScoreEntrieDetailFragment();
                // Without the extra there is no type to show, so the activity finishes and returns
                // before committing a transaction.
                if (Intent.HasExtra(KEY_ENTRY_TYPE))
                {
                    fragment.Arguments = new Bundle();
                    fragment.Arguments.PutString(KEY_ENTRY_TYPE, Intent.GetStringExtra(KEY_ENTRY_TYPE));
                }
                else
                {
                    Finish();
                    return;
                }

                FragmentTransaction transaction = FragmentManager.BeginTransaction();
                transaction.Add(Resource.Id.content, fragment);
                transaction.CommitAllowingStateLoss();
            }
        }
        private void InitToolBar()
        {
            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetTitle(Resource.String.feelings);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {

            // The home button closes the activity instead of doing parent navigation.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

/*
 * Shows the list of feeling types in FeelingScoreEntriesOverviewFragment. When the intent carries
 * KEY_SHOW_NEW, the activity copies that boolean into the fragment's arguments, so the fragment
 * opens its add-type dialog as soon as its view is built. The fragment is created only when the
 * content container is empty.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Activities;

namespace SelmeTia.Droid.Components.MedicalFile.FeelingScore
{
    [Activity(Label = "FeelingScoreEntriesOverviewActivity")]
    public class FeelingScoreEntriesOverviewActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// Boolean extra that FeelingsNewEntryFragment sets to true when its empty text is tapped.
        /// </summary>
        public const string KEY_SHOW_NEW = "show_new";

        protected override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.generic_with_toolbar);
            InitToolBar();

            if (FragmentManager.FindFragmentById(Resource.Id.content) == null)
            {
                Android.App.Fragment fragment = new FeelingScoreEntriesOverviewFragment();
                // Arguments is left null when the extra is absent. The fragment checks for null
                // before reading it.
                if (Intent.HasExtra(KEY_SHOW_NEW))
                {
                    fragment.Arguments = new Bundle();
                    fragment.Arguments.PutBoolean(KEY_SHOW_NEW, Intent.GetBooleanExtra(KEY_SHOW_NEW, false));
                }
                Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
                transaction.Add(Resource.Id.content, fragment);
                transaction.CommitAllowingStateLoss();
            }



        }

        protected override void OnResume()
        {
            base.OnResume();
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

            // The toolbar up arrow just finishes this activity.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

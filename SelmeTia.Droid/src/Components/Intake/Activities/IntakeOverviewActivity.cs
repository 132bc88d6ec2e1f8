/*
 * Hosts the list of intake moments in a generic fragment container, with an add action in the
 * toolbar. Adding opens IntakeDetailsActivity for a result under RequestIntakeDetails. When that
 * returns, whatever its result code, the list fragment is replaced by a new one and this
 * activity's own result becomes Ok, so its opener can reload. RefreshIntakeOverview is public, so
 * code holding this activity can start the same reload.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Intake.Fragments;
using SelmeTia.Droid.Helpers;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace SelmeTia.Droid.Components.Intake.Activities
{
    /// <summary>
    /// The intake moments of the user (IntakeMomentsFragment), opened from the week schedule to change the moments.
    /// </summary>
    [Activity(Label = "Innamemomenten", ScreenOrientation = ScreenOrientation.Portrait)]
    public class IntakeOverviewActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// The only request code this activity starts with; OnActivityResult matches on it.
        /// </summary>
        private const int RequestIntakeDetails = 0;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LayoutGenericFragmentHost);

            // After a configuration change the fragment manager restores the existing fragment, so
            // a new one is added only on a first start; adding it again would stack two lists in
            // the container.
            if (SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) == null)
            {
                SupportFragmentManager.BeginTransaction()
                    .Add(Resource.Id.fragmentContainer, NewMomentsFragment())
                    .CommitAllowingStateLoss();
            }

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = GetString(Resource.String.intake_title);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        private IntakeMomentsFragment NewMomentsFragment()
        {
            var fragment = IntakeMomentsFragment.NewInstance();
            // The arguments are set before the fragment is attached; "title" carries the same
            // string as the toolbar.
            fragment.Arguments = new Bundle();
            fragment.Arguments.PutString("title", GetString(Resource.String.intake_title));
            return fragment;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_add, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_add)
            {
                Fb.Log("intake_moments_add_new");
                // No "Id" extra is passed, so the details screen opens as a new moment.
                StartActivityForResult(new Intent(this, typeof(IntakeDetailsActivity)), RequestIntakeDetails);
                return true;
            }

            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The moments changed (one was deleted or edited): show them again, and let the schedule that opened this
        /// screen update as well.
        /// </summary>
        public void RefreshIntakeOverview()
        {
            // Set before the IsFinishing check, so the opener is told of the change even when this
            // screen is already closing.
            SetResult(Result.Ok);

            if (IsFinishing)
            {
                return;
            }

            // A new fragment replaces the old one, so the list reads the moments again from the
            // start. CommitAllowingStateLoss lets this run from OnActivityResult even after the
            // state was saved.
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.fragmentContainer, NewMomentsFragment())
                .CommitAllowingStateLoss();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Reloads on any result code, Canceled included, because the details screen saves the
            // moment when the user goes back.
            if (requestCode == RequestIntakeDetails)
            {
                RefreshIntakeOverview();
            }
        }
    }
}

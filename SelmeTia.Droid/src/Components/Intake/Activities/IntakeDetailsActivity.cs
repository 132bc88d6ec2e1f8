using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Intake.Fragments;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace SelmeTia.Droid.Components.Intake.Activities
{
    /// <summary>
    /// The details of an intake moment (name, time, icon, reminder and its medicines), or a new moment when no "Id"
    /// is given. Opened from the intake overview, the week schedule and a reminder ("from_notification").
    /// </summary>
    [Activity(Label = "Innamemoment", ScreenOrientation = ScreenOrientation.Portrait)]
    public class IntakeDetailsActivity : SelmeTiaSecureActivity
    {
        private IntakeDetailsFragment DetailsFragment =>
            SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) as IntakeDetailsFragment;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LayoutGenericFragmentHost);

            // After recreation the fragment manager restores the fragment itself. A second Add
            // would put two fragments in the container. The arguments are a copy of the intent
            // extras, or an empty bundle when there are none.
            if (DetailsFragment == null)
            {
                // The fragment reads the moment from its arguments: "Id", "Name", "Hour", "Minute", "Icon", "Notification"
                var fragment = new IntakeDetailsFragment { Arguments = Intent.Extras != null ? new Bundle(Intent.Extras) : new Bundle() };
                SupportFragmentManager.BeginTransaction()
                    .Add(Resource.Id.fragmentContainer, fragment)
                    .CommitAllowingStateLoss();
            }

            InitToolBar();
        }

        private void InitToolBar()
        {
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            // Only the presence of "Id" decides the title, not its value.
            SupportActionBar.Title = Intent.HasExtra("Id") ? "Innamemoment" : "Nieuw innamemoment";
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.intake_details, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override void OnBackPressed()
        {
            // The fragment saves the moment and closes the activity
            var fragment = DetailsFragment;
            if (fragment != null)
            {
                // As long as the fragment is present, back never reaches base. The fragment is
                // then the only way this activity closes.
                fragment.OnBackPressed();
                return;
            }

            base.OnBackPressed();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only this request sets a result, and it sets no data, so the caller only learns that
            // something changed.
            if (requestCode == IntakeDetailsFragment.RESULT_ADD_MED)
            {
                // A medicine was added to this moment: whoever opened the moment refreshes
                SetResult(Result.Ok);
            }
        }
    }
}

/*
 * Hosts the medicine setup flow for one user product, opened either through NewIntent or through
 * the view intent declared by the intent filter. OnCreate reads the user product id from the
 * intent extra, shows a single-frame layout and puts the setup flow fragment into that frame. Back
 * presses are handed to the fragment currently in the frame, which decides whether the activity
 * may close.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Intake.Fragments;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.Intake.Activities
{
    [Activity(Label = "Medicijn instellen", ScreenOrientation = ScreenOrientation.Portrait,
          Exported = true)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault },
          DataScheme = "selmetia", DataHost = "medication", DataPathPrefix = "/MedicineMomentSelectSetup")]
    public class MedicineSetupActivity : SelmeTiaSecureActivity
    {
        private const string KEY_USERPRODUCT_ID = "KEY_USERPRODUCT_ID";

        // Builds the explicit launch intent. The id travels as a string extra under the private
        // key that OnCreate reads back; without that extra, as in a view intent from the filter,
        // the fragment receives a null id.
        public static Intent NewIntent(Context context, string userProductId)
        {
            var intent = new Intent(context, typeof(MedicineSetupActivity));
            intent.PutExtra(KEY_USERPRODUCT_ID, userProductId);
            return intent;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            var userProductId = Intent.GetStringExtra(KEY_USERPRODUCT_ID);

            SetContentView(Resource.Layout.simpleframe);

            // After a recreation the fragment manager has already restored the flow fragment into
            // the frame. Adding a new one here would stack a second flow on top of it, so the
            // method stops.
            if (SupportFragmentManager.FindFragmentById(Resource.Id.main_frame) is AbstractViewFragment
                currentFragment)
            {
                return;
            }
            SupportFragmentManager.BeginTransaction().Add(Resource.Id.main_frame, MedicineSetupFlowFragment.NewInstance(userProductId)).CommitAllowingStateLoss();
        }
        public override void OnBackPressed()
        {
            // With no view fragment in the frame the back press is ignored. Otherwise the activity
            // closes only when the fragment reports CanDismiss.
            if (!(SupportFragmentManager.FindFragmentById(Resource.Id.main_frame) is AbstractViewFragment fragment))
            {
                return;
            }

            if (fragment.CanDismiss)
            {
                base.OnBackPressed();
            }
            return;

        }
    }
}

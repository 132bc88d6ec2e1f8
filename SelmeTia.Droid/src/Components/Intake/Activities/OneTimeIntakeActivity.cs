/*
 * Hosts a one-time intake fragment with a toolbar and an up button. Callers build the launch
 * intent with NewIntent, which stores the optional medicine id under KEY_USERPRODUCT_ID. OnCreate
 * reads that id back and passes it to OneTimeIntakeFragment.NewInstance.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Intake.Fragments;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace SelmeTia.Droid.Components.Intake.Activities
{
    /// <summary>
    /// Registers an intake outside the schedule (OneTimeIntakeFragment), for all medicines or for one.
    /// </summary>
    [Activity(Label = "Eenmalige inname", ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(SelmeTiaActivity))]
    public class OneTimeIntakeActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// The key is private, so NewIntent is the only way to set the medicine id; a null id reads
        /// back as null, meaning a choice from all medicines.
        /// </summary>
        private const string KEY_USERPRODUCT_ID = "KEY_USERPRODUCT_ID";

        /// <param name="userProductId">The only medicine to take, null for a choice of all the user's medicines</param>
        public static Intent NewIntent(Context context, string userProductId)
        {
            var intent = new Intent(context, typeof(OneTimeIntakeActivity));
            intent.PutExtra(KEY_USERPRODUCT_ID, userProductId);
            return intent;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LayoutGenericFragmentHost);

            // The fragment is added only on a first start; after recreation the restored fragment
            // keeps the arguments it was created with.
            if (SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) == null)
            {
                SupportFragmentManager.BeginTransaction()
                    .Add(Resource.Id.fragmentContainer, OneTimeIntakeFragment.NewInstance(Intent.GetStringExtra(KEY_USERPRODUCT_ID)))
                    .CommitAllowingStateLoss();
            }

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Eenmalige inname";
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }
    }
}

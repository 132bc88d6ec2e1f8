/*
 * Hosts the lab measurement input fragment in the activity's container. The toolbar title comes
 * from the lab result whose id arrives in the id intent extra, falling back to a generic add
 * title. Activity results are passed on to the hosted fragment.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using System; 
using SelmeTia.Droid.Fragments;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.Droid.Components.Generic.Activities;

namespace SelmeTia.Droid.Components.MedicalFile.Activities
{
    /// <summary>
    /// Orientation and keyboard changes are handled in place, so they do not recreate the activity.
    /// </summary>
    [Activity(Label = "LabMeasurementInputActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
    public class LabMeasurementInputActivity : SelmeTiaSecureActivity
    {
        public const string LAB_MEASUREMENT_ID = "id";
        private Fragment fragment;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_lab_measurement_input);
            InitToolBar();
            // On recreation the framework restores the fragment itself. A new one is added only
            // when none is found, which avoids a second copy.
            fragment = FragmentManager.FindFragmentById(Resource.Id.measurementInstance_fragment);
            if (fragment == null)
            {
                fragment = new LabMeasurementInputFragment();
                FragmentTransaction ft = FragmentManager.BeginTransaction();
                ft.Add(Resource.Id.measurementInstance_fragment, fragment);
                // CommitAllowingStateLoss lets the add go through even after instance state has
                // been saved, at the cost of losing that add if the state is later restored.
                ft.CommitAllowingStateLoss();
            }
        }

        private void InitToolBar()
        {
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            string labMeasurementId = Intent.GetStringExtra(LAB_MEASUREMENT_ID);
            // A missing extra skips the lookup. A lookup that returns null also falls back to the
            // default title.
            PersonalInfoLabResult labMeasurement =
                labMeasurementId == null
                    ? null
                    : PersonalInfoLabResult.Get(labMeasurementId);

            if (labMeasurement != null)
            {
                SupportActionBar.Title = labMeasurement.Name;
            }
            else
            {
                SupportActionBar.SetTitle(Resource.String.lab_add_measurement);
            }
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (fragment != null)
            {
                // The hosted fragment receives every result before the base handling runs.
                fragment.OnActivityResult(requestCode, resultCode, data);
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }
    }
}

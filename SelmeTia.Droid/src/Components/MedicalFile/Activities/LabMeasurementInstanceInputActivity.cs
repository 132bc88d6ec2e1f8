/*
 * Hosts the lab measurement instance input fragment under a fixed add-measurement toolbar title,
 * adding the fragment only when the container does not already hold one.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using System;
using SelmeTia.Droid.Fragments;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.MedicalFile.Fragments;
using Android.Support.V7.App;
using Android.Content.Res;
using Android.Runtime;

namespace SelmeTia.Droid.Components.MedicalFile.Activities
{
    /// <summary>
    /// Orientation and keyboard changes are handled in place, so they do not restart OnCreate.
    /// </summary>
    [Activity(Label = "LabMeasurementInstanceInputActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
    public class LabMeasurementInstanceInputActivity : SelmeTiaSecureActivity
    {
        public const string LAB_MEASUREMENT_INSTANCE_ID = "instance_id";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_lab_measurement_input);
            InitToolBar();
            var f = FragmentManager.FindFragmentById(Resource.Id.measurementInstance_fragment);
            // A fragment restored by the framework after recreation is kept, so the early return
            // prevents adding a duplicate.
            if (f != null) return;
            f = new LabMeasurementInstanceInputFragment();
            FragmentTransaction ft = FragmentManager.BeginTransaction();
            ft.Add(Resource.Id.measurementInstance_fragment, f);
            ft.CommitAllowingStateLoss();
        }

        private void InitToolBar()
        {
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetTitle(Resource.String.add_measurement);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }
    }
}

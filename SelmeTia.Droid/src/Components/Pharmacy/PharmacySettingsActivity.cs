/*
 * Sets up the toolbar with an up button and places one PharmacySettingsFragment in the generic
 * container; the settings themselves are handled in that fragment.
 */
using Android.App;
using Android.OS;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Pharmacy.Fragments;

namespace SelmeTia.Droid.Components.Pharmacy
{
    /// <summary>
    /// The settings of a pharmacy (the one chosen, or the user's own): its services and configuration, in <see cref="PharmacySettingsFragment"/>.
    /// </summary>
    [Activity(Label = "PharmacySettingsActivity")]
    public class PharmacySettingsActivity : SelmeTiaSecureActivity
    {
        private PharmacySettingsFragment settingsFragment;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LayoutGenericFragmentHost);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            // Uses the same title string as the pharmacy chooser.
            SupportActionBar.SetTitle(Resource.String.pharmacy_select_title);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            // Reuses a fragment restored after recreation instead of adding a second one.
            settingsFragment = FragmentManager.FindFragmentById(Resource.Id.fragmentContainer) as PharmacySettingsFragment;
            if (settingsFragment == null)
            {
                settingsFragment = new PharmacySettingsFragment();
                var transaction = FragmentManager.BeginTransaction();
                transaction.Add(Resource.Id.fragmentContainer, settingsFragment);
                // Commits even after the state has been saved; the transaction may then be lost on
                // restore.
                transaction.CommitAllowingStateLoss();
            }
        }
    }
}

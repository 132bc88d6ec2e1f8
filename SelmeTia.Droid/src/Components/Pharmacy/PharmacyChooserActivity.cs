/*
 * Hosts a PharmacyChooserFragment in the generic fragment container and fetches the pharmacies
 * from MedApi in the background. The result is sorted by name and stored in the public Pharmacies
 * property, which the fragment reads. The fragment is told to refresh only when its view already
 * exists. When a child activity started with ACTION_GET_PHARMACY returns Ok, this activity passes
 * the same result and data to its own caller and closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using SelmeTia.Api;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Pharmacy.Fragments;

namespace SelmeTia.Droid.Components.Pharmacy
{
    /// <summary>
    /// Choosing a pharmacy: loads the pharmacies from MedApi and hosts <see cref="PharmacyChooserFragment"/> (search and list);
    /// the chosen pharmacy is set up in <see cref="PharmacySettingsActivity"/>, after which this one closes with its result.
    /// </summary>
    [Activity(Label = "PharmacyChooserActivity")]
    public class PharmacyChooserActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// Starts as an empty list, so a reader before the load finishes gets no pharmacies instead
        /// of null.
        /// </summary>
        public List<Api.Pharmacy> Pharmacies { get; private set; } = new List<Api.Pharmacy>();

        private PharmacyChooserFragment chooserFragment;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LayoutGenericFragmentHost);

            // After recreation the fragment manager restores the fragment; looking it up first
            // avoids adding a second one.
            chooserFragment = FragmentManager.FindFragmentById(Resource.Id.fragmentContainer) as PharmacyChooserFragment;
            if (chooserFragment == null)
            {
                chooserFragment = new PharmacyChooserFragment();
                var transaction = FragmentManager.BeginTransaction();
                transaction.Add(Resource.Id.fragmentContainer, chooserFragment);
                // Commits even if the state has already been saved, at the cost of losing the
                // transaction should the activity be restored.
                transaction.CommitAllowingStateLoss();
            }

            LoadPharmacies();
        }

        private void LoadPharmacies()
        {
            // The continuation runs on the UI thread's context, which the dialog and the fragment
            // update below need.
            MedApi.Instance().GetPharmacies().ContinueWith(t =>
            {
                // IsFaulted is checked first so t.Result is not read on a failed task. On failure
                // Pharmacies keeps its earlier value.
                if (t.IsFaulted || t.Result == null)
                {
                    Logger.Log(t.Exception);
                    new AlertDialog.Builder(this)
                        .SetTitle(Resource.String.pharmacy_load_error_title)
                        .SetMessage("De apotheken konden niet worden geladen. Controleer uw internetverbinding en probeer het later opnieuw.")
                        .SetPositiveButton(Android.Resource.String.Ok, (a, b) => { })
                        .Show();
                    return;
                }

                // Sorted by Name before storing, so the fragment receives the list already in name
                // order.
                Pharmacies = t.Result.OrderBy(p => p.Name).ToList();

                // A fragment without its view yet takes the list when it makes its view.
                if (chooserFragment?.View != null)
                {
                    chooserFragment.UpdatePharmacies();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Sets the title of the toolbar for the fragment shown.
        /// </summary>
        public void updateMenuTitle(Fragment fragment)
        {
            // No action bar, nothing to set.
            if (SupportActionBar == null)
                return;

            SupportActionBar.SetTitle(Resource.String.pharmacy_select_title);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Passes the child's data on unchanged, so the caller sees the chosen pharmacy as if
            // it came from here.
            if (requestCode == PharmacyFragment.ACTION_GET_PHARMACY && resultCode == Result.Ok)
            {
                SetResult(Result.Ok, data);
                Finish();
            }
        }
    }
}

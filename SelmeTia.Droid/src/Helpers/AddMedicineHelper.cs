using System;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.Content;
using SelmeTia.Droid.Components.Medicine;
using SelmeTia.Droid.Components.Medicine.Medipedia;
using SelmeTia.Models.UserDB;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// The ways to add a medicine from a screen: scan its barcode, search the medicine database or enter an own
    /// medicine. Scan and search answer the fragment's OnActivityResult (ScanRequest, SearchRequest); an own
    /// medicine is handed to the callback.
    /// </summary>
    public class AddMedicineHelper
    {
        /// <summary>
        /// ScanRequest and SearchRequest are compared in the fragment's OnActivityResult, so they
        /// must differ from each other and from its other request codes.
        /// </summary>
        public const int ScanRequest = 13;
        public const int SearchRequest = 2;
        /// <summary>
        /// The fragment's OnRequestPermissionsResult must recognise this code to start the scan
        /// after the grant.
        /// </summary>
        private const int CameraPermissionRequest = 0;

        private readonly Fragment _fragment;
        private readonly Action<ILocalUserProduct> _userProductAdded;

        /// <summary>
        /// The scanner closes after one medicine and returns it
        /// </summary>
        public bool ScanSingleMedicine { get; set; }

        /// <summary>
        /// No own medicine among the choices
        /// </summary>
        public bool DisableOwnInput { get; set; }

        public AddMedicineHelper(Fragment fragment, Action<ILocalUserProduct> userProductAdded)
        {
            _fragment = fragment;
            _userProductAdded = userProductAdded;
        }

        /// <param name="addToIntake">The schedule setup opens for the medicine that is added</param>
        public void ShowAddMedOptions(bool addToIntake = false)
        {
            var activity = _fragment.Activity;
            var options = new List<string> { activity.GetString(Resource.String.scan), activity.GetString(Resource.String.MedicinePrescription) };
            if (!DisableOwnInput)
            {
                options.Add(activity.GetString(Resource.String.AddOwnMedication));
            }

            // The order of the options list must match the cases below. The own-medicine choice
            // (2) exists only without DisableOwnInput, so case 2 can't occur otherwise.
            new Android.Support.V7.App.AlertDialog.Builder(activity)
                .SetTitle("Medicijn toevoegen")
                .SetItems(options.ToArray(), (sender, args) =>
                {
                    switch (args.Which)
                    {
                        case 0:
                            Fb.Log("add_medicine_scan");
                            AddMedThroughScanning(addToIntake);
                            break;
                        case 1:
                            Fb.Log("add_medicine_search");
                            AddMedThroughSearch(addToIntake);
                            break;
                        case 2:
                            Fb.Log("add_medicine_own");
                            MedicineRequestDialog(true);
                            break;
                    }
                })
                .SetNegativeButton(Resource.String.cancel, (sender, args) => { })
                .Show();
        }

        public void AddMedThroughScanning(bool addToIntake = false)
        {
            var activity = _fragment.Activity;

            // This is checked before the permission, so a device that can't focus is never asked
            // for camera access.
            if (!activity.PackageManager.HasSystemFeature(PackageManager.FeatureCameraAutofocus))
            {
                ShowNoFocusAlert(activity);
                return;
            }

            if (ContextCompat.CheckSelfPermission(activity, Manifest.Permission.Camera) != Permission.Granted)
            {
                // the fragment scans after the permission is granted (OnRequestPermissionsResult)
                _fragment.RequestPermissions(new[] { Manifest.Permission.Camera }, CameraPermissionRequest);
                return;
            }

            var intent = new Intent(activity, typeof(BarcodeScannerActivity));
            // Both the scanner and the search activity read "AddToIntake", so the key must stay
            // the same in both intents.
            intent.PutExtra(BarcodeScannerActivity.SCAN_ONLY_ONCE, ScanSingleMedicine);
            intent.PutExtra("AddToIntake", addToIntake);
            // Started from the fragment, so the result arrives in the fragment's OnActivityResult
            // rather than the activity's.
            _fragment.StartActivityForResult(intent, ScanRequest);
        }

        public void AddMedThroughSearch(bool addToIntake = false)
        {
            var intent = new Intent(_fragment.Activity, typeof(MediPediaActivity));
            intent.PutExtra("FromMedicat", true);
            intent.PutExtra("AddToIntake", addToIntake);
            _fragment.StartActivityForResult(intent, SearchRequest);
        }

        /// <param name="isOwnMedication">An own medicine by choice; else one the database lacks (recorded as a request)</param>
        public void MedicineRequestDialog(bool isOwnMedication)
        {
            MedicineRequestDialog(_fragment.Activity, _userProductAdded, null, isOwnMedication);
        }

        public static void MedicineRequestDialog(Activity activity, Action<ILocalUserProduct> medicineCreated, bool isOwnMedication)
        {
            MedicineRequestDialog(activity, medicineCreated, null, isOwnMedication);
        }

        /// <param name="barcode">The scanned barcode the database doesn't know, kept with the medicine</param>
        public static void MedicineRequestDialog(Activity activity, Action<ILocalUserProduct> medicineCreated, string barcode, bool isOwnMedication)
        {
            // The medicine list is refreshed before the callback runs. The callback may be null.
            RequestMedicineDialogHelper.AddNewMedicineDialog(activity, userProduct =>
            {
                AnalyticsSDkHelper.Instance.LogMedicineAdd();
                MyProductsUpdated();
                medicineCreated?.Invoke(userProduct);
            }, barcode, isOwnMedication);
        }

        /// <summary>
        /// The device's camera can't focus, so barcodes can't be read: search instead
        /// </summary>
        public static void ShowNoFocusAlert(Activity activity)
        {
            new Android.Support.V7.App.AlertDialog.Builder(activity)
                .SetTitle("Scannen niet mogelijk")
                .SetMessage("De camera van uw toestel kan niet scherpstellen, waardoor barcodes niet gelezen kunnen worden. Zoek uw medicijn op naam in de medicijnendatabase.")
                .SetPositiveButton(Resource.String.ok, (sender, args) => { })
                .Show();
        }

        private static void MyProductsUpdated()
        {
            Components.Medicine.Fragments.MyProductsFragment.UpdateMedicines();
        }
    }
}

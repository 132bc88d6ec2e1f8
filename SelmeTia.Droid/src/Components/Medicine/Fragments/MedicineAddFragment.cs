/*
 * Lets the user pick medicines from their stored products and adds new ones by barcode scan,
 * search or manual entry. In selectable mode all products are listed with checkmarks, the ids
 * passed in the "medicines" extra start checked, and the save action returns the checked ids in
 * the same extra. In non-selectable mode the list starts empty, there is no save action, and only
 * products added during this session appear. The displayed rows, allMedicines and the checked set
 * medicines are kept apart, so a reload rebuilds the rows and keeps every checkmark. Scan and
 * search run as child activities whose OK result triggers a reload.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V13.App;
using Android.Support.V4.App;

using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Medicine.Medipedia;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.PersonalInfo;
using System.Collections.Generic;
using System.Linq;

using Fragment = Android.App.Fragment;
using SelmeTia.Droid.Components.Medicine.Adapters;

namespace SelmeTia.Droid.Components.Medicine.Fragments
{
    public class MedicineAddFragment : Fragment, IReplaceUserProductListener
    {
        /// <summary>
        /// Request code for the camera permission; OnRequestPermissionsResult matches on it to
        /// resume the scan.
        /// </summary>
        private const int ASK_PERMISSION_SCAN = 0;

        public const string KEY_MEDIA_ID = "mediaID";
        TimeLineEntryMedia MediaItem;

        EditText EtTitle;

        /// <summary>
        /// Static, so its value is shared by every instance of this fragment.
        /// </summary>
        public static ILocalUserProduct newProduct;
        /// <summary>
        /// Products shown as rows, in display order.
        /// </summary>
        List<ILocalUserProduct> allMedicines;
        /// <summary>
        /// Checked products in the order they were checked; CreateMedicinesArray turns this into
        /// the result.
        /// </summary>
        List<ILocalUserProduct> medicines;

        LayoutInflater Inflater;
        LinearLayout llMedicines;
        PersonalInfo PersonalInfo;
        bool Selectable;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
          Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.medicine_edit_add, container, false);

            SetHasOptionsMenu(true);

            Inflater = inflater;
            // A missing extra counts as selectable.
            Selectable = Activity.Intent.GetBooleanExtra("selectable", true);
            PersonalInfo = PersonalInfo.GetObject();

            llMedicines = view.FindViewById<LinearLayout>(Resource.Id.llMedicines);
            
            view.FindViewById(Resource.Id.btnAddMedicine).Click += (sender, args) =>
            {
                // The order of this list fixes the meaning of eventArgs.Which below: 0 scans, 1
                // searches, 2 opens the own-medication dialog.
                var showOptions = new string[] { Activity.GetString(Resource.String.scan), Activity.GetString(Resource.String.MedicinePrescription), Activity.GetString(Resource.String.AddOwnMedication) };
                var icons = new int[] { Resource.Drawable.ic_scan_black_24dp, Resource.Drawable.ic_search_black_24dp, Resource.Drawable.ic_add_24dp }; ;
                var adapter = new ArrayAdapterWithIcon(Activity, showOptions, icons);

                new Android.Support.V7.App.AlertDialog.Builder(Activity)
                .SetAdapter(adapter, (o, eventArgs) =>
                {
                    switch (eventArgs.Which)
                    {
                        case 0:
                            ScanClicked();
                            break;
                        case 1:
                            SearchClicked();
                            break;
                        case 2:
                            MedicineRequestDialogOwn();
                            break;
                    }
                })
                .Show();
            };

            medicines = new List<ILocalUserProduct>();

            // Each preselected id is resolved with UserProduct.Get, so in selectable mode the
            // launching intent must carry the "medicines" string array.
            if (Selectable)
            {
                var medicinestxt = Activity.Intent.Extras.GetStringArray("medicines");

                foreach (var medicine in medicinestxt)
                {
                    medicines.Add(UserProduct.Get(medicine));
                }
            }

            // Needs Inflater and llMedicines, which are set above, so this call must stay after
            // them.
            ReloadAllMedicines();

            return view;
        }

        private void ReloadAllMedicines()
        {
            // In non-selectable mode the list is reset to empty, so a reload also removes rows
            // added through NewMedicineCreated.
            allMedicines = Selectable ? UserProduct.GetAll().ToList<ILocalUserProduct>() : new List<ILocalUserProduct>();

            // Clearing first stops rows from doubling on repeated reloads; the selection in
            // medicines is untouched, and AddMedicine restores the checkmarks from it.
            llMedicines.RemoveAllViews();

            foreach (var medicine in allMedicines)
            {
                AddMedicine(Inflater, llMedicines, medicine);
            }
        }

        private void AddMedicine(LayoutInflater inflater, LinearLayout llMedicines, ILocalUserProduct product)
        {
            View view = inflater.Inflate(Resource.Layout.medicine_edit_medication_item, null, false);

            TextView txtName = view.FindViewById<TextView>(Resource.Id.txtName);
            txtName.Text = product.Name;

            var check = view.FindViewById(Resource.Id.checkMark);

            view.Click += (sender, args) =>
            {
                // Each tap flips membership by Id and keeps the checkmark in line with it; for
                // example, tapping a checked row hides its mark and removes every entry with that
                // Id.
                if (ContainsMedicine(medicines, product))
                {
                    check.Visibility = ViewStates.Gone;
                    DeleteMedicine(medicines, product);
                }
                else
                {
                    check.Visibility = ViewStates.Visible;
                    medicines.Add(product);
                }
            };

            if (ContainsMedicine(medicines, product))
            {
                check.Visibility = ViewStates.Visible;
            }

            llMedicines.AddView(view);
        }

        /// <summary>
        /// Matches by Id, not reference, so products loaded through UserProduct.Get match rows from
        /// GetAll even when they are separate instances.
        /// </summary>
        private bool ContainsMedicine(List<ILocalUserProduct> products, ILocalUserProduct product)
        {
            foreach (var m in products)
            {
                if (m.Id == product.Id)
                {
                    return true;
                }
            }

            return false;
        }

        private void DeleteMedicine(List<ILocalUserProduct> products, ILocalUserProduct product)
        {
            // Walks backwards so RemoveAt never shifts an unvisited entry; for [A, B, A] and
            // product A, index 2 goes first, B at 1 stays, index 0 goes, leaving [B].
            for (int i = products.Count - 1; i >= 0; i--)
            {
                if (products[i].Id == product.Id)
                {
                    products.RemoveAt(i);
                }
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            // Clears items added by others first, so the save action appears only in selectable
            // mode.
            menu.Clear();

            if (Selectable)
            {
                inflater.Inflate(Resource.Menu.action_menu_save, menu);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Home closes the activity without setting a result, so the selection is
                // discarded.
                case Android.Resource.Id.Home:
                    Activity.Finish();
                    return true;

                case Resource.Id.action_save:
                    var medicinesarray = CreateMedicinesArray();

                    var intent = new Intent();
                    intent.PutExtra("medicines", medicinesarray);
                    Activity.SetResult(Result.Ok, intent);
                    Activity.Finish();

                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private string[] CreateMedicinesArray()
        {
            // Ids keep the order in which they were checked; checking X then Y gives [X, Y], while
            // unchecking and rechecking X afterwards gives [Y, X].
            var r = new string[medicines.Count];

            for (var i = 0; i < medicines.Count; i++)
            {
                r[i] = medicines.ElementAt(i).Id;
            }

            return r;
        }

        public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            switch (requestCode)
            {
                // Search and scan are handled alike: an OK result re-reads the stored products so
                // the list reflects what the child screen saved, and any other result leaves the
                // list as it is.
                case AddMedicineHelper.SearchRequest:
                    if (resultCode == Result.Ok)
                    {
                        ReloadAllMedicines();
                    }

                    break;

                case AddMedicineHelper.ScanRequest:
                    if (resultCode == Result.Ok)
                    {
                        ReloadAllMedicines();
                    }
                    break;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            switch (requestCode)
            {
                case ASK_PERMISSION_SCAN:

                    // An empty grant array counts as a denial; Android returns one when the
                    // request is interrupted.
                    if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                    {
                        Scan();
                    }
                    else
                    {
                        Snackbar.Make(View, Activity.GetString(Resource.String.permission_not_granted), Snackbar.LengthShort).Show();
                    }

                    break;
            }
        }

        private void ScanClicked()
        {
            string permissionCamera = Android.Manifest.Permission.Camera;

            if (ContextCompat.CheckSelfPermission(Activity, permissionCamera) == Android.Content.PM.Permission.Granted)
            {
                Scan();
            }
            else if (ShouldShowRequestPermissionRationale(permissionCamera))
            {
                Snackbar.Make(View, Activity.GetString(Resource.String.CameraAccessMedima), Snackbar.LengthIndefinite).SetAction(AppResources.DialogOk, v =>
                {
                    FragmentCompat.RequestPermissions(this, new string[] { permissionCamera }, ASK_PERMISSION_SCAN);
                }).Show();
            }
            else
            {
                FragmentCompat.RequestPermissions(this, new string[] { permissionCamera }, ASK_PERMISSION_SCAN);
            }
        }

        private void Scan()
        {

			// Scanning needs an autofocus camera; without one an alert is shown instead of opening
			// the scanner.
			if (Activity.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureCameraAutofocus))
			{
				var intent = new Intent(Activity, typeof(BarcodeScannerActivity));
				StartActivityForResult(intent, AddMedicineHelper.ScanRequest);
			}
			else
			{
				AddMedicineHelper.ShowNoFocusAlert(Activity);
			}
        }

		private void SearchClicked()
        {
			var intent = new Intent(Activity, typeof(MediPediaActivity));
            // MediPediaActivity reads this flag and passes it to its fragment.
            intent.PutExtra("FromMedicat", true);
            StartActivityForResult(intent, AddMedicineHelper.SearchRequest);
        }

        private void MedicineRequestDialogOwn()
        {
            // Products created here come back through NewMedicineCreated, without a reload.
            AddMedicineHelper.MedicineRequestDialog(Activity, NewMedicineCreated, true);
        }

        private void NewMedicineCreated(ILocalUserProduct m)
        {
            // The new row starts unchecked unless its Id is already in medicines.
            allMedicines.Add(m);
            AddMedicine(Inflater, llMedicines, m);
        }

        public void UserProductReplaced(bool success, UserProduct userProduct)
        {
            if (!success)
                return;
            // Failed replacements and products already listed by Id are ignored, so no row is
            // duplicated.
            if(allMedicines.Any(medicine => userProduct.Id == medicine.Id))
            {
                return;
            }

            NewMedicineCreated(userProduct);
        }
    }
}

/*
 * Shows the medicine selection step of a pharmacy order. Views are bound to a
 * NewOrderViewModelContainer scoped to the hosting activity, which shares one view model with
 * other fragments in that activity. The comment field writes into the view model's
 * MedicineSelectionPage on every change. Medicines added through the add helper, or through an Ok
 * result from the search or add screens, trigger a view model refresh followed by Reload. The next
 * button asks a hosting CustomOrderActivity to show the following fragment.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Components.Medicine;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.ViewModels;
using SelmeTia.ViewModels.MedicationOverview;
using SelmeTia.ViewModels.OrderStatus;
using System;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.Pharmacy.Order
{
    public class OrderMedicinesFragment : Fragment
    {
        private RecyclerView _medicineLv;
        private GeneralItemAdapter _medicijnenAdapter;
        private Button _noMedsButton;
        private Button btnNext;
        private MedicationOverviewViewModel _model;

        private EditText etZelfzorg;
        private View _header;
        private NewOrderViewModelContainer NewOrderViewModelContainer;
        private EventHandler<AdapterView.ItemClickEventArgs> clickaction;
        /// <summary>
        /// Null-safe so code that checks for a page can run before the container is resolved.
        /// </summary>
        private NewOrderViewModel ViewModel => NewOrderViewModelContainer?.ViewModel;

        public static OrderMedicinesFragment NewInstance()
        {
            return new OrderMedicinesFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.bestelling_fragment_medication, container, false);
            // Requesting the provider with the activity rather than the fragment returns the same
            // container instance to each fragment of that activity. The factory receives the
            // activity's intent when it has to create one.
            this.NewOrderViewModelContainer = Android.Arch.Lifecycle.ViewModelProviders.Of(this.Activity, new NewOrderViewModelFactory(this.Activity.Intent)).Get(Java.Lang.Class.FromType(typeof(NewOrderViewModelContainer))) as NewOrderViewModelContainer;

            _header = v.FindViewById(Resource.Id.Header);

            _medicineLv = v.FindViewById<RecyclerView>(Resource.Id.medicine);
            _medicineLv.SetLayoutManager(new LinearLayoutManager(Activity));
            BitmapHelpers.FilterColorImageView(Context, v.FindViewById<ImageView>(Resource.Id.ivDeviceIconRight), Resource.Color.colorPrimary);
            BitmapHelpers.FilterColorImageView(Context, v.FindViewById<ImageView>(Resource.Id.ivDeviceIconLeft), Resource.Color.colorPrimary);

            etZelfzorg = v.FindViewById<EditText>(Resource.Id.etZelfzorg);
            _noMedsButton = v.FindViewById<Button>(Resource.Id.no_meds_btn);
            _noMedsButton.Click += (s, e) =>
            {
                // Once the helper finishes adding a medicine, the callback refreshes the view
                // model's list before redrawing, so Reload sees the new entry.
                new AddMedicineHelper(this, p =>
                {
                    ViewModel.UpdateMedicines();
                    Reload();
                })
                {
                    ScanSingleMedicine = true,
                    DisableOwnInput = true
                }.ShowAddMedOptions();
            };

            btnNext = v.FindViewById<Button>(Resource.Id.btnNext);
            // Keeps the page comment in sync on every keystroke. When Reload sets the text, this
            // handler fires too and writes the same value back.
            etZelfzorg.TextChanged += (sender, args) =>
            {
                this.ViewModel.MedicineSelectionPage.Comment = etZelfzorg.Text;
            };
            SetClickActions();
            AnalyticsSDkHelper.Instance.LogEvent("pharmacy_order_flow_select_medicine");

            // Reload dereferences MedicineSelectionPage, so it only runs when the page exists.
            if (ViewModel?.MedicineSelectionPage != null)
            {
                Reload();
            }

            return v;
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Because && binds tighter than ||, each request code is paired with its own Ok check;
            // other results go to the base implementation.
            if (requestCode == (int)MedicineRequest.FromSearch && resultCode == (int)Android.App.Result.Ok || requestCode == (int)MedicineRequest.Add && resultCode == (int)Android.App.Result.Ok)
            {
                ViewModel.UpdateMedicines();
                Reload();
            }
            else
            {
                base.OnActivityResult(requestCode, resultCode, data);
            }
        }

        private void SetClickActions()
        {
            // The null-conditional call means a host that is not a CustomOrderActivity just
            // ignores the tap.
            btnNext.Click += (s, e) =>
            {
                (Activity as CustomOrderActivity)?.ShowNextFragment();
            };
        }

        /// <summary>
        /// The header is built from the pharmacy selected in PersonalInfo. A new adapter is set
        /// only when the page has at least one medicine, so with an empty list the earlier adapter,
        /// or none, stays in place.
        /// </summary>
        public void Reload()
        {
            var header = Header.ForPharmacy(PersonalInfo.Instance.SelectedPharmacy, "Eigen invoer");
            _header.FindViewById<TextView>(Resource.Id.HeaderTitle).Text = header.Title;
            _header.FindViewById<TextView>(Resource.Id.HeaderType).Text = header.Type;

            etZelfzorg.Text = ViewModel.MedicineSelectionPage.Comment;

            var medicinesPage = ViewModel.MedicineSelectionPage;
            if (medicinesPage.Medicines.Count > 0)
            {
                _medicijnenAdapter = new GeneralItemAdapter(new MedicationOverviewPopulator(medicinesPage.Medicines, Activity, Resource.Layout.medicatieoverview_item, selector: false, intakeId: null));
                _medicineLv.SetAdapter(_medicijnenAdapter);
            }
        }
    }
}

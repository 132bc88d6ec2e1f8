/*
 * Shows the user's medicines as a list, or an explanatory empty state when there are none, with a
 * floating action menu and an add link for adding medication. In the default mode adding goes
 * straight to MedicineSetupActivity. In selector mode the menu offers scanning and searching
 * through AddMedicineHelper, and the list rows receive the intake id. The list is rebuilt by
 * reloading MedicationOverviewViewModel in several cases: when the database connects, after a
 * medicine is added, after a successful add activity returns, and whenever UpdateMedicines is
 * called while this fragment's view exists.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Clans.Fab;
using SelmeTia.Models.UserDB;
using SelmeTia.Services;
using SelmeTia.ViewModels.InfoBubble;
using SelmeTia.ViewModels.MedicationOverview;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.GettingStarted;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Droid.Helpers;
using Android.App;
using Android.Widget;
using Android.Support.V4.App;
using Android.Content.PM;
using Android.Content;

namespace SelmeTia.Droid.Components.Medicine.Fragments
{
    public class MyProductsFragment : DataFragment, InfoBubbleFragment.ITypeProvider, FloatingActionMenu.IOnMenuToggleListener
    {
        /// <summary>
        /// Request codes checked in OnActivityResult; RequestAddMedicine is used when starting
        /// MedicineSetupActivity.
        /// </summary>
        private const int RequestAddMedicine = 2;
        private const int RequestScanMedicine = 13;
        private const int RequestMedicine = 14;

        private MedicationOverviewViewModel _model;
        private View _view;
        private bool _selector;
        private bool _activityInstance;
        private RecyclerView _rvMedicines;
        private string _intakeId;
        private FloatingActionMenu _addMedActionMenu;

        private AddMedicineHelper AddMedicineHelper;

        public static ILocalUserProduct newProduct;

        /// <summary>
        /// Static, so it outlives any instance; each fragment subscribes in OnCreateView and
        /// unsubscribes in OnDestroyView so it is not called after its view is gone.
        /// </summary>
        public static event System.Action MedicinesUpdated;
        public static void UpdateMedicines()
        {
            MedicinesUpdated?.Invoke();
        }

        public InfoBubbleType FragmentViewType => InfoBubbleType.MED_ADD;

        public MyProductsFragment()
        {

        }

        public MyProductsFragment(bool activityInstance)
        {
            _activityInstance = activityInstance;
        }

        /// <summary>
        /// Exact matches win overload resolution, so NewInstance and NewActivityInstance do not
        /// reach this constructor; NewSelectorInstance does and turns selector mode on.
        /// </summary>
        public MyProductsFragment(bool selector = false, string intakeId = null)
        {
            this._selector = selector;
            this._intakeId = intakeId;
        }

        public static MyProductsFragment NewInstance()
        {
            return new MyProductsFragment();
        }

        public static MyProductsFragment NewActivityInstance()
        {
            // Calls the single-bool constructor, which sets only the activity flag; selector mode
            // stays off.
            return new MyProductsFragment(true);
        }

        public static MyProductsFragment NewSelectorInstance(string intakeId)
        {
            return new MyProductsFragment(true, intakeId);
        }

        /// <summary>
        /// Setup flow is the default mode; selector mode turns it off.
        /// </summary>
        private bool ShowSetupFlow => !_selector;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _view = inflater.Inflate(Resource.Layout.overview_medication, container, false);

            // In selector mode scanning adds a single medicine; own input is disabled in both
            // modes.
            AddMedicineHelper = new AddMedicineHelper(this, UserProductAdded)
            {
                ScanSingleMedicine = _selector,
                DisableOwnInput = true
            };

            _view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar).Visibility = ViewStates.Gone;

            _model = new MedicationOverviewViewModel();

            _addMedActionMenu = _view.FindViewById<FloatingActionMenu>(Resource.Id.fabMenu);
            // In setup flow the menu is not animated because OnMenuToggle intercepts opening it
            // and starts the setup screen instead.
            _addMedActionMenu.Animated = !ShowSetupFlow;
            _addMedActionMenu.SetOnMenuToggleListener(this);

            if (ShowSetupFlow)
            {
                _view.FindViewById<FloatingActionButton>(Resource.Id.fabSearchMed).Visibility = ViewStates.Gone;
                _view.FindViewById<FloatingActionButton>(Resource.Id.fabScanMed).Visibility = ViewStates.Gone;
            }

            _view.FindViewById<FloatingActionButton>(Resource.Id.fabSearchMed).Click += (a, b) =>
            {
                // Both buttons first check the remote list of sunset features; when it contains
                // "add-medication" a toast is shown and nothing is added.
                if (SharedFirebaseConfigService.Instance
                    .SunsetDisabledFunctionality().Contains("add-medication"))
                {
                    Toast.MakeText(Activity, "Helaas is deze functionaliteit niet meer beschikbaar. We raden u aan over te stappen naar de nieuwe app.", ToastLength.Long).Show();
                    return;
                }
                Fb.Log("intake_medicine_fab_scan");
                AddMedThroughScanning();
            };
            _view.FindViewById<FloatingActionButton>(Resource.Id.fabScanMed).Click += (a, b) =>
            {
                if (SharedFirebaseConfigService.Instance
                    .SunsetDisabledFunctionality().Contains("add-medication"))
                {
                    Toast.MakeText(Activity, "Helaas is deze functionaliteit niet meer beschikbaar. We raden u aan over te stappen naar de nieuwe app.", ToastLength.Long).Show();
                    return;
                }
                Fb.Log("intake_medicine_fab_search");
                AddMedThroughSearch();
            };

            _view.FindViewById<FloatingActionMenu>(Resource.Id.fabMenu).SetClosedOnTouchOutside(true);

            // Remote config can hide the whole menu, but only in selector mode; in setup flow it
            // stays visible.
            if (RemoteconfigHelper.UxDeprecated("myproductsfragment:fab:frommoment") && !ShowSetupFlow)
            {
                _view.FindViewById<FloatingActionMenu>(Resource.Id.fabMenu).Visibility = ViewStates.Gone;
            }

            // The add link follows the same split as the menu: setup screen in the default mode,
            // helper options in selector mode.
            _view.FindViewById(Resource.Id.tvAdd).Click += (a, b) =>
            {
                if (ShowSetupFlow)
                {
                    StartActivityForResult(new Android.Content.Intent(Context, typeof(MedicineSetupActivity)), RequestAddMedicine);
                    return;
                }

                AddMedicineHelper.ShowAddMedOptions(!_selector);
            };

            PharmacyServiceHelper.Instance.SetPharmacyServiceBanner(this, Activity, _view.FindViewById<ViewGroup>(Resource.Id.flContainerBanner), "medicijnen");

            MedicinesUpdated += RefreshView;

            return _view;
        }

        public override void OnDestroyView()
        {
            MedicinesUpdated -= RefreshView;
            base.OnDestroyView();
        }

        public void UserProductAdded(ILocalUserProduct userProduct)
        {
            if (!_selector)
            {
                // Outside selector mode a new product goes on to prescription setup; the list is
                // refreshed in both modes.
                StartActivity(PrescriptionSetupActivity.NewIntent(Context, ConstructorType.NewUserProduct, userProduct.Id));
            }
            RefreshView();
        }

        public void RefreshView()
        {
            // Marshalled to the UI thread so UpdateMedicines can be raised from a background
            // thread; the fragment must still be attached, since Activity is used.
            Activity.RunOnUiThread(() =>
            {
                PopulateView();
            });
        }

        protected override void OnDatabaseConnected()
        {
            PopulateView();
        }

        /// <summary>
        /// async void, so callers do not wait; the views are switched only after the reload
        /// finishes. A count of zero shows the empty state and hides the list and request buttons;
        /// otherwise the list is shown and filled.
        /// </summary>
        private async void PopulateView()
        {
            await _model.Reload();

            if (_model.Medicines.Count < 1)
            {
                _view.FindViewById(Resource.Id.svList).Visibility = ViewStates.Gone;
                _view.FindViewById(Resource.Id.llNoProducts).Visibility = ViewStates.Visible;
                _view.FindViewById(Resource.Id.llRequestButtons).Visibility = ViewStates.Gone;

                ResourceHelper.GetInstance.PopulateFeatDescriptorView(
                    Activity.GetString(Resource.String.myproducts_title),
                    Activity.GetString(Resource.String.myproducts_desc),
                    Activity.GetString(Resource.String.myproducts_tooltip),
                    Resource.Drawable.ic_splash_nomedicines,
                    _view,
                    Context,
                    Resource.Color.med);
            }
            else
            {
                _view.FindViewById(Resource.Id.llNoProducts).Visibility = ViewStates.Gone;
                _view.FindViewById(Resource.Id.svList).Visibility = ViewStates.Visible;
                _view.FindViewById(Resource.Id.llRequestButtons).Visibility = ViewStates.Visible;
                PopulateMedicineOverview();
            }
        }

        private void PopulateMedicineOverview()
        {
            // The recycler view and adapter are created on the first non-empty populate. Later
            // calls only refresh the existing adapter, whose populator was given the same _model
            // that PopulateView has just reloaded.
            if (_rvMedicines == null)
            {
                _rvMedicines = _view.FindViewById<RecyclerView>(Resource.Id.rvMedication);
                var medicineLayoutManager = new LinearLayoutManager(Activity);
                medicineLayoutManager.Orientation = LinearLayoutManager.Vertical;
                _rvMedicines.SetLayoutManager(medicineLayoutManager);

                var adapter = new GeneralItemAdapter(new MedicationOverviewPopulator(_model, Activity, Resource.Layout.medicine_simple_row, _selector, _intakeId));

                _rvMedicines.SetAdapter(adapter);
                return;
            }

            (_rvMedicines.GetAdapter() as GeneralItemAdapter).Refresh();
        }

        private void AddMedThroughScanning()
        {
            _view.FindViewById<FloatingActionMenu>(Resource.Id.fabMenu).Close(true);
            AddMedicineHelper.AddMedThroughScanning(!_selector);
        }

        private void AddMedThroughSearch()
        {
            _view.FindViewById<FloatingActionMenu>(Resource.Id.fabMenu).Close(true);
            AddMedicineHelper.AddMedThroughSearch(!_selector);
        }
        private void MedicineRequestDialog()
        {
            _view.FindViewById<FloatingActionMenu>(Resource.Id.fabMenu).Close(true);
            AddMedicineHelper.MedicineRequestDialog(false);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            switch (requestCode)
            {
                case RequestAddMedicine:
                case RequestScanMedicine:
                case RequestMedicine:
                    {
                        // Only a successful result refreshes; additions from setup or scanning are
                        // logged to analytics, a plain medicine request is not.
                        if (resultCode == (int)Result.Ok)
                        {
                            if (requestCode != RequestMedicine)
                                AnalyticsSDkHelper.Instance.LogMedicineAdd();

                            RefreshView();
                        }
                    }
                    break;
                default:
                    break;
            }

            // Scanning refreshes on any result, so a successful scan refreshes twice and a
            // cancelled one once.
            if (requestCode == RequestScanMedicine)
            {
                RefreshView();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // For any request code, a granted first permission retries scanning; an empty or
            // denied result does nothing.
            if (grantResults != null && grantResults.Length > 0 && grantResults[0] == Permission.Granted)
            {
                AddMedicineHelper.AddMedThroughScanning(!_selector);
            }
        }

        public void OnMenuToggle(bool opened)
        {
            // In setup flow the menu never stays open: it is closed without animation and the
            // setup screen is started.
            if (ShowSetupFlow && opened)
            {
                _addMedActionMenu.Close(false);
                StartActivityForResult(new Android.Content.Intent(Context, typeof(MedicineSetupActivity)), RequestAddMedicine);
                return;
            }

            // Otherwise the menu button turns white while open and returns to the medicine colour
            // when closed.
            int newColorMenu = Resource.Color.med;
            if (opened)
                newColorMenu = Resource.Color.white;

            _addMedActionMenu.SetMenuButtonColorNormalResId(newColorMenu);
        }

    }
}

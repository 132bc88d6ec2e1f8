/*
 * Lists the user's pharmacy orders grouped by month, or shows an empty-state prompt, and offers
 * ways to start a new order. OnCreateView creates the PharmacyOrdersList and subscribes to its
 * Reloaded event, which redraws through LoadOrders on the UI thread. After the database connects,
 * LoadOrders runs once; later reloads come from OnActivityResult or UpdateOrderStatuses. The order
 * options offered depend on the service flags returned for the selected pharmacy by
 * EnabledPharmacyServices, and those flags are read again before each use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Clans.Fab;
using SelmeTia.ViewModels.InfoBubble;
using SelmeTia.Api;
using SelmeTia.Droid.Components.GettingStarted;
using SelmeTia.Droid.Components.Generic;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Components.Pharmacy.Adapters;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Components.Pharmacy.Order;

namespace SelmeTia.Droid.Components.Pharmacy.Fragments
{
    public partial class PharmacyOrderFragment : DataFragment, TabbedInterface, InfoBubbleFragment.ITypeProvider, FloatingActionMenu.IOnMenuToggleListener
    {
        /// <summary>
        /// The inflated root, kept so that LoadOrders can look up views when called later from the
        /// Reloaded handler.
        /// </summary>
        private Android.Views.View view;

        private PharmacyOrderMonthsAdapter Adapter;

        /// <summary>
        /// Created in OnCreateView; any call that uses it before then fails.
        /// </summary>
        public PharmacyOrdersList PharmacyOrderList;

        public const string KEY_PHARMACY_JSON = "naw_pharmacy_json";

        /// <summary>
        /// Tells the info-bubble code that this page is the order page.
        /// </summary>
        public ViewModels.InfoBubble.InfoBubbleType FragmentViewType => ViewModels.InfoBubble.InfoBubbleType.Order;

        public const int ACTION_GET_PHARMACY = 1;
        /// <summary>
        /// Holds the last flags read from EnabledPharmacyServices; null means no flags are known
        /// for the selected pharmacy.
        /// </summary>
        private Dictionary<string, bool> enabledPharmacyServices;

        public const int REQUEST_NEW_ORDER = 1;

        private Button btnChooseSubscribeSelmeTiaPharmacy;

        /// <summary>
        /// Localized labels cached in OnCreateView. They are used both as dialog and FAB text and
        /// as the key DoOrderOption compares against.
        /// </summary>
        private string _ownInputOrder;
        private string _linscriptumOrder;
        private string _photoOrder;
        private FloatingActionMenu _fabMenu;
        private bool OnPaused;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.fragment_pharmacy_orders, container, false);

            PharmacyOrderList = new PharmacyOrdersList();

            // Read from the Activity here because the labels are needed before any option dialog
            // can be shown.
            _ownInputOrder = Activity.GetString(Resource.String.Own_input_order);
            _linscriptumOrder = Activity.GetString(Resource.String.Linscriptum_order);
            _photoOrder = Activity.GetString(Resource.String.Photo_order);

            // The FAB menu is looked up in the activity layout, not in this fragment's view.
            _fabMenu = Activity.FindViewById<FloatingActionMenu>(Resource.Id.fab_menu);

            // Reload can finish off the UI thread, so the redraw is marshalled before any view is
            // touched.
            PharmacyOrderList.Reloaded += () =>
            {
                Activity.RunOnUiThread(() =>
                {
                    LoadOrders();
                });
            };

            // The empty-state button and the FAB both open the same option flow.
            view.FindViewById<Button>(Resource.Id.btn_new_order).Click += (a, b) =>
            {
                ShowNewOrderOptions();
            };

            view.FindViewById(Resource.Id.btn_new_order_fab).Click += (a, b) =>
            {
                ShowNewOrderOptions();
            };

            _fabMenu.SetOnMenuToggleListener(this);

            return view;
        }

        /// <summary>
        /// Reads the service flags before LoadOrders, because LoadOrders chooses between the prompt
        /// and the list for the selected pharmacy.
        /// </summary>
        protected override void OnDatabaseConnected()
        {
            enabledPharmacyServices = EnabledPharmacyServices;
            ShowFabButton(Activity);
            LoadOrders();
        }

        /// <summary>
        /// The getter returns null when no pharmacy (or Guid) is selected, or when PersonalInfo has
        /// no flag entry stored for that Guid; otherwise it returns
        /// PharmacyController.EnabledServices.
        /// </summary>
        public static Dictionary<string, bool> EnabledPharmacyServices
        {
            get
            {
                var selectedPharmacy = Models.UserDB.PersonalInfo.PersonalInfo.Instance.SelectedPharmacy;
                if (selectedPharmacy?.Guid == null ||
                    !Models.UserDB.PersonalInfo.PersonalInfo.Instance.PharmacyServicesEnabled.ContainsKey(
                        selectedPharmacy.Guid))
                {
                    return null;
                }

                return PharmacyController.EnabledServices;
            }
            // Stores the flags under the selected pharmacy's Guid and saves PersonalInfo; it needs
            // a selected pharmacy.
            set
            {
                var pharmacyServicesEnabled = Models.UserDB.PersonalInfo.PersonalInfo.Instance.PharmacyServicesEnabled;
                pharmacyServicesEnabled[Models.UserDB.PersonalInfo.PersonalInfo.Instance.SelectedPharmacy.Guid] = value;
                Models.UserDB.PersonalInfo.PersonalInfo.Instance.PharmacyServicesEnabled = pharmacyServicesEnabled;
                Models.UserDB.PersonalInfo.PersonalInfo.Instance.Save(true);
            }
        }

        /// <summary>
        /// Every assignment saves PersonalInfo straight away.
        /// </summary>
        private SelmeTia.Api.Pharmacy SelectedPharmacy
        {
            get
            {
                return Models.UserDB.PersonalInfo.PersonalInfo.Instance.SelectedPharmacy;
            }
            set
            {
                Models.UserDB.PersonalInfo.PersonalInfo.Instance.SelectedPharmacy = value;
                Models.UserDB.PersonalInfo.PersonalInfo.Instance.Save(true);
            }
        }

        /// <summary>
        /// Rebuilds the FAB menu from the current flags. With zero sections it returns before
        /// clearing, so existing buttons stay.
        /// </summary>
        public void PopulateFabMenu()
        {
            if (PharmacyOrderList.NumSections == 0)
            {
                return;
            }

            enabledPharmacyServices = EnabledPharmacyServices;
            _fabMenu.RemoveAllMenuButtons();

            if (enabledPharmacyServices == null)
            {
                return;
            }

            bool enabled;
            // Only email_repeat or ezorg_repeat add the own-input button here; selmetia_repeat
            // counts only in the dialog.
            if ((enabledPharmacyServices.TryGetValue("email_repeat", out enabled) && enabled) ||
                (enabledPharmacyServices.TryGetValue("ezorg_repeat", out enabled) && enabled)
            )
            {
                var fab = new FloatingActionButton(Context);
                Drawable icon = ContextCompat.GetDrawable(Context, Resource.Drawable.ic_pillbottle);
                BitmapHelpers.FilterColorDrawables(Context, icon, Resource.Color.white);
                fab.SetImageDrawable(icon);
                fab.SetColorNormalResId(Resource.Color.polished_pine);
                fab.SetColorRippleResId(Resource.Color.polished_pine_ripple);
                fab.SetColorPressedResId(Resource.Color.polished_pine_pressed);
                fab.LabelText = _ownInputOrder;
                fab.Click += (a, b) =>
                {
                    AddOrderCustom();
                };

                _fabMenu.AddMenuButton(fab);
            }
        }

        /// <summary>
        /// Switches the main FAB colour while the menu is open and back when it closes.
        /// </summary>
        public void OnMenuToggle(bool opened)
        {
            int newColorRes = Resource.Color.polished_pine;
            if (opened)
            {
                newColorRes = Resource.Color.polished_pine_open;
            }
            _fabMenu.SetMenuButtonColorNormalResId(newColorRes);
        }

        /// <summary>
        /// Builds the list of order types allowed by the pharmacy's flags, then either runs the
        /// only option or lets the user pick.
        /// </summary>
        private void ShowNewOrderOptions()
        {
            var alertDialogBuilder = new Android.Support.V7.App.AlertDialog.Builder(Context);

            List<String> options = new List<String>();

            enabledPharmacyServices = EnabledPharmacyServices;

            // Without flags for the selected pharmacy no dialog appears.
            if (enabledPharmacyServices == null)
            {
                return;
            }

            bool enabled;
            // Any one of the three repeat flags adds the single own-input option.
            if ((enabledPharmacyServices.TryGetValue("selmetia_repeat", out enabled) && enabled) ||
                (enabledPharmacyServices.TryGetValue("email_repeat", out enabled) && enabled) ||
                (enabledPharmacyServices.TryGetValue("ezorg_repeat", out enabled) && enabled)
            )
            {
                options.Add(_ownInputOrder);
            }

            if (enabledPharmacyServices.TryGetValue("linscriptum", out enabled) && enabled)
            {
                options.Add(_linscriptumOrder);
            }

            if (enabledPharmacyServices.TryGetValue("photo_prescription", out enabled) && enabled)
            {
                options.Add(_photoOrder);
            }

            // With exactly one option the dialog is skipped. With none the dialog still opens with
            // an empty item list.
            if (options.Count == 1)
            {
                DoOrderOption(options[0]);
                return;
            }
            string[] optionList = options.ToArray();

            alertDialogBuilder.SetTitle(Activity.GetString(Resource.String.Prescription_order));
            // e.Which indexes the same array that fills the dialog, so the tapped label is passed
            // back unchanged.
            alertDialogBuilder.SetItems(optionList, (sender, e) => DoOrderOption(optionList[e.Which]));

            Activity.RunOnUiThread((() =>
            {
                alertDialogBuilder.Show();
            }));
        }

        /// <summary>
        /// Matches by label text; only the own-input label starts an action.
        /// </summary>
        private void DoOrderOption(String option)
        {
            if (option.Equals(_ownInputOrder))
            {
                AddOrderCustom();
            }
        }

        private void AddOrderCustom()
        {
            // Started from this fragment so the result returns to its OnActivityResult under
            // REQUEST_NEW_ORDER.
            StartActivityForResult(SelmeTia.Droid.Components.Pharmacy.Order.CustomOrderActivity.GetIntent(Context), REQUEST_NEW_ORDER);
        }

        public override void OnPause()
        {
            base.OnPause();
            // Hides the activity's main FAB when this page pauses.
            ResourceHelper.GetInstance.HideMainFabButton(Activity);
        }

        /// <summary>
        /// Switches between the empty state and the month list, based on whether PharmacyOrderList
        /// has any sections.
        /// </summary>
        public void LoadOrders()
        {
            if (PharmacyOrderList.NumSections == 0)
            {
                view.FindViewById(Resource.Id.btn_new_order_fab).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.ll_recycler_view).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.llNoOrders).Visibility = ViewStates.Visible;

                var FeatureDescriptionView = view.FindViewById(Resource.Id.llFeatureDescription);
                var placeholder = view.FindViewById(Resource.Id.ll_placeholder);
                // Pharmacies whose name does not contain "selmetia" (any case) get the subscribe
                // prompt; a SelmeTia pharmacy, or no pharmacy, gets the generic placeholder.
                if (SelectedPharmacy != null && !(SelectedPharmacy.Name.ToLower().Contains("selmetia")))
                {
                    placeholder.Visibility = ViewStates.Gone;
                    FeatureDescriptionView.Visibility = ViewStates.Visible;
                    ResourceHelper.GetInstance.PopulateSelmeTiaPharmacyUSPViewForOrderTab(FeatureDescriptionView, Context);
                    btnChooseSubscribeSelmeTiaPharmacy = FeatureDescriptionView.FindViewById<Button>(Resource.Id.btnChooseSubscribeSelmeTiaPharmacy);
                    // Click is subscribed again on every empty-state load.
                    btnChooseSubscribeSelmeTiaPharmacy.Click += RegisterSelmeTiaPharmacy;
                }
                else
                {
                    placeholder.Visibility = ViewStates.Visible;
                    view.FindViewById(Resource.Id.llFeatureDescription).Visibility = ViewStates.Gone;
                    ResourceHelper.GetInstance.PopulateFeatDescriptorView(GetString(Resource.String.Easy_to_order), GetString(Resource.String.Request_prescription), GetString(Resource.String.Go_to_features), Resource.Drawable.pharmaphone, placeholder, Context);
                }


            }
            else
            {
                // A fresh layout manager and adapter are created on each load, so the list always
                // reflects the current PharmacyOrderList.
                var layoutManager = new Android.Support.V7.Widget.LinearLayoutManager(Activity);
                layoutManager.Orientation = Android.Support.V7.Widget.LinearLayoutManager.Vertical;
                var recyclerView = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.recyclerView_orderlist);
                recyclerView.SetLayoutManager(layoutManager);

                Adapter = new PharmacyOrderMonthsAdapter(PharmacyOrderList, Activity);

                recyclerView.SetAdapter(Adapter);

                view.FindViewById(Resource.Id.llNoOrders).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.ll_recycler_view).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.btn_new_order_fab).Visibility = ViewStates.Visible;

                // ShowFabButton currently has no body, so this call changes nothing.
                ShowFabButton(Activity);
            }
        }

        public void ShowFabButton(Activity activity)
        {
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == REQUEST_NEW_ORDER)
            {
                // Only a completed new order is logged and triggers a reload; a cancel leaves the
                // list as it is.
                if (resultCode == (int)Result.Ok)
                {
                    AnalyticsSDkHelper.Instance.LogEvent("pharmacy_order_flow_done");

                    PharmacyOrderList?.Reload();
                }
            }
        }

        /// <summary>
        /// Reloads the list and logs any exception instead of letting it reach the caller.
        /// </summary>
        public void UpdateOrderStatuses()
        {
            try
            {
                PharmacyOrderList.Reload();
            }
            catch (System.Exception e)
            {
                Logger.Log(e.ToString());
            }
        }

        public void Showed()
        {
        }

        /// <summary>
        /// Starts the order activity under REQUEST_NEW_ORDER and logs the start of the flow.
        /// </summary>
        public void OnClick(View v)
        {
            var intent = new Intent(Activity, typeof(PharmacyOrderActivity));
            AnalyticsSDkHelper.Instance.LogEvent("pharmacy_order_flow_new");
            StartActivityForResult(intent, REQUEST_NEW_ORDER);
        }
    }
}

/*
 * Shows the selected pharmacy in two pager tabs, information and orders, and keeps them in step
 * with the pharmacy stored in PersonalInfo. The view starts in a collapsed state with no tabs and
 * a hidden pager. Once the database connects, SetData decides whether a pharmacy exists and shows
 * the tabs. getPharmacyWithDetails then fetches the full record on a background task, saves it
 * through SelectedPharmacy, and refreshes both child fragments on the UI thread. The edit menu
 * opens PharmacyChooserActivity, and its result re-runs the fetch with a progress dialog. A new
 * order result refreshes only the order tab.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Api;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.PersonalInfo;
using Refit;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Views;

namespace SelmeTia.Droid.Components.Pharmacy.Fragments
{
    /// <summary>
    /// Tabbed host whose pages are built by CreateNewFragment and tracked by the base class; it
    /// also listens to page changes to log analytics events.
    /// </summary>
    public class PharmacyFragment : MedTabbedFragment, Android.Support.V4.View.ViewPager.IOnPageChangeListener
    {
        public const string KEY_PHARMACY_JSON = "naw_pharmacy_json";

        /// <summary>
        /// Also used by PharmacyChooserFragment when it starts the settings screen, so both paths
        /// end in the same OnActivityResult branch.
        /// </summary>
        public const int ACTION_GET_PHARMACY = 11;
        public const int REQUEST_NEW_ORDER = 12;

        /// <summary>
        /// The soft cast gives null when the registered fragment is not a PharmacyInfoFragment.
        /// </summary>
        private PharmacyInfoFragment PharmacyInfoFragment => RegisteredFragment(TabIdInfo) as PharmacyInfoFragment;
        private PharmacyOrderFragment PharmacyOrderFragment => RegisteredFragment(TabIdOrders) as PharmacyOrderFragment;

        public const int INFO_TAB = 1;
        public const int ORDER_TAB = 2;

        /// <summary>
        /// Zero-based pager positions shared by CreateNewFragment, GetTitle and OnPageSelected.
        /// </summary>
        public const int TabIdInfo = 0;
        public const int TabIdOrders = 1;

        private View view;
        public const string NAV_TO_TAB = "NavigateToTab";
        private AppBarLayout appBarLayout;

        #region Lifecycle

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {            
            view = inflater.Inflate(Resource.Layout.selmetia_fragment_pharmacy, container, false);
            appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.app_bar);
            // A freshly built view must not show the download dialog; only a result from the
            // chooser sets this flag.
            newPharmacy = false;

            // With no pharmacy selected there are no tabs to land on, so any requested start page
            // is dropped.
            if ((Activity as Generic.Activities.BaseActivity)?.IsDatabaseConnected == true && (SelectedPharmacy == null))
            {
                Arguments?.Remove(KEY_START_PAGE);
            }

            InitToolbar(view);
            InitTabs(view);
            Pager = view.FindViewById<Android.Support.V4.View.ViewPager>(Resource.Id.pager);

            // initialTab is static and consumed once, then reset to 0 so later views open on the
            // first tab. For example, initialTab = 1 opens the orders tab.
            if (initialTab != 0)
            {
                Pager.SetCurrentItem(initialTab, true);
                initialTab = 0;
            }

            Pager.SetOnPageChangeListener(this);
            var _view = view.FindViewById<global::Views.CustomViewPager>(Resource.Id.pager);
            // Called after view, appBarLayout and Pager are assigned, because SetPharmacyView uses
            // all three. The pager stays hidden until OnDatabaseConnected shows it.
            SetPharmacyView(false);
            _view.Visibility = ViewStates.Gone;

            AnalyticsSDkHelper.Instance.LogEvent("pharmacy_information_view");

            return view;
        }

        protected override void OnDatabaseConnected()
        {
            base.OnDatabaseConnected();
            SetData();
            var _view = View.FindViewById<global::Views.CustomViewPager>(Resource.Id.pager);
            _view.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Records whether a pharmacy exists and applies the matching layout. The network fetch
        /// starts only when a pharmacy is stored.
        /// </summary>
        private void SetData()
        {
            if (SelectedPharmacy != null)
            {
                pharmacyChosen = true;

                Activity.Title = SelectedPharmacy.Name;               

                getPharmacyWithDetails();
            }
            else
                pharmacyChosen = false;

            SetPharmacyView(pharmacyChosen);
        }

        /// <summary>
        /// Switches between the two layouts. With a pharmacy, swiping is on, the tab strip is shown
        /// and the app bar is expanded. Without one, all three are reversed and the title falls
        /// back to the generic pharmacy string.
        /// </summary>
        private void SetPharmacyView(bool hasPharmacy)
        {    
            if (hasPharmacy)
            {
                (Pager as global::Views.CustomViewPager).ScrollEnabled = true;
                view.FindViewById<Android.Support.Design.Widget.TabLayout>(Resource.Id.tab_layout).Visibility = ViewStates.Visible;
                appBarLayout.SetExpanded(true);
            }
            else
            {
                Activity.Title = GetString(Resource.String.Pharmacy);
                appBarLayout.SetExpanded(false);
                (Pager as global::Views.CustomViewPager).ScrollEnabled = false;
                view.FindViewById<Android.Support.Design.Widget.TabLayout>(Resource.Id.tab_layout).Visibility = ViewStates.Gone;
            }
        }
   
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            // Clearing first stops items already placed in the menu from piling up with this
            // fragment's own items.
            menu.Clear();
            inflater.Inflate(Resource.Menu.selmetia_pharmacy_toolbar_menu, menu);
        }

        #endregion

        #region Implementation abstract

        /// <summary>
        /// Matches the two tab positions, TabIdInfo and TabIdOrders.
        /// </summary>
        public override int NrOfPages => 2;

        public override Android.Support.V4.App.Fragment CreateNewFragment(int page)
        {
            if (page == TabIdInfo)
            {
                var infoFragment = new PharmacyInfoFragment() { Arguments = new Bundle() };
                infoFragment.Arguments.PutString("title", Activity.GetString(Resource.String.pharmacy_information));
                return infoFragment;
            }

            // Every page other than TabIdInfo gets the order fragment, so page 1 (and any
            // out-of-range page) becomes orders.
            var orderFragment = new PharmacyOrderFragment() { Arguments = new Bundle() };
            orderFragment.Arguments.PutString("title", Activity.GetString(Resource.String.pharmacy_orders));
            return orderFragment;
        }

        public override string GetTitle(int page)
        {
            if (page == TabIdInfo)
                return Activity.GetString(Resource.String.pharmacy_information);
            else
                return Activity.GetString(Resource.String.pharmacy_orders);
        }
        
        #endregion

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_edit_pharmacy)
            {
                var intent = new Intent(Activity, typeof(PharmacyChooserActivity));
                StartActivityForResult(intent, ACTION_GET_PHARMACY);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void InitToolbar(View view)
        {
            var activity = Activity as AppCompatActivity;
            var toolbar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            ((AppCompatActivity)Activity).SetSupportActionBar(toolbar);
            // The up and home buttons are enabled only when the host is not a SelmeTiaActivity.
            if (!(activity is SelmeTiaActivity)) { 
            ((AppCompatActivity)Activity).SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            ((AppCompatActivity)Activity).SupportActionBar.SetHomeButtonEnabled(true);
            }
        }

        protected void getPharmacyWithDetails()
        {
            // The blocking, non-cancelable dialog is shown only after a pharmacy was picked in the
            // chooser; an ordinary load fetches silently.
            if(newPharmacy)
                Activity.RunOnUiThread(() =>
                                            {
                                                if(progressDialog != null)
                                                    progressDialog.Dismiss();
                                                progressDialog = ProgressDialog.Show(Activity, Activity.GetString(Resource.String.downloading_pharmacy), Activity.GetString(Resource.String.cancel), true, true);
                                                progressDialog.SetCancelable(false);                                                
                                            }
            );

            // Runs off the UI thread, so every view change below is posted back with
            // RunOnUiThread. Activity may be null by then if the fragment was detached.
            Task.Run(async () =>
            {
                try
                {
                    // Read once so the null check and the Guid come from the same stored value.
                    var selectedPharmacy = SelectedPharmacy;

                    if (selectedPharmacy != null)
                    {
                        // No connection is signalled with a plain Exception, which ends up in the
                        // last catch and is only logged.
                        if (!Connectivity.CheckInternetAvailable())
                            throw new Exception();

                        // Pull pharmacy services from the API
                        selectedPharmacy = await MedApi.Instance().GetPharmacy(selectedPharmacy.Guid);

                        // The setter also saves PersonalInfo, so the fetched details are persisted
                        // before the tabs refresh.
                        SelectedPharmacy = selectedPharmacy;

                        // Update the fragments
                        Activity?.RunOnUiThread(() =>
                                                    {
                                                        // Errors while updating the UI, for instance when
                                                        // child fragments are not present, are swallowed
                                                        // here.
                                                        try
                                                        {
                                                            Activity.Title = selectedPharmacy.Name;
                                                            update();                                                            
                                                            progressDialog?.Dismiss();
                                                        }
                                                        catch { }
                                                    });
                    }
                                        
                }
                catch (ApiException e)
                {
                    // Only a 404 produces a user message; ApiExceptions with other status codes
                    // are caught and dropped.
                    if (e.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        Logger.Log("@getPharmacyWithDetails: Apotheek is onbekend");
                        Activity?.RunOnUiThread(()  =>
                                                    {
                                                        try { Toast.MakeText(Activity, "Apotheek is onbekend, kon informatie niet bijwerken.", ToastLength.Short).Show(); } catch { }                                                        
                                                    });
                    }                        
                }
                catch (Exception)
                {
                    Logger.Log("@getPharmacyWithDetails: Geen internet");
                }
                
                // Runs after every outcome, so the dialog is closed even when the fetch failed.
                Activity?.RunOnUiThread(() => 
                                            {
                                                try { progressDialog?.Dismiss(); } catch { }                                                
                                            }
                                        );

                newPharmacy = false;
            });
        }

        /// <summary>
        /// Backed by the PersonalInfo singleton; every set writes to storage through Save(true).
        /// </summary>
        public SelmeTia.Api.Pharmacy SelectedPharmacy
        {
            get => PersonalInfo.Instance.SelectedPharmacy;
            
            set
            {
                PersonalInfo.Instance.SelectedPharmacy = value;
                PersonalInfo.Instance.Save(true);
            }
        }
        
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode == ACTION_GET_PHARMACY)
            {
                // The result code is not checked; the branch depends only on whether a pharmacy is
                // now stored, so cancelling the chooser with an existing pharmacy still triggers a
                // refetch.
                if(SelectedPharmacy != null)
                {
                    newPharmacy = true;
                    pharmacyChosen = true;
                    getPharmacyWithDetails();
                    SetPharmacyView(true);
                }
            }

            if (requestCode == REQUEST_NEW_ORDER && resultCode == (int)Result.Ok)
            {
                // Order statuses are refreshed only when the order screen reports Result.Ok.
                PharmacyOrderFragment?.UpdateOrderStatuses();
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        private bool pharmacyChosen;

        /// <summary>
        /// Both child fragments are used without null checks, so this expects both tabs to be
        /// registered.
        /// </summary>
        public void update()
        {
            if(SelectedPharmacy != null) {
                updating = true;
                PharmacyInfoFragment.update();
                PharmacyOrderFragment.UpdateOrderStatuses();
                updating = false;
            }
        }

        private bool newPharmacy;
        /// <summary>
        /// Static, so it carries across fragment instances; OnCreateView applies it once and resets
        /// it.
        /// </summary>
        public static int initialTab = 0;
        private ProgressDialog progressDialog;

        private static bool updating;

        public override void OnResume()
        {
            base.OnResume();
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        public void RefreshAfterOrder()
        {
            PharmacyOrderFragment?.UpdateOrderStatuses();
        }

        #region Analytics

        #region Service view tracker

        void global::Android.Support.V4.View.ViewPager.IOnPageChangeListener.OnPageScrollStateChanged(int state)
        {
        }

        void global::Android.Support.V4.View.ViewPager.IOnPageChangeListener.OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        /// <summary>
        /// Logs one analytics event per tab; positions outside the two known tabs log nothing.
        /// </summary>
        void global::Android.Support.V4.View.ViewPager.IOnPageChangeListener.OnPageSelected(int position)
        {
            switch (position)
            {
                case TabIdInfo:
                    AnalyticsSDkHelper.Instance.LogEvent("pharmacy_information_view");
                    break;
                case TabIdOrders:
                    AnalyticsSDkHelper.Instance.LogEvent("pharmacy_orders_view");
                    break;
                default:
                    break;
            }

            // get the pager fragment
            var selmetia = PharmacyOrderFragment;
        }

        #endregion

        #endregion
    }
}

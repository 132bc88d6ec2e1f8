/*
 * Hosts the pharmacy reorder flow: a medicine-selection step followed by an overview step, both
 * backed by one NewOrderViewModelContainer from the activity-scoped ViewModel provider. GetIntent
 * packs the enabled services and an optional previous order id into extras, which
 * NewOrderViewModelFactory then reads. On each resume the activity listens for database-connection
 * changes. When connected, it loads the shared view model once and tells whichever step fragment
 * is showing to reload. ShowNextFragment moves from selection to overview and pushes onto the back
 * stack, so Back and Up return to the selection.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Helpers;
using Android.Arch.Lifecycle;
using SelmeTia.ViewModels;
using SelmeTia.Droid.Components.Pharmacy.Status;

namespace SelmeTia.Droid.Components.Pharmacy.Order
{
    [Activity(Label = "OrderActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, Exported = true)]
    public class CustomOrderActivity : SelmeTiaSecureActivity
    {       
        public const string SHOW_LIST = "showlist";
        public const string HAS_EZORG = "has_ezorg";
        public const string HAS_EMAIL = "has_email";
        public const string HAS_SELMETIA = "has_selmetia";
        public const string FROM_OLD_ORDER = "fromOldOrder";
        public const string ID_ORDER_HISTORY = "historyOrderId";
        public const string KEY_SELECTION = "selected_item";
        public const string KEY_CUSTOMER_NAME = "naw_customername";
        public const string KEY_CUSTOMER_ID = "naw_customerid";
        public const string KEY_CUSTOMER_DOB = "naw_dob";
        public const string KEY_CUSTOMER_EMAIL = "naw_email";
        public const string KEY_SEND_COPY = "send_copy";
        public const string KEY_DELIVERY_TYPE = "naw_delivery_type";

        /// <summary>
        /// Returns null when no enabled services are known, so callers must check before starting
        /// the activity. Example: orderId 42 gives showlist false, fromOldOrder true and
        /// historyOrderId 42; with no id, showlist is true and neither history extra is set.
        /// </summary>
        public static Intent GetIntent(Context context, int? orderId = null)
        {
            AnalyticsSDkHelper.Instance.LogEvent("pharmacy_order_flow_method");

            var services = PharmacyController.EnabledServices;
            if (services == null)
                return null;

            var intent = new Intent(context, typeof(CustomOrderActivity));
            intent.PutExtra(SHOW_LIST, !orderId.HasValue);
            // Each service flag is true only if its key exists and maps to true; a missing key
            // gives false rather than a lookup exception.
            intent.PutExtra(HAS_SELMETIA, services.ContainsKey("selmetia_repeat") && services["selmetia_repeat"]);
            intent.PutExtra(HAS_EZORG, services.ContainsKey("ezorg_repeat") && services["ezorg_repeat"]);
            intent.PutExtra(HAS_EMAIL, services.ContainsKey("email_repeat") && services["email_repeat"]);
            if (orderId.HasValue)
            {
                intent.PutExtra(FROM_OLD_ORDER, true);
                intent.PutExtra(ID_ORDER_HISTORY, orderId.Value);
            }

            return intent;
        }

        private NewOrderViewModelContainer NewOrderViewModelContainer;
        private NewOrderViewModel ViewModel => this.NewOrderViewModelContainer?.ViewModel;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.order_activity);

            // The provider creates the container through the factory only the first time for this
            // activity; fragments that ask with the same activity get this same instance.
            NewOrderViewModelContainer = ViewModelProviders.Of(this, new NewOrderViewModelFactory(Intent)).Get(Java.Lang.Class.FromType(typeof(NewOrderViewModelContainer))) as NewOrderViewModelContainer;

            // When launched from a notification carrying USERPRODUCT_ID, that notification is
            // cancelled; a missing notificationId cancels id 0.
            if (Intent.Extras != null && Intent.Extras.ContainsKey("USERPRODUCT_ID"))
            {
                int notificationId = Intent.GetIntExtra("notificationId", 0);
                var notificationMgr = GetSystemService(Context.NotificationService) as NotificationManager;
                notificationMgr.Cancel(notificationId);
            }

            var fragment = SupportFragmentManager.FindFragmentById(Resource.Id.container);
            // When the activity is recreated, the fragment manager restores the previous step, so
            // a new one is added only when the container is empty; this avoids two stacked steps.
            if (fragment == null)
            {
                if (ViewModel.ShowMedicineSelectionSection)
                {
                    fragment = new OrderMedicinesFragment();
                }
                else
                {
                    fragment = new OrderOverviewFragment();
                }

                var transaction = SupportFragmentManager.BeginTransaction();
                transaction.Add(Resource.Id.container, fragment);
                transaction.CommitAllowingStateLoss();
            }

            InitToolBar();
        }

        public override void OnBackPressed()
        {
            // A back stack entry exists only after ShowNextFragment has pushed the overview, so
            // Back returns to medicine selection; otherwise it leaves the flow.
            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                SupportFragmentManager.PopBackStack();
            }
            else
            {
                Finish();
            }
        }

        private void InitToolBar()
        {
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.my_toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetTitle(Resource.String.pharmacy_reorder_title);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            ShowLoginOrExplanation();

            // The immediate call covers a connection that was already established before this
            // resume, because the handler subscribed below would not fire for it.
            if (IsDatabaseConnected)
            {
                OnDatabaseConnectionChanged(true);
            }

            DatabaseConnectionChanged += OnDatabaseConnectionChanged;
        }

        protected override void OnPause()
        {
            // Unsubscribing here pairs with the subscription in OnResume, so the handler is not
            // attached twice after several resume cycles.
            DatabaseConnectionChanged -= OnDatabaseConnectionChanged;
            base.OnPause();
        }

        private void OnDatabaseConnectionChanged(bool isConnected)
        {
            if (isConnected)
            {
                // Load only reloads the view model the first time. The continuation runs on the UI
                // thread and refreshes whichever step is in the container, whether or not Load
                // completed normally, because the task's outcome is not checked.
                NewOrderViewModelContainer.Load().ContinueWith(t =>
                {
                    var fragment = SupportFragmentManager.FindFragmentById(Resource.Id.container);

                    if (fragment is OrderMedicinesFragment orderMedicinesFragment)
                        orderMedicinesFragment.Reload();

                    if (fragment is OrderOverviewFragment orderOverviewFragment)
                        orderOverviewFragment.Reload();


                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void ShowLoginOrExplanation()
        {
            LoginBarrier.ShowLoginBarrier(this, GetString(Resource.String.medicine_account_required_title), GetString(Resource.String.medicine_account_required_message));
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.OnBackPressed();
                return true;
            }

            // Any menu item other than Up closes the activity.
            Finish();
            return true;
        }

        public void ShowNextFragment()
        {
            var currentFrag = SupportFragmentManager.FindFragmentById(Resource.Id.container);
            ResourceHelper.HideKeyboard(this);

            // Only the medicine-selection step advances; from the overview this method does
            // nothing.
            if (currentFrag.GetType() == typeof(OrderMedicinesFragment))
            {
                // Pressed medicine select fragment
                if (!ViewModel.HasMedicinesSelected())
                {
                    new AlertDialog.Builder(this)
                        .SetMessage(GetString(Resource.String.pharmacy_medicine_missing))
                        .SetTitle("SelmeTia")
                        .SetPositiveButton(Android.Resource.String.Ok, (a, b) => {})
                        .Show();
                    return;
                }
                
                // we have at least 1 medicine
                ViewModel.ProcessCheckedMedicines();

                AnalyticsSDkHelper.Instance.LogEvent("profile_details_view");
                // NewInstance(true) makes the overview reload when its database connection
                // arrives. AddToBackStack lets Back return to selection, where the checked
                // medicines are still in the shared view model.
                var nextFragment = OrderOverviewFragment.NewInstance(true);
                var transaction = SupportFragmentManager.BeginTransaction();
                transaction.Replace(Resource.Id.container, nextFragment);
                transaction.AddToBackStack(null);
                transaction.CommitAllowingStateLoss();
            }
        }     
    }
}

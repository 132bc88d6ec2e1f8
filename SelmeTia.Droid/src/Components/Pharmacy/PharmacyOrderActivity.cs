/*
 * Starts a new order once the database is connected. Without a chosen pharmacy it first asks the
 * user to pick one through PharmacyChooserActivity. Then it checks that any of three ordering
 * services is on. Only then does it run the order wizard. The started flag makes the flow run once
 * per activity; it is kept in the saved state, so recreation does not start it again. The order
 * count taken before the wizard decides afterwards whether an order was sent.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Pharmacy.Order;
using SelmeTia.Models.UserDB.Order;
using SelmeTia.Models.UserDB.PersonalInfo;

namespace SelmeTia.Droid.Components.Pharmacy
{
    /// <summary>
    /// A new order from the order tab: checks that a pharmacy is chosen and that it takes orders through the app, then runs the
    /// order wizard (<see cref="CustomOrderActivity"/>) and hands its result back.
    /// </summary>
    [Activity(Label = "PharmacyOrderActivity")]
    public class PharmacyOrderActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// The two request codes tell the results of the wizard and the pharmacy chooser apart in
        /// OnActivityResult.
        /// </summary>
        private const int REQUEST_NEW_ORDER = 1;
        private const int REQUEST_CHOOSE_PHARMACY = 2;

        private bool started;
        /// <summary>
        /// Saved with the instance state because the activity may be recreated while the wizard is
        /// open, and the count must survive for the comparison afterwards.
        /// </summary>
        private int ordersBefore;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LayoutGenericFragmentHost);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetTitle(Resource.String.pharmacy_reorder_title);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            started = bundle?.GetBoolean("started", false) ?? false;
            ordersBefore = bundle?.GetInt("ordersBefore", 0) ?? 0;
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutBoolean("started", started);
            outState.PutInt("ordersBefore", ordersBefore);
            base.OnSaveInstanceState(outState);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // If the database is already connected, no change event will come, so the handler is
            // called directly.
            if (IsDatabaseConnected)
            {
                OnDatabaseConnectionChanged(true);
            }

            // Subscribed only while resumed and removed in OnPause, so the flow never starts while
            // the activity is paused.
            DatabaseConnectionChanged += OnDatabaseConnectionChanged;
        }

        protected override void OnPause()
        {
            DatabaseConnectionChanged -= OnDatabaseConnectionChanged;
            base.OnPause();
        }

        private void OnDatabaseConnectionChanged(bool isConnected)
        {
            // Ignores disconnects and any call after the flow has already started.
            if (!isConnected || started)
                return;

            // Set before any dialog, so a second connection event cannot show a second dialog.
            started = true;

            if (PersonalInfo.Instance.SelectedPharmacy == null)
            {
                new AlertDialog.Builder(this)
                    .SetTitle(Resource.String.pharmacy_reorder_title)
                    .SetMessage("Kies eerst uw apotheek, dan kunt u daar uw medicijnen bestellen.")
                    .SetPositiveButton(Resource.String.pharmacy_select_title, (a, b) =>
                    {
                        // The outcome is handled under REQUEST_CHOOSE_PHARMACY in
                        // OnActivityResult.
                        StartActivityForResult(new Intent(this, typeof(PharmacyChooserActivity)), REQUEST_CHOOSE_PHARMACY);
                    })
                    .SetNegativeButton(Android.Resource.String.Cancel, (a, b) => Finish())
                    .SetCancelable(false)
                    .Show();
                return;
            }

            StartOrder();
        }

        private void StartOrder()
        {
            var services = PharmacyController.EnabledServices;
            // True if any of the three keys exists with value true; for example {"email_repeat":
            // true} gives true, {"selmetia_repeat": false} alone gives false, and a null
            // dictionary gives false.
            var takesOrders = services != null
                && ((services.ContainsKey("selmetia_repeat") && services["selmetia_repeat"]) || (services.ContainsKey("ezorg_repeat") && services["ezorg_repeat"]) || (services.ContainsKey("email_repeat") && services["email_repeat"]));

            if (!takesOrders)
            {
                new AlertDialog.Builder(this)
                    .SetTitle(Resource.String.pharmacy_reorder_title)
                    .SetMessage("Uw apotheek biedt (nog) niet aan om medicijnen via SelmeTia te bestellen.")
                    .SetPositiveButton(Android.Resource.String.Ok, (a, b) => Finish())
                    .SetCancelable(false)
                    .Show();
                return;
            }

            // Counted just before the wizard starts, so any order added by the wizard shows as a
            // higher count.
            ordersBefore = OrderHistoryItem.GetAll().Count;
            StartActivityForResult(CustomOrderActivity.GetIntent(this), REQUEST_NEW_ORDER);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == REQUEST_CHOOSE_PHARMACY)
            {
                // Even an Ok result is treated as a cancel if no pharmacy was actually selected.
                if (resultCode == Result.Ok && PersonalInfo.Instance.SelectedPharmacy != null)
                {
                    StartOrder();
                }
                else
                {
                    Finish();
                }
                return;
            }

            if (requestCode == REQUEST_NEW_ORDER)
            {
                // The wizard closes without a result; an order more in the history means one was sent.
                var ordered = resultCode == Result.Ok || OrderHistoryItem.GetAll().Count > ordersBefore;
                // Example: 4 orders before, 5 after a wizard that returned Canceled gives Ok;
                // still 4 gives Canceled. The wizard's data is passed on either way.
                SetResult(ordered ? Result.Ok : Result.Canceled, data);
                Finish();
            }
        }
    }
}

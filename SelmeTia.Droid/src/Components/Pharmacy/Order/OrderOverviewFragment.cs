/*
 * Shows the order summary as a stack of section fragments, one per entry in the shared view
 * model's OverviewPage.Sections, and sends the order. The NewOrderViewModelContainer comes from
 * the same activity-scoped provider the activity uses, so it sees the medicines selected in the
 * previous step. Section fragments are built in OnCreateView when the page is already available,
 * or lazily by Reload, which then pushes each section's data into its fragment. SendOrder first
 * has the contact fragments save their input into the view model, then sends the order and reports
 * the outcome in a dialog.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Arch.Lifecycle;
using SelmeTia.ViewModels;
using SelmeTia.ViewModels.OrderStatus;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Components.Pharmacy.Status;

namespace SelmeTia.Droid.Components.Pharmacy.Order
{
    public class OrderOverviewFragment : SelmeTia.Droid.Components.Generic.Fragments.DataFragment
    {
        /// <summary>
        /// The Load argument requests one reload on the next database connection. ShowNextFragment
        /// passes true, while the first overview the activity creates directly has no arguments and
        /// relies on the activity's own reload.
        /// </summary>
        public static OrderOverviewFragment NewInstance(bool loadDirectly = false)
        {
            OrderOverviewFragment fragment = new OrderOverviewFragment();
            fragment.Arguments = new Bundle();
            fragment.Arguments.PutBoolean("Load", loadDirectly);
            return fragment;
        }

        private NewOrderViewModelContainer NewOrderViewModelContainer;
        private NewOrderViewModel NewOrderViewModel => this.NewOrderViewModelContainer?.ViewModel;
        private OverviewPage ViewModel => NewOrderViewModel.OverviewPage;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.order_overview, container, false);

            NewOrderViewModelContainer = ViewModelProviders.Of(Activity, new NewOrderViewModelFactory(Activity.Intent)).Get(Java.Lang.Class.FromType(typeof(NewOrderViewModelContainer))) as NewOrderViewModelContainer;

            if (ViewModel != null)
            {
                CreateFragments();
            }

            var showPrivacy = rootView.FindViewById<Button>(Resource.Id.btn_privacy);
            BitmapHelpers.ColorButtonDrawables(Context, showPrivacy, Resource.Color.ButtonBrand);
            showPrivacy.Click += (s, e) => {
                Components.Generic.Activities.WebActivity.ShowPrivacyView(Context, "https://www.pharmacy-reorder.example/privacy?utm_campaign=inapp&utm_medium=app&utm_source=selmetia_v1");
            };

            var orderButton = rootView.FindViewById<Button>(Resource.Id.btn_order);
            orderButton.Click += (s, e) => { SendOrder(); };

            return rootView;
        }

        /// <summary>
        /// Indexed like ViewModel.Sections, so slot i belongs to section i; a slot stays null when
        /// its section matches no case.
        /// </summary>
        private Android.Support.V4.App.Fragment[] fragments;
        private void CreateFragments()
        {
            fragments = new Android.Support.V4.App.Fragment[ViewModel.Sections.Length];

            var transaction = FragmentManager.BeginTransaction();
            for (int i = 0; i < ViewModel.Sections.Length; i++)
            {
                Android.Support.V4.App.Fragment fragment = null;
                switch (ViewModel.Sections[i])
                {
                    case OrderOverViewSection.Header:
                        fragment = HeaderFragment.NewInstance();
                        break;
                    // CustomerInfo and Address both use a ContactFragment; they differ only in the
                    // section data that Reload gives each one.
                    case OrderOverViewSection.CustomerInfo:
                        fragment = ContactFragment.NewInstance();
                        break;
                    case OrderOverViewSection.Address:
                        fragment = ContactFragment.NewInstance();
                        break;
                    case OrderOverViewSection.Medicines:
                        fragment = MedicinesFragment.NewInstance();
                        break;
                    case OrderOverViewSection.Comments:
                        fragment = CommentsFragment.NewInstance();
                        break;
                }

                if (fragment != null)
                {
                    // Each fragment is tagged with its section index, for example
                    // orderstatussection2 for the third section.
                    transaction.Add(Resource.Id.order_overview_fragment_container, fragment, "orderstatussection" + i);
                    fragments[i] = fragment;
                }
            }
          
            transaction.Commit();
        }

        protected override void OnDatabaseConnected()
        {
            // Arguments is null for the instance the activity creates directly, which reads as
            // false. After one reload the flag is cleared, so later connections don't repeat the
            // reload through this path.
            var loadDirectly = Arguments?.GetBoolean("Load", false) ?? false;
            if (loadDirectly)
            {
                Reload();
                Arguments.PutBoolean("Load", false);
            }
        }

        public void Reload()
        {
            // Covers the case where OnCreateView ran before the overview page existed; once built,
            // the fragments are reused and only refreshed.
            if (fragments == null && ViewModel != null)
            {
                CreateFragments();
            }

            for (var i = 0; fragments != null && i < fragments.Length; i++)
            {
                var fragment = fragments[i];

                // Example: Sections [Header, CustomerInfo, Address] sends HeaderSection to slot 0,
                // ContactInfoSection to slot 1 and AddressSection to slot 2. A null slot, or a
                // fragment of another type, fails the pattern match and is skipped.
                switch (ViewModel.Sections[i])
                {
                    case OrderOverViewSection.Header:
                        if (fragment is ISectionFragment<Header> header)
                            header.SetSectionData(ViewModel.HeaderSection);
                        break;
                    case OrderOverViewSection.CustomerInfo:
                        if (fragment is ISectionFragment<ContactInfo> customerInfo)
                            customerInfo.SetSectionData(ViewModel.ContactInfoSection);
                        break;
                    case OrderOverViewSection.Address:
                        if (fragment is ISectionFragment<ContactInfo> address)
                            address.SetSectionData(ViewModel.AddressSection);
                        break;
                    case OrderOverViewSection.Medicines:
                        if (fragment is ISectionFragment<List<SelmeTia.ViewModels.OrderStatus.Medicine>> medicines)
                            medicines.SetSectionData(ViewModel.MedicineSection);
                        break;
                    case OrderOverViewSection.Comments:
                        if (fragment is ISectionFragment<string> comments)
                            comments.SetSectionData(ViewModel.CommentsSection);
                        break;
                }
            }
        }

        private void SendOrder()
        {
            // Contact input is saved first so the edited customer details are in the view model
            // before it is sent; if no fragments were built, the loop does nothing.
            foreach (var fragment in fragments ?? new Android.Support.V4.App.Fragment[0])
                if (fragment is ContactFragment contactFragment)
                    contactFragment.SaveInput();

            var progressDialog = ProgressDialog.Show(Context, "Bezig met versturen", this.GetString(Resource.String.tip_waiting_message), true);
            
            // The continuation runs on the UI thread, so the progress dialog can be dismissed and
            // the result dialog shown there.
            NewOrderViewModel.SendOrder().ContinueWith(t =>
            {    
                progressDialog.Dismiss();

                var (success, title, message) = t.Result;

                new AlertDialog.Builder(Context)
                        .SetTitle(title)
                        .SetMessage(message)
                        .SetPositiveButton(Android.Resource.String.Ok, (a, b) => {
                            // Only a successful send closes the activity when the dialog is
                            // confirmed; on failure the overview stays open so the order can be
                            // sent again.
                            if (success)
                            {
                                Activity.Finish();
                            }
                        })
                        .Show();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}

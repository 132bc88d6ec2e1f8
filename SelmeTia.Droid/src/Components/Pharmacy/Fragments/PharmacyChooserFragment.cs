/*
 * Lets the user pick a pharmacy from a searchable list and hands the choice on to a settings
 * screen. It leans on its host PharmacyChooserActivity, which owns the pharmacy list, the toolbar
 * and the activity result. The fragment builds the adapter from that list, filters it as the
 * search text changes, and starts PharmacySettingsActivity with the tapped pharmacy's Guid. The
 * host can push a fresh list later through UpdatePharmacies.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using SelmeTia.Api;
using Android.Text;
using SelmeTia.Droid.Components.Pharmacy.Adapters;
using SelmeTia.Models.UserDB.PersonalInfo;
using System.Collections.Generic;

namespace SelmeTia.Droid.Components.Pharmacy.Fragments
{
    public class PharmacyChooserFragment : Fragment
    {
        private EditText etSearch;
        private ListView lvPharmacies;

        PharmacyChooserActivity activity;
        PharmacyAdapter adapter;

        /// <summary>
        /// Services switched on for the stored pharmacy, keyed by its Guid; null when no pharmacy
        /// is selected or the selected one has no Guid.
        /// </summary>
        public static Dictionary<string, bool> EnabledServices => PersonalInfo.Instance.SelectedPharmacy?.Guid == null 
            ? null 
            : PersonalInfo.Instance.PharmacyServicesEnabled[PersonalInfo.Instance.SelectedPharmacy.Guid];

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnAttach(Activity _activity)
        {
            base.OnAttach(_activity);
            // The cast throws if the fragment is attached to any other activity type, so this
            // fragment only works inside PharmacyChooserActivity.
            activity = (PharmacyChooserActivity)_activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.selmetia_fragment_pharmacychooser, container, false);

            // Toolbar
            var toolbar = Activity.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            // The toolbar is looked up on the host activity, not on the inflated view, so the host
            // layout must contain it.
            activity.SetSupportActionBar(toolbar);
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            SetHasOptionsMenu(true);

            lvPharmacies = view.FindViewById<ListView>(Resource.Id.lvPharmacies);
            adapter = new PharmacyAdapter(activity.Pharmacies, activity);
            lvPharmacies.Adapter = adapter;
            lvPharmacies.ItemClick += OnPharmacySelected;

            etSearch = view.FindViewById<EditText>(Resource.Id.search);
            // The text is re-filtered on every edit, so an empty box passes an empty string to the
            // filter.
            etSearch.AfterTextChanged += (sender, e) =>
            {
                adapter.Filter.InvokeFilter(etSearch.Text);
            };

            etSearch.RequestFocus();

            return view;
        }

        public override void OnResume()
        {
            // This local shadows the field and uses a soft cast, so a host of another type just
            // skips the title update.
            var activity = Activity as PharmacyChooserActivity;
            activity?.updateMenuTitle(this);
            base.OnResume();
        }

        public void OnPharmacySelected(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
        {
            var pharmacy = adapter[e.Position];

            var intent = new Intent(Context, typeof(PharmacySettingsActivity));
            intent.PutExtra("NEW_PHARMACY_GUID", pharmacy.Guid);
            // Started from the host activity, so the result returns under the same request code
            // that PharmacyFragment checks in OnActivityResult.
            activity.StartActivityForResult(intent, PharmacyFragment.ACTION_GET_PHARMACY);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    // Finishing the activity still falls through to the base handler, whose value
                    // is returned.
                    activity.Finish();
                    break;
            }

            return base.OnOptionsItemSelected(item); ;
        }

        /// <summary>
        /// The adapter is created in OnCreateView, so this must not run before the view exists.
        /// </summary>
        public void UpdatePharmacies()
        {
            adapter.UpdateList(activity.Pharmacies);
            adapter.NotifyDataSetChanged();
        }        
    }
}

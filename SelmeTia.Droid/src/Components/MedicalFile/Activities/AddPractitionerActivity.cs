/*
 * Lets the user find a healthcare provider by name, city and AGB, and returns the chosen
 * practitioner's id to the calling activity. Every text change in any of the three fields sends a
 * search with all three current values, and each successful search replaces the adapter's results.
 * Tapping a result opens the practitioner dialog prefilled from that provider, while the not-found
 * text opens it empty; saving sets the result and finishes. A failed search shows an indefinite
 * error snackbar, which the next successful search dismisses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using SelmeTia.Api;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.MedicalFile.Fragments;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.Services;
using SelmeTia.ViewModels;
using Object = Java.Lang.Object;

namespace SelmeTia.Droid.Components.MedicalFile.Activities
{
    [Activity(Label = "SelmeTia", ParentActivity = typeof(MedDosContentActivity))]
    public class AddPractitionerActivity : SelmeTiaSecureActivity
    {
        public const string KeyPractitionerId = "KeyPractitionerId";
        private readonly HealthCareProvidersService HealthCareProvidersService = new HealthCareProvidersService();

        private RecyclerView rvPractitionerResults;
        private EditText etName;
        private EditText etCity;
        private EditText etAgb;

        private HealthcareProvidersAdapter adapter;
        private Snackbar sbError;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_add_practitioner);

            rvPractitionerResults = FindViewById<RecyclerView>(Resource.Id.rv_practitioner_results);
            adapter = new HealthcareProvidersAdapter();
            adapter.ItemClick += provider =>
            {
                OpenDialog(PersonalInfoPractitioner.FromHealthcareProvider(provider));
            };
            rvPractitionerResults.SetAdapter(adapter);

            etName = FindViewById<EditText>(Resource.Id.et_name);
            etCity = FindViewById<EditText>(Resource.Id.et_city);
            etAgb = FindViewById<EditText>(Resource.Id.et_agb);
            etName.TextChanged += SendSearchQuery;
            etCity.TextChanged += SendSearchQuery;
            etAgb.TextChanged += SendSearchQuery;

            var tvPractitionerNotFound = FindViewById<TextView>(Resource.Id.tv_practitioner_not_found);
            // The hex colour is substituted into the string resource before the result is parsed
            // as HTML.
            tvPractitionerNotFound.TextFormatted =
                Html.FromHtml(Resources.GetString(Resource.String.healthcare_provider_not_found,
                    SelmeTiaColor.DischargeLetteringColor.ToHex()));

            tvPractitionerNotFound.Click += (sender, e) => OpenDialog();

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        private void OpenDialog(PersonalInfoPractitioner practitioner = null)
        {
            // A null argument falls back to a new, empty practitioner. The last callback is empty,
            // so when the dialog invokes it this screen stays open.
            MedicalDataFragment.ShowPractionerDialog(this,
                practitioner ?? new PersonalInfoPractitioner(),
                true,
                p =>
                {
                    // The caller reads the saved practitioner's Id from the KeyPractitionerId
                    // extra of this result.
                    var result = new Intent();
                    result.PutExtra(KeyPractitionerId, p.Id);
                    SetResult(Result.Ok, result);
                    Finish();
                },
                () => { });
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Finish returns to whichever activity started this one instead of starting the
            // declared parent activity.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void SendSearchQuery(object sender, TextChangedEventArgs e)
        {
            string name = etName.Text;
            string city = etCity.Text;
            string agb = etAgb.Text;
            HealthCareProvidersService.Search(name, city, agb).ContinueWith(t =>
            {
                // A cancelled search changes nothing on screen.
                if (t.IsCanceled)
                {
                    return;
                }

                if (t.IsFaulted)
                {
                    // While an error snackbar is still shown, a further failure keeps it rather
                    // than stacking a new one.
                    if (sbError != null && sbError.IsShown)
                    {
                        return;
                    }

                    sbError = Snackbar.Make(rvPractitionerResults, AppResources.HealthcareProviderSearchError, Snackbar.LengthIndefinite);
                    sbError.Show();
                }
                else if (t.IsCompletedSuccessfully)
                {
                    // A success clears any error left by an earlier failure before the new results
                    // are shown.
                    sbError?.Dismiss();
                    UpdateSearchResults(t.Result);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext()); // jump back to UI thread
        }

        private void UpdateSearchResults(List<HealthcareProvider> tResult)
        {
            adapter.HealthcareProviders = tResult;
        }
    }
}

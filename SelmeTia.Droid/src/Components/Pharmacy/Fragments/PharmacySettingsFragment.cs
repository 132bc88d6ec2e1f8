/*
 * Shows one pharmacy with its services and configuration options, lets the user switch services on
 * and off, and on confirmation stores the choice and sends it to the server. OnCreateView finds
 * the pharmacy GUID in the launching intent. With a GUID, the pharmacy is fetched from MedApi;
 * without one, the stored selection is used. Both paths call FillPharmacyViewsAndRetreiveServices,
 * which loads services through PharmacyController, either by a callback or by the ServicesUpdated
 * event, and then loads configuration options into two adapters. EnabledPharmacyServices is shared
 * with the services adapter, and VisibleConfigurationOptions is a cache rebuilt after each toggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using SelmeTia.Api;
using SelmeTia.Droid.Components.Pharmacy.Adapters;
using Android.Support.V7.App;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.Services;
using SelmeTia.Droid.Components.Generic.Activities;
using Android.Text;
using SelmeTia.Models;

namespace SelmeTia.Droid.Components.Pharmacy.Fragments
{
    public class PharmacySettingsFragment : Fragment
    {        
        // Views.
        Android.Views.View view;

        /// <summary>
        /// Shown while data loads. Together with the two panels below, it is switched by the Show*
        /// methods so that only one of the three is visible at a time.
        /// </summary>
        LinearLayout llPharmacyLoading;

        LinearLayout llNoPharmacySelected;
        LinearLayout llPharmacySettings;
        LinearLayout llPharmacySelect;

        TextView tvPharmacyNoServices;
        TextView tvPharmacyNoConfiguration;

        Button btnPharmacySelect;

        // Selected pharmacy
        private TextView tvPharmacyInfoName;
        private TextView tvPharmacyInfoTelephone;
        private TextView tvPharmacyInfoAddress;
        private TextView tvPharmacyInfoEmail;
        private LinearLayout cvPharmacyInfo;

        /// <summary>
        /// Non-null only when the activity was opened for a specific pharmacy, through a deep link
        /// path or the NEW_PHARMACY_GUID extra.
        /// </summary>
        private string pharmacyGUID;

        Api.Pharmacy selectedPharmacy;

        /// <summary>
        /// True when a GUID was found. RetrieveServices then loads services for that GUID alone
        /// instead of the user's current services.
        /// </summary>
        bool newPharmacy = false;

        /// <summary>
        /// Request code checked in OnActivityResult; any result for it closes the hosting activity.
        /// </summary>
        public const int ACTION_SELECT_OTHER_PHARMACY = 25;

        private List<PharmacyService> VisiblePharmacyServices;
        /// <summary>
        /// Maps service ID to whether it is enabled. The same instance is passed to the services
        /// adapter, flipped in ServiceToggled, and stored under the pharmacy GUID when finishing.
        /// </summary>
        public Dictionary<string, bool> EnabledPharmacyServices;
        private List<PharmacyConfigurationOption> pharmacyConfigurationOptions;
        /// <summary>
        /// Maps option ID to its value as a string. It is loaded from PersonalInfo for the selected
        /// pharmacy and handed to the configuration adapter.
        /// </summary>
        private Dictionary<string, string> pharmacyConfigurationOptionsSettings;

        private List<PharmacyConfigurationOption> _visibleConfigurationOptions;
        /// <summary>
        /// Built lazily from pharmacyConfigurationOptions and cached until it is set to null.
        /// Assigning null forces the next read to recompute it with the current enabled state.
        /// </summary>
        public List<PharmacyConfigurationOption> VisibleConfigurationOptions { 
            get
            {
                if(_visibleConfigurationOptions == null)
                {
                    _visibleConfigurationOptions = new List<PharmacyConfigurationOption>(pharmacyConfigurationOptions);
                    // Removes each option listed by any disabled service. Example: options A and
                    // B, with service S disabled and owning B, gives [A]. An option that no
                    // disabled service lists is kept. Each disabled key is looked up in
                    // VisiblePharmacyServices and the result is dereferenced, so every such key is
                    // expected to be a visible service.
                    _visibleConfigurationOptions.RemoveAll(option => EnabledPharmacyServices.Where(service => !service.Value && VisiblePharmacyServices.Find(s => s.ID == service.Key).ConfigurationOptions.Exists(o => o.ID == option.ID)).Count() > 0);
                }
                return _visibleConfigurationOptions;
            }
            set
            {
                _visibleConfigurationOptions = value;
            }
        } 

        public const string NEW_PHARMACY_GUID = "NEW_PHARMACY_GUID";

        PharmacyServicesAdapter pharmacyServicesAdapter;
        PharmacyConfigurationAdapter pharmacyConfigurationAdapter;

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated without attaching to the container; the view is returned at the end for the
            // framework to attach.
            view = inflater.Inflate(Resource.Layout.pharmacy_settings, container, false);

            SetHasOptionsMenu(true);

            FindViews();
            DefineClickActions();

            // The loading panel stays up until ShowPharmacyConfigurationsView or
            // ShowNoPharmacySelectedView replaces it.
            ShowLoadingScreen();

            // For a deep link whose path has at least three segments, the third segment is taken
            // as the GUID. Otherwise the GUID comes from the intent extra, which may be absent.
            if(Activity.Intent.Data != null && Activity.Intent.Data.PathSegments.Count > 2)
            { 
                pharmacyGUID = Activity.Intent.Data.PathSegments[2];
            }
            else
            {
                pharmacyGUID = Activity.Intent.GetStringExtra(NEW_PHARMACY_GUID);
            }

            newPharmacy = pharmacyGUID != null;

            if (newPharmacy)
            {
                // Runs without being awaited, so the views are filled only later, when the fetch
                // completes.
                TryToGetNewPharmacy();
                (Activity as AppCompatActivity)?.SupportActionBar.SetTitle(Resource.String.pharmacy_select_title);
            }
            else
            {
                // May be null, in which case the no-pharmacy panel is shown.
                selectedPharmacy = PersonalInfo.Instance.SelectedPharmacy;
                FillPharmacyViewsAndRetreiveServices();
            }

            return view;
        }

        void FindViews()
        {
            llPharmacyLoading = view.FindViewById<LinearLayout>(Resource.Id.llPharmacyLoading);

            llNoPharmacySelected = view.FindViewById<LinearLayout>(Resource.Id.llNoPharmacySelected);
            llPharmacySettings = view.FindViewById<LinearLayout>(Resource.Id.llPharmacySettings);

            tvPharmacyNoServices = view.FindViewById<TextView>(Resource.Id.tvPharmacyNoServices);
            tvPharmacyNoConfiguration = view.FindViewById<TextView>(Resource.Id.tvPharmacyNoConfiguration);

            btnPharmacySelect = view.FindViewById<Button>(Resource.Id.btnPharmacySelect);

            // Selected pharmacy
            tvPharmacyInfoName = view.FindViewById<TextView>(Resource.Id.tvPharmacyInfoName);
            tvPharmacyInfoEmail = view.FindViewById<TextView>(Resource.Id.tvPharmacyInfoEmail);
            tvPharmacyInfoAddress = view.FindViewById<TextView>(Resource.Id.tvPharmacyInfoAddress);
            tvPharmacyInfoTelephone = view.FindViewById<TextView>(Resource.Id.tvPharmacyInfoTelephone);
            cvPharmacyInfo = view.FindViewById<LinearLayout>(Resource.Id.cvPharmacyInfo);
        }

        void DefineClickActions() {
            btnPharmacySelect.Click += SelectPharmacy;
        }

        void FillPharmacyViewsAndRetreiveServices()
        {
            if(selectedPharmacy == null)
            {
                ShowNoPharmacySelectedView();
            }
            else
            {
                cvPharmacyInfo.Visibility = ViewStates.Visible;

                tvPharmacyInfoName.Text = selectedPharmacy.Name;
                tvPharmacyInfoAddress.Text = selectedPharmacy.Address + " " + selectedPharmacy.City;
                tvPharmacyInfoTelephone.Text = selectedPharmacy.Telephone;
                tvPharmacyInfoEmail.Text = selectedPharmacy.OrderEmail;
            }

            // Called even when no pharmacy is selected.
            RetrieveServices();
        }

        /// <summary>
        /// Declared async void, so every exception must be caught here. On failure, a dialog is
        /// shown that the user cannot dismiss, and its only button closes the activity.
        /// </summary>
        async void TryToGetNewPharmacy()
        {
            try
            {
                selectedPharmacy = await MedApi.Instance().GetPharmacy(this.pharmacyGUID);

                // The null-conditional skips UI work if the fragment lost its activity during the
                // await.
                Activity?.RunOnUiThread(() =>
                {
                    FillPharmacyViewsAndRetreiveServices();
                });
            }
            catch (Exception e)
            {
                Logger.Log(e);

                Activity?.RunOnUiThread(() =>
                {
                    var builder = new Android.App.AlertDialog.Builder(Activity);
                    builder.SetTitle(2131821470);
                    builder.SetMessage(2131821469);
                    builder.SetPositiveButton(Resource.String.no_back_button, (sender, args) => { Activity.Finish(); });
                    builder.SetCancelable(false);
                    builder.Show();
                });
            }            
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The up arrow closes the activity, and the item is still passed to the base
                // class.
                case Android.Resource.Id.Home:
                    Activity.Finish();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        // CLICK EVENTS

        public void SelectPharmacy(object sender, EventArgs eventArgs)
        {
            bool hasErrors = false;
            // The null-conditional comparison is false when options were never loaded, so
            // validation is skipped and hasErrors stays false.
            if (pharmacyConfigurationOptions?.Count > 0)
            {
                int optionIndex = 0;
                bool viewHasFocusSet = false;
                foreach (PharmacyConfigurationOption option in VisibleConfigurationOptions)
                {
                    string error = null;

                    EditText editText = null;
                    Switch switchOption = null;

                    if(editText != null)
                    {
                        if(string.IsNullOrEmpty(editText.Text) && option.IsRequired)
                        {
                            error = GetString(Resource.String.pharmacy_configuration_option_no_content);
                        }
                        else if(option.Regex != null && !Regex.IsMatch(editText.Text, option.Regex, RegexOptions.IgnoreCase))
                        {
                            error = GetString(Resource.String.pharmacy_configuration_option_no_regex_match);
                        }

                        if (error == null)
                        {
                            pharmacyConfigurationOptionsSettings[option.ID] = editText.Text;
                            Logger.Log(pharmacyConfigurationOptionsSettings[option.ID]);
                        }   
                        else
                        {
                            editText.SetError(error, null);
                            hasErrors = true;

                            if (!viewHasFocusSet)
                            {
                                editText.RequestFocus();
                                viewHasFocusSet = true;
                            }
                        }
                    }

                    if(switchOption != null)
                    {
                        pharmacyConfigurationOptionsSettings[option.ID] = switchOption.Checked.ToString();
                        Logger.Log(pharmacyConfigurationOptionsSettings[option.ID]);
                    }

                    optionIndex++;
                }
            }

            // Saving and the analytics event happen only when no option produced an error.
            if (!hasErrors)
            {
                FirebaseAnalyticsHelper.LogSelectedPharmacyUserEvent(Context, selectedPharmacy.Name);

                FinishPharmacySettingsFragment();
            }
        }

        /// <summary>
        /// Persisting and uploading run on a background task. The activity result and navigation
        /// below happen at once, without waiting for that task.
        /// </summary>
        void FinishPharmacySettingsFragment()
        {
            Task.Run(async () => {
                try
                {
                    PersonalInfo.Instance.SelectedPharmacy = selectedPharmacy;

                    var pharmacySelectedDates = PersonalInfo.Instance.PharmacySelectedDates;

                    // Records a selection date only the first time a GUID is chosen. Today's local
                    // date is labelled as UTC without any conversion.
                    if (!pharmacySelectedDates.ContainsKey(selectedPharmacy.Guid))
                    {
                        pharmacySelectedDates.Add(selectedPharmacy.Guid, DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Utc));
                        PersonalInfo.Instance.PharmacySelectedDates = pharmacySelectedDates;
                    }

                    var enabledServices = PersonalInfo.Instance.PharmacyServicesEnabled;

                    // Replaces any earlier service choices stored for this pharmacy with the
                    // current dictionary.
                    enabledServices[selectedPharmacy.Guid] = EnabledPharmacyServices;

                    PersonalInfo.Instance.PharmacyServicesEnabled = enabledServices;

                    var configurationOptions = PersonalInfo.Instance.ConfigurationOptionsSettings;

                    configurationOptions[selectedPharmacy.Guid] = pharmacyConfigurationOptionsSettings;

                    PersonalInfo.Instance.ConfigurationOptionsSettings = configurationOptions;

                    PersonalInfo.Instance.Save(true);

                    string pharmacyGuid = PersonalInfo.Instance.SelectedPharmacy.Guid;

                    // The request drops empty option values and keeps only enabled service IDs.
                    // Example: services {A:true, B:false} become [A], and configs {x:"1", y:""}
                    // become {x:"1"}.
                    await MedApi.Instance().UpdateUserInfo(new UserInfo()
                    {
                        PharmacyGuid = pharmacyGuid,
                        Configurations = PersonalInfo.Instance.ConfigurationOptionsSettings[pharmacyGuid].Where(config => !string.IsNullOrEmpty(config.Value)).ToDictionary(pair => pair.Key, pair => pair.Value),
                        PharmacyServices = PersonalInfo.Instance.PharmacyServicesEnabled[pharmacyGuid].Where(service => service.Value).Select(service => service.Key).ToList()
                    });

                    // Reached only when the upload did not throw.
                    SharedFirebaseConfigService.Instance.Disable();
                }
                catch (Exception e)
                {
                    // Failures are only logged; the user has already left the screen.
                    Logger.Log(e);
                }
            });
            
            // Reports OK to the caller whether or not the background save later succeeds.
            Activity.SetResult(Result.Ok);

            // When the activity came from a deep link, it navigates to the my-pharmacy path
            // instead of simply finishing.
            if(Activity.Intent.Data != null)
            {
                NavHelper.ToParentWithPath(Activity as AppCompatActivity, "/pharmacy/mypharmacy");
            }
            else
            {
                Activity.Finish();
            }
        }

        void RetrieveServices()
        {
            if (newPharmacy)
            {
                // Services for a pharmacy not yet selected arrive through the
                // TemporaryServicesLoaded callback.
                PharmacyController.LoadTemporaryServices(selectedPharmacy.Guid, TemporaryServicesLoaded, null);
            }
            else
            {
                // The handler is subscribed before UpdateServices is triggered so the completion
                // is not missed. The handler removes itself.
                PharmacyController.ServicesUpdated += PharmacyServicesUpdated;
                PharmacyController.UpdateServices(null);
            }

            // Shows the settings panel before the services arrive; ShowLoadedServices shows it
            // again once they do.
            ShowPharmacyConfigurationsView();
        }

        public void PharmacyServicesUpdated()
        {
            // Unsubscribes first, so only one update is handled and later updates do not rebuild
            // this screen.
            PharmacyController.ServicesUpdated -= PharmacyServicesUpdated;

            VisiblePharmacyServices = PharmacyController.VisiblePharmacyServices;
            EnabledPharmacyServices = PharmacyController.EnabledServices;

            // When the controller provides no list, the "no services" label is left unchanged.
            if (VisiblePharmacyServices != null)
            {
                SetVisibilityNoServicesAvailableView(VisiblePharmacyServices.Count <= 0);
            }

            // Without arguments, the controller resolves options for the user's current services.
            GetConfigurationOptions();

            ShowLoadedServices();
        }

        public void TemporaryServicesLoaded(List<PharmacyService> visibleServices, Dictionary<string, bool> enabledServices, List<PharmacyService> allServices)
        {
            VisiblePharmacyServices = visibleServices;
            EnabledPharmacyServices = enabledServices;

            // Passes the GUID and the temporary list, so options come from this pharmacy's
            // services rather than the stored ones.
            GetConfigurationOptions(selectedPharmacy.Guid, visibleServices);

            ShowLoadedServices();
        }

        void ShowLoadedServices()
        {
            PopulateServicesRecyclerView();
            ShowPharmacyConfigurationsView();
        }

        void PopulateServicesRecyclerView()
        {
            if (VisiblePharmacyServices != null)
            {
                // The adapter is built on the calling thread and attached to the RecyclerView on
                // the UI thread.
                pharmacyServicesAdapter = new PharmacyServicesAdapter(Activity, VisiblePharmacyServices, EnabledPharmacyServices);
                pharmacyServicesAdapter.Toggled += ServiceToggled;
                Activity.RunOnUiThread(() =>
                {
                    var rvServices = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.rvPharmacyServices);
                    rvServices.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(Activity));
                    rvServices.SetAdapter(pharmacyServicesAdapter);
                });
            }
        }

        /// <summary>
        /// Reached only through UpdateConfigurationOptionsAdapter, which already runs it on the UI
        /// thread.
        /// </summary>
        void PopulateConfigurationRecyclerView()
        {
            if(VisibleConfigurationOptions != null)
            {
                pharmacyConfigurationAdapter = new PharmacyConfigurationAdapter(Activity, VisibleConfigurationOptions, pharmacyConfigurationOptionsSettings);
                var rvConfiguration = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.rvPharmacyConfiguration);
                rvConfiguration.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(Activity));
                rvConfiguration.SetAdapter(pharmacyConfigurationAdapter);
            }
        }

        /// <summary>
        /// servicePos indexes VisiblePharmacyServices, so the adapter must list services in that
        /// same order.
        /// </summary>
        private void ServiceToggled(object sender, int servicePos)
        {
            try
            {
                // The cache is cleared first so that the adapter update below reads options
                // filtered by the new state.
                VisibleConfigurationOptions = null;

                PharmacyService service = VisiblePharmacyServices[servicePos];

                // Flipping an ID missing from the dictionary throws; the catch reports and logs
                // it, and nothing else changes.
                EnabledPharmacyServices[service.ID] = !EnabledPharmacyServices[service.ID];

                UpdateConfigurationOptionsAdapter();
            }
            catch(Exception e)
            {
                CrashReporting.Instance.Report(Activity, e);
                Logger.Log(e);
            }
        }

        public void GetConfigurationOptions(string pharmacyGuid = null, List<PharmacyService> optionalServices = null)
        {
            pharmacyConfigurationOptions = PharmacyController.GetConfigurationOptions(pharmacyGuid, optionalServices);
            // Reuses the dictionary stored for the selected pharmacy's GUID, so edits made through
            // the adapter change the stored settings object.
            pharmacyConfigurationOptionsSettings = PersonalInfo.Instance.ConfigurationOptionsSettings[selectedPharmacy.Guid];

            // With zero options, the "no configuration" label is shown; the adapter is still built
            // or updated.
            SetVisibilityNoConfigurationAvailableView(pharmacyConfigurationOptions.Count == 0);
            UpdateConfigurationOptionsAdapter();
        }

        /// <summary>
        /// The first call builds and attaches the adapter. Later calls push the recomputed options
        /// and settings into the existing adapter.
        /// </summary>
        public void UpdateConfigurationOptionsAdapter()
        {
            if(pharmacyConfigurationAdapter == null)
            {
                Activity.RunOnUiThread(() =>
                {
                    PopulateConfigurationRecyclerView();
                });
            }
            else
            {
                Activity.RunOnUiThread(() =>
                {
                    pharmacyConfigurationAdapter.UpdateModel(VisibleConfigurationOptions, pharmacyConfigurationOptionsSettings);
                });
            }            
        }

        void ShowLoadingScreen()
        {
            Activity.RunOnUiThread(() =>
            {
                llPharmacyLoading.Visibility = ViewStates.Visible;

                llPharmacySettings.Visibility = ViewStates.Gone;
                llNoPharmacySelected.Visibility = ViewStates.Gone;
            });
        }

        void ShowPharmacyConfigurationsView()
        {
            Activity.RunOnUiThread(() =>
            {
                llPharmacyLoading.Visibility = ViewStates.Gone;

                llPharmacySettings.Visibility = ViewStates.Visible;
                llNoPharmacySelected.Visibility = ViewStates.Gone;
            });
        }

        void ShowNoPharmacySelectedView()
        {
            Activity.RunOnUiThread(() =>
            {
                llPharmacyLoading.Visibility = ViewStates.Gone;

                llPharmacySettings.Visibility = ViewStates.Gone;
                llNoPharmacySelected.Visibility = ViewStates.Visible;
            });
        }

        void SetVisibilityNoServicesAvailableView(bool visible)
        {
            Activity.RunOnUiThread(() =>
            {
                tvPharmacyNoServices.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        void SetVisibilityNoConfigurationAvailableView(bool visible)
        {
            Activity.RunOnUiThread(() =>
            {
                tvPharmacyNoConfiguration.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Any result for this request code closes the activity, whatever the result code.
            if(requestCode == ACTION_SELECT_OTHER_PHARMACY)
            {
                Activity.Finish();
            }
        }
    }
}

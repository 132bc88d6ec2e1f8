/*
 * Shows one pharmacy configuration option, reached through a dynamic link, for the selected
 * pharmacy and keeps the user's value for it. Reload makes sure pharmacy services are loaded,
 * finds the option by its ID and assigns ConfigurationOption, which fills the title and any value
 * stored earlier. The user's value is checked against the option's regex, and Save writes it to
 * PersonalInfo under the pharmacy's Guid and the option ID. CompleteConfiguration turns on the
 * linked service for that pharmacy and logs an event, while SkipConfiguration only logs one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SelmeTia.Api;
using SelmeTia.Models;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.ViewModels.DynamicLink
{
    public class DynamicLinkConfigurationOptionViewModel : ViewModel
    {
        public string SubTitle { get; set; } = AppResources.WelcomAtSelmeTia;
        public string Title { get; set; }
        public string Description { get; set; }
        private string _configurationOptionValue;
        public string ValueDescription { get; set; }
        public string ConfigurationOptionTitle { get; set; }

        /// <summary>
        /// The setter keeps HasValue in step with the text, and that setter is the only place
        /// HasValue changes.
        /// </summary>
        public string ConfigurationOptionValue
        {
            get { return _configurationOptionValue; }
            set
            {
                _configurationOptionValue = value;
                HasValue = !value.IsNullOrEmpty();
            }
        }

        public bool HasValue { get; private set; } = false;

        public bool IsValidValue
        {
            get
            {
                return CheckValueValidity(ConfigurationOptionValue);
            }
        }

        /// <summary>
        /// Regex.Match is not anchored, so any matching substring passes unless the pattern anchors
        /// itself: with pattern \d+ the value "ab12" succeeds. A null value is matched as an empty
        /// string, and an option without a pattern accepts anything.
        /// </summary>
        public bool CheckValueValidity(string value)
        {
            if (!ConfigurationOption.Regex.IsNullOrEmpty())
            {
                var regexMatch = Regex.Match(value ?? "", ConfigurationOption.Regex);
                return regexMatch.Success;
            }
            return true;
        }

        /// <summary>
        /// Returns true in every path. When pharmacy services were never loaded it returns at once,
        /// without enabling the service or logging.
        /// </summary>
        public async Task<bool> CompleteConfiguration(ValidatePhoneNumberDelegate validatePhoneNumber)
        {   
            if(PharmacyController.PharmacyServices == null)
                return true;

            EnableService(PharmacyServiceId);
            // When no logger is set, the null-conditional call skips logging.
            AnalyticsLoggerDelegate.LogEvent?.Invoke("dynamic_link_configuration_option_completed",
                    logParams: new Dictionary<string, string>
                    {
                        ["service_id"] = PharmacyServiceId,
                        ["configuration_option_id"] = PharmacyConfigurationOptionId
                    });
            return true;
        }

        /// <summary>
        /// Records the skip only; no setting or value is stored.
        /// </summary>
        public void SkipConfiguration()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("dynamic_link_configuration_option_skipped",
                    logParams: new Dictionary<string, string>
                    {
                        ["service_id"] = PharmacyServiceId,
                        ["configuration_option_id"] = PharmacyConfigurationOptionId
                    });
        }

        /// <summary>
        /// Sets the service's flag to true in the selected pharmacy's map, adding the entry if it
        /// is absent. It then assigns the maps back to PersonalInfo and saves. It does nothing
        /// without a service ID or a selected pharmacy.
        /// </summary>
        private void EnableService(string serviceId)
        {
            var selectedPharmacy = PersonalInfo.Instance.SelectedPharmacy;

            if (serviceId == null || selectedPharmacy == null)
                return;

            var settings = PersonalInfo.Instance.PharmacyServicesEnabled;
            var pharmacySettings = settings[selectedPharmacy.Guid];

            if (pharmacySettings.ContainsKey(serviceId))
                pharmacySettings[serviceId] = true;
            else
                pharmacySettings.Add(serviceId, true);

            settings[selectedPharmacy.Guid] = pharmacySettings;
            PersonalInfo.Instance.PharmacyServicesEnabled = settings;
            PersonalInfo.Instance.Save();
        }
        /// <summary>
        /// Set by the constructor; used as the key for the stored value and as a parameter in the
        /// logged events.
        /// </summary>
        public string PharmacyConfigurationOptionId;
        public string PharmacyServiceId;
        private SelmeTia.Models.PharmacyConfigurationOption _configurationOption;

        public DynamicLinkConfigurationOptionViewModel(string pharmacyConfigurationOptionId, string pharmacyServiceId)
        {
            PharmacyConfigurationOptionId = pharmacyConfigurationOptionId;
            PharmacyServiceId = pharmacyServiceId;
        }

        /// <summary>
        /// Returns null when no pharmacy is selected, loading services fails or no option has the
        /// requested ID. Title and Description are set before the lookup, so they change even when
        /// it returns null.
        /// </summary>
        private async Task<PharmacyConfigurationOption?> LoadConfigurationOption()
        {
            Pharmacy? selectedPharmacy = PersonalInfo.Instance.SelectedPharmacy;
            if (selectedPharmacy == null)
                return null;

            Title = string.Format(AppResources.OnBehalfOfX,
                selectedPharmacy.Name);
            Description = selectedPharmacy.DynamicLinkWelcomeText;

            // If pharmacy services have not yet been loaded then load them now.
            if (PharmacyController.PharmacyServices == null)
            {
                var failed = false;
                // Any call of the failure callback counts as failure, whatever status code it
                // passes.
                await PharmacyController.UpdateServices((HttpStatusCode _) => 
                    failed = true);
                if (failed)
                    return null;
            }

            var configurationOptions = PharmacyController.GetConfigurationOptions(selectedPharmacy.Guid);
            // Exists guards the following First, which therefore cannot throw for a missing ID.
            if(configurationOptions.Exists(o => o.ID == PharmacyConfigurationOptionId))
            {
                return configurationOptions.First(o => o.ID == PharmacyConfigurationOptionId);
            }
            return null;
        }

        /// <summary>
        /// Besides storing the option, the setter copies its title and loads this option's stored
        /// value for the selected pharmacy. When none is stored it sets the value to null, which
        /// clears HasValue.
        /// </summary>
        private SelmeTia.Models.PharmacyConfigurationOption ConfigurationOption
        {
            get
            {
                return _configurationOption;
            }
            set
            {
                _configurationOption = value;
                ConfigurationOptionTitle = value.Title;
                var selectedPharmacy = PersonalInfo.Instance.SelectedPharmacy;
                // Without a pharmacy or an option ID, the previous value is left as it was.
                if (selectedPharmacy == null || PharmacyConfigurationOptionId == null)
                    return;

                var optionsSettings =
                    PersonalInfo.Instance.ConfigurationOptionsSettings[selectedPharmacy.Guid];
                if(optionsSettings.ContainsKey(PharmacyConfigurationOptionId))
                {
                    ConfigurationOptionValue = optionsSettings[PharmacyConfigurationOptionId];
                }
                else
                {
                    ConfigurationOptionValue = null;
                }
            }
        }

        public async override Task Reload()
        {
            // Task.Run unwraps the inner async task, so option is the loaded result. When it is
            // null, the view model's properties stay unchanged.
            var option = await Task.Run(() => LoadConfigurationOption());
            if(option.HasValue)
            {
                ConfigurationOption = option.Value;
                ValueDescription = option.Value.Description;
            }
        }

        /// <summary>
        /// Stores the current value, which may be null, under the option ID for the selected
        /// pharmacy and saves PersonalInfo. It does nothing when either is missing and always
        /// returns a completed task.
        /// </summary>
        public override Task Save()
        {
            Pharmacy selectedPharmacy = PersonalInfo.Instance.SelectedPharmacy;
            if(PharmacyConfigurationOptionId != null && selectedPharmacy != null)
            {
                var configurationOptionsSettings = PersonalInfo.Instance.ConfigurationOptionsSettings;
                var settings = configurationOptionsSettings[selectedPharmacy.Guid];
                if (settings.ContainsKey(PharmacyConfigurationOptionId))
                    settings[PharmacyConfigurationOptionId] = ConfigurationOptionValue;
                else
                    settings.Add(PharmacyConfigurationOptionId, ConfigurationOptionValue);
                configurationOptionsSettings[selectedPharmacy.Guid] = settings;
                PersonalInfo.Instance.ConfigurationOptionsSettings = configurationOptionsSettings;
                PersonalInfo.Instance.Save();
            }
            return Task.Delay(0);
        }

        /// <summary>
        /// Callback type that receives a TaskCompletionSource&lt;bool&gt; to complete.
        /// </summary>
        public delegate void ValidatePhoneNumberDelegate(TaskCompletionSource<bool> completionSource);

    }
}

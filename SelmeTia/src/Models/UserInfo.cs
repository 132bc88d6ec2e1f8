/*
 * Builds the user info serialised for the selected pharmacy: a UserInfo reads the pharmacy, its
 * enabled services and its configuration values from the PersonalInfo singleton when it is
 * constructed. PharmacyConfigurationOption describes one configurable field whose validator
 * string, split on '|', gives both its value type (first part) and whether it is required.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
using System.Linq;

using SelmeTia.Models.UserDB.PersonalInfo;

namespace SelmeTia.Models
{
    public struct PharmacyConfigurationOption
    {
        public const string PhoneNumberID = "phonenumber";

        [JsonProperty(PropertyName = "id")]
        public string ID;

        [JsonProperty(PropertyName = "name")]
        public string Title;

        [JsonProperty(PropertyName = "description")]
        public string Description;

        [JsonProperty(PropertyName = "persisted")]
        public bool Persisted;

        [JsonProperty(PropertyName = "regex")]
        public string Regex;

        [JsonProperty(PropertyName = "validator")]
        public string ValidatorString;

        [JsonIgnore]
        public bool HasValidator => !string.IsNullOrEmpty(ValidatorString);

        /// <summary>
        /// Throws when ValidatorString is null; ConfigurationType checks HasValidator before using
        /// it.
        /// </summary>
        [JsonIgnore]
        public string[] Validations => ValidatorString.Split('|');

        /// <summary>
        /// A substring check on the whole string, so "string|required" is required, and so is any
        /// part that merely contains the word.
        /// </summary>
        [JsonIgnore]
        public bool IsRequired => HasValidator && ValidatorString.Contains("required");

        [JsonIgnore]
        public ConfigurationParsedType ConfigurationType
        {
            get
            {
                if (HasValidator)
                {
                    // Only the first part decides the type. Example: "integer|required" gives Int,
                    // "required|integer" falls to the default String, and an empty validator gives
                    // None.
                    switch (Validations[0])
                    {
                        case "string":
                            return ConfigurationParsedType.String;
                        case "integer":
                            return ConfigurationParsedType.Int;
                        case "boolean":
                            return ConfigurationParsedType.Bool;
                        default:
                            return ConfigurationParsedType.String;
                    }
                }
                else
                {
                    return ConfigurationParsedType.None;
                }
            }
        }
    }

    public class UserInfo
    {
        [JsonProperty(PropertyName = "pharmacy")]
        public string PharmacyGuid;

        [JsonProperty(PropertyName = "pharmacy_services")]
        public List<string> PharmacyServices;

        [JsonProperty(PropertyName = "configuration")]
        public Dictionary<string,string> Configurations;

        /// <summary>
        /// A snapshot taken at construction; later changes in PersonalInfo aren't reflected.
        /// </summary>
        public UserInfo()
        {
            var selectedPharmacy = PersonalInfo.Instance.SelectedPharmacy;
            var pharmacyServices = PersonalInfo.Instance.PharmacyServicesEnabled;
            var configurationOptionsSetting = PersonalInfo.Instance.ConfigurationOptionsSettings;

            // With no selected pharmacy all three fields stay null.
            PharmacyGuid = selectedPharmacy?.Guid;

            // Services are held per pharmacy as name to enabled flag, and only enabled names are
            // kept. Example: {a: true, b: false} gives [a]. A pharmacy without an entry leaves
            // PharmacyServices null rather than empty.
            if (selectedPharmacy != null && pharmacyServices.ContainsKey(selectedPharmacy.Guid))
            {
                PharmacyServices =
                pharmacyServices[selectedPharmacy.Guid]
                    .Where(service => service.Value)
                    .Select(service => service.Key)
                    .ToList();
            }

            if (selectedPharmacy != null && configurationOptionsSetting.ContainsKey(selectedPharmacy.Guid))
            {
                // Drops settings with null or empty values, so cleared fields are left out of the
                // serialised result rather than sent empty.
                Configurations =
                configurationOptionsSetting[selectedPharmacy.Guid]
                    .Where(config => !string.IsNullOrEmpty(config.Value))
                    .ToDictionary(pair => pair.Key, pair => pair.Value);

            }

        }
    }
}

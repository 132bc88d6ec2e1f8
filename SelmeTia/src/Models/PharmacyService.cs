/*
 * A pharmacy service in its JSON form: Newtonsoft maps the snake_case keys to the fields, with
 * "name" going to Title. Missing keys leave the defaults, null or false.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelmeTia.Models
{
    public class PharmacyService
    {
        [JsonProperty(PropertyName = "id")]
        public string ID;

        [JsonProperty(PropertyName = "name")]
        public string Title;

        [JsonProperty(PropertyName = "always_on")]
        public bool AlwaysOn;

        [JsonProperty(PropertyName = "on_by_default")]
        public bool OnByDefault;

        [JsonProperty(PropertyName = "show_to_user")]
        public bool ShowToUser;

        [JsonProperty(PropertyName = "configuration_options")]
        public List<PharmacyConfigurationOption> ConfigurationOptions;
    }
}

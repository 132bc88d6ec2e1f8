/*
 * Collects a user's feedback message together with device, app and install details for JSON
 * submission. The constructor swaps the literal default "unknown" for the localized unknown text,
 * stamps both install dates from LocalDefaults.Instance in local time, and turns the optional
 * TestFlight flag into a "true" or "false" string.
 */
using Newtonsoft.Json;
using System;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Models.Helpers
{
    public class Feedback
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
        [JsonProperty(PropertyName = "feedback")]
        public string FeedbackText { get; set; }
        [JsonProperty(PropertyName = "os")]
        public string OS { get; set; }
        [JsonProperty(PropertyName = "os_version")]
        public string OsVersion { get; set; }
        [JsonProperty(PropertyName = "model")]
        public string Model { get; set; }
        [JsonProperty(PropertyName = "app_version")]
        public string AppVersion { get; set; }
        [JsonProperty(PropertyName = "app_version_code")]
        public string AppVersionCode { get; set; }
        [JsonProperty(PropertyName = "first_install_date")]
        public string FirstInstallDate { get; set; }
        [JsonProperty(PropertyName = "version_install_date")]
        public string VersionInstallDate { get; set; }
        [JsonProperty(PropertyName = "api_username")]
        public string ApiUsername { get; set; }
        [JsonProperty(PropertyName = "is_testflight")]
        public string IsTestFlight { get; set; }

        /// <summary>
        /// os, osVersion, model and appVersion must not be null, since Equals is called on each of
        /// them. Only the exact lowercase "unknown" is replaced, and appVersionCode keeps its "0"
        /// default untranslated.
        /// </summary>
        public Feedback(string name, 
                        string email, 
                        string feedback, 
                        string os = "unknown", 
                        string osVersion = "unknown",
                        string model = "unknown",
                        string appVersion = "unknown",
                        string appVersionCode = "0",
                        string apiUsername = null,
                        bool? isTestFlight = null)
        {
            if (os.Equals("unknown"))
            {
                os = AppResources.FeedbackUnknown;
            }
            if (osVersion.Equals("unknown"))
            {
                osVersion = AppResources.FeedbackUnknown;
            }
            if (model.Equals("unknown"))
            {
                model = AppResources.FeedbackUnknown;
            }
            if (appVersion.Equals("unknown"))
            {
                appVersion = AppResources.FeedbackUnknown;
            }

            Name = name;
            Email = email;
            FeedbackText = feedback;
            Model = model;
            OS = os;
            OsVersion = osVersion;
            AppVersion = appVersion;
            AppVersionCode = appVersionCode;
            // Both dates are converted to local time and written day first with a 24-hour clock in
            // the pattern dd-MM-yyyy HH:mm:ss.
            FirstInstallDate = LocalDefaults.Instance.FirstInstallDate.ToLocalTime().ToString("dd-MM-yyyy HH:mm:ss");
            VersionInstallDate = LocalDefaults.Instance.VersionInstallDate.ToLocalTime().ToString("dd-MM-yyyy HH:mm:ss");
            ApiUsername = apiUsername;

            // When no flag is given, IsTestFlight stays null rather than "false".
            if (isTestFlight != null)
            {
                IsTestFlight = isTestFlight.Value ? "true" : "false";
            }
        }

    }
}

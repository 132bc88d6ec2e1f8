/*
 * Static wrappers that read values by key from the Firebase Remote Config singleton, including two
 * JSON-valued keys deserialized with Newtonsoft.Json into page models. Values are read as the
 * config currently holds them; no fetch or activation happens here.
 */
using Android.App;
using Android.Content;
using Firebase.RemoteConfig;
using SelmeTia.Models;
using Newtonsoft.Json;

namespace SelmeTia.Droid.Helpers
{
    class RemoteconfigHelper
    {
        public static void SetDefaultSharedPreferencesConfigs()
        {
            var preferences = Application.Context.GetSharedPreferences(@"MyApp", FileCreationMode.Private);
        }

        public static void LogRemoteconfigGroup()
        {
            FirebaseRemoteConfig config = FirebaseRemoteConfig.Instance;
            config.GetString("remoteconfig_group");
        }

        public static bool UxDeprecated(string name)
        {
            FirebaseRemoteConfig config = FirebaseRemoteConfig.Instance;
            // Substring test on the whole config string, so a name contained in a longer entry
            // also matches, and an empty name always matches.
            return config.GetString("hide_deprecated_ux").Contains(name);
        }

        public static SelmeTiaPharmacyOrderUSPPage GetSelmeTiaPharmacyUSPPageData()
        {
            var config = FirebaseRemoteConfig.Instance;
            string pharmacyUSPPageJson = config.GetString("pharmacy_usp_page");
            // An empty config value deserializes to null, and invalid JSON throws a JsonException;
            // the subscription page below behaves the same way.
            return JsonConvert.DeserializeObject<SelmeTiaPharmacyOrderUSPPage>(pharmacyUSPPageJson);
        }

        public static SelmeTiaPharmacySubscriptionPage GetSelmeTiaPharmacySubscriptionPageData()
        {
            var config = FirebaseRemoteConfig.Instance;
            string pharmacySubscriptionPageJson = config.GetString("pharmacy_subscription_page");
            return JsonConvert.DeserializeObject<SelmeTiaPharmacySubscriptionPage>(pharmacySubscriptionPageJson);
        }

        /// <summary>
        /// Keys absent from Remote Config return its typed defaults: false here, an empty string
        /// and 0 in the methods below.
        /// </summary>
        public static bool GetBooleanConfig(string key)
        {
            var config = FirebaseRemoteConfig.Instance;
            return config.GetBoolean(key);
        }

        public static string GetStringConfig(string key)
        {
            var config = FirebaseRemoteConfig.Instance;
            return config.GetString(key);
        }

        public static double GetDoubleConfig(string key)
        {
            var config = FirebaseRemoteConfig.Instance;
            return config.GetDouble(key);
        }
    }
}

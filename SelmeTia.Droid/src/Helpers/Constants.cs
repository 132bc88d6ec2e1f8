/*
 * Collects fixed values shared across the Android app: SharedPreferences keys, intent extra keys,
 * web addresses with campaign query attributes, and job ids.
 */
namespace SelmeTia.Droid.Helpers
{
    public static class Constants
    {
        public const int INITDB_SHIPPED_APP_VERSION = 11400;

        /* Keys used for storing values in SharedPreferences */
        public const string PREFS_KEY_INITDB_VERSION = "PREFS_KEY_INITDB_VERSION";
        public const string PREFS_KEY_SPLASH_SCREEN_VERSION_SHOWN = "PREFS_KEY_SPLASH_SCREEN_VERSION_SHOWN";
        public const string PREFS_KEY_ENDPOINT_SWITCHING_API = "PREFS_KEY_ENDPOINT_SWITCHING_API";
        public const string PREFS_KEY_LOCAL_MIGRATION_VERSION = "PREFS_KEY_LOCAL_MIGRATION_VERSION";
        /// <summary>
        /// The stored key string carries a LOCAL_ prefix that the constant's name lacks, so code
        /// must refer to the constant, not to its name.
        /// </summary>
        public const string PREFS_KEY_HIDE_BATTERY_SAVER_BAR = "LOCAL_PREFS_KEY_HIDE_BATTERY_SAVER_BAR";

        public const string INTENT_USING_URI = "INTENT_USING_URI";
        public const string INTENT_URI_DATA_ID = "INTENT_URI_DATA_ID";

        public const string KEY_MEDICINE_IDS = "medicines";

        public const string URL_SELMETIA_WEBSITE = "https://selmetia-nl.example/"; // website
        public const string URL_CAMPAIGN_ATTRS = "?utm_campaign=inapp&utm_medium=app&utm_source=selmetia_v1";
        /// <summary>
        /// Each page address is the website root followed by a path and the same campaign query
        /// string.
        /// </summary>
        public const string URL_DISCLAIMER = URL_SELMETIA_WEBSITE + "disclaimer" + URL_CAMPAIGN_ATTRS;
        public const string URL_PRIVACY_POLICY = URL_SELMETIA_WEBSITE + "privacy" + URL_CAMPAIGN_ATTRS;
        public const string URL_SELMETIA_FAQ = "https://selmetia-nu.example/static/veelgestelde-vragen-android" + URL_CAMPAIGN_ATTRS;
        public const string URL_SELMETIA_ABOUT = URL_SELMETIA_WEBSITE + "over-selmetia/" + URL_CAMPAIGN_ATTRS;
        public const string URL_SELMETIA_DISCLAIMER = URL_SELMETIA_WEBSITE + "static/disclaimer-selmetia" + URL_CAMPAIGN_ATTRS;

        /// <summary>
        /// The {0} placeholder takes an anchor name. For example, "derden" gives the privacy page
        /// at #derden followed by the campaign attributes.
        /// </summary>
        public const string UrlPrivacyAnker = URL_SELMETIA_WEBSITE + "privacy#{0}" + URL_CAMPAIGN_ATTRS;
        /// <summary>
        /// These fields are static rather than const, because string.Format is not a compile-time
        /// constant.
        /// </summary>
        public static string UrlPrivacyFunctionality = string.Format(UrlPrivacyAnker, "functionaliteiten");
        public static string UrlPrivacyThirdParty = string.Format(UrlPrivacyAnker, "derden");
        public static string UrlPrivacyAnalytics = string.Format(UrlPrivacyAnker, "analytics");

        /// <summary>
        /// Each job kind has its own distinct id, so scheduled jobs of different kinds do not
        /// replace one another.
        /// </summary>
        public const int JOB_ID_GENERAL_NOTIFICATION_HELPER = 1001;
        public const int JOB_ID_ON_BOOT = 1002;
        public const int JOB_ID_APP_UPDATE = 1003;
        public const int JOB_ID_SHOW_NOTIFICATION = 1004;
        public const int JOB_ID_PUSH_NOTIFICATION_SERVICE = 1007;
        public const int JOB_ID_INTAKE_TAKEN = 1008;
        public const int JOB_ID_PUSH_ACTION = 1009;
        public const int JOB_ID_SNOOZE_ACTION = 1010;
        public const int JOB_ID_APP_INDEXING = 1011;
    }
}

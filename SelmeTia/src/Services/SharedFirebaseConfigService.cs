/*
 * Reads remote configuration values through the delegates in SharedFirebaseConfigDelegate and adds
 * defaults. Missing strings fall back to fixed texts or URLs, or to null where no fallback is
 * given. Missing booleans fall back to false, except the migration and export switches, which fall
 * back to true. One lazily created instance is shared. The advertising switch is read only once,
 * when that instance is built, and Disable can turn it off, while every other value is read fresh
 * on each access. GenerateLandingPageUrl logs a click and builds a campaign URL with an optional
 * email and user guid.
 */
using SelmeTia.LocalCodeDelegates.Firebase;
using SelmeTia.State.Account;
using System;
using System.Collections.Generic;

namespace SelmeTia.Services
{
    public class SharedFirebaseConfigService
    {

        private static SharedFirebaseConfigService _instance = null;
        private static readonly object padlock = new object();



        private bool _advertisingEnabled = false;

        SharedFirebaseConfigService()
        {
            // Read only here, so the value is whatever the delegate returns when Instance is first
            // touched; if ConfigByBool is unset at that moment, advertising stays off.
            _advertisingEnabled = BooleanFromDelegate("pharmacy_service_advertising_enabled");
        }

        public static SharedFirebaseConfigService Instance
        {
            get
            {
                // The lock ensures that concurrent first accesses build only one instance.
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new SharedFirebaseConfigService();
                    }
                    return _instance;
                }
            }
        }

        public void Disable()
        {
            _advertisingEnabled = false;
        }

        public bool IntakeFABEnabled
        {
            get
            {
                return BooleanFromDelegate("intake_fab_enabled");
            }
        }
        public bool IsAdvertisingEnabled(string locationName)
        {
            // The && skips reading the locations when advertising is off. Contains is a substring
            // test on the configured text, so "home" matches a value such as "home,detail".
            return _advertisingEnabled && PharmacyServiceLocations.Contains(locationName);
        }

        public string PharmacyTileTitle
        {
            get
            {
                return StringFromDelegate("pharmacy_tile_title") ?? "SelmeTia Apotheek";
            }
        }
        public string PharmacyTileMessage
        {
            get
            {
                return StringFromDelegate("pharmacy_tile_message") ?? "Wist u dat u dit medicijn eenvoudig via de SelmeTia Apotheek kunt bestellen?";
            }
        }

        public bool IsMigrationEnabled()
        {
            // Falls back to true when no boolean delegate is set, unlike the flags read through
            // BooleanFromDelegate.
            return BooleanFromDelegateDefaultTrue("selmetia_v1_migration_enabled");
        }

        public bool IsExportEnabled()
        {
            return BooleanFromDelegateDefaultTrue("selmetia_v1_export_enabled");
        }

        public bool OnboardingBlocked
        {
            get
            {
                return BooleanFromDelegate("onboarding_blocked");
            }
        }

        public string OnboardingBlockedMigrateURl
        {
            get
            {
                return StringFromDelegate("selmetia_v1_migration_url") ?? "https://selmetia.example/overstappen-naar-de-nieuwe-app/";
            }
        }

        public string FullScreenWebOverlay()
        {
            // No fallback: returns null when the delegate is unset or gives no value.
            return StringFromDelegate("fullscreen_web_overlay");
        }

        public string SunsetDisabledFunctionality()
        {
            return StringFromDelegate("sunset_disable_functionality");
        }

        public string getGroup
        {
            get
            {
                // Falls back to an empty string rather than null.
                return StringFromDelegate("remoteconfig_group") ?? "";
            }
        }

        public bool SkipMedicineSelection
        {
            get
            {
                return BooleanFromDelegate("onboarding_not_on_hand");
            }
        }


        public string GenerateLandingPageUrl(string campaign, string userName = null, Dictionary<string, string> logParams = null)
        {
            // The click is logged before the URL is built, with logParams passed through
            // unchanged.
            AnalyticsLoggerDelegate.LogEvent?.Invoke("pharmacy_service_advert_clicked", null, logParams);

            var baseUrl = StringFromDelegate("pharmacy_service_landing_page") ?? "https://selmetia.example/inschrijven/?utm_source=selmetia_v1&utm_medium=app";

            // The campaign is appended after an ampersand without encoding, so the base URL needs
            // an existing query string, as the fallback has; for example, campaign spring adds
            // &utm_campaign=spring.
            var landingUrl = string.Format("{0}&utm_campaign={1}", baseUrl, campaign);

            var userGuid = AccountState.Current.UserGuid;

            // An explicit userName wins; otherwise the configured username delegate is asked, if
            // one is set.
            userName = userName ?? SharedFirebaseConfigDelegate.GetConfigUsername?.Invoke();

            // Only a value containing @ is added as the email parameter, so other usernames are
            // left out.
            if (userName?.Contains("@") == true)
            {
                landingUrl = string.Format("{0}&email={1}", landingUrl, userName);
            }

            // The guid is added after the email, only when the account state has one.
            if (userGuid != null)
            {
                landingUrl = string.Format("{0}&guid={1}", landingUrl, userGuid);
            }

            Logger.Log("URL DUMP: " + landingUrl);
            return landingUrl;
        }

        /// <summary>
        /// Raw configured text that IsAdvertisingEnabled searches; it is read on each access.
        /// </summary>
        string PharmacyServiceLocations { get => StringFromDelegate("pharmacy_service_advertising_locations"); }

        string StringFromDelegate(string key)
        {
            // Every string read goes through here; an unset delegate gives null, which triggers
            // the callers' fallbacks.
            return SharedFirebaseConfigDelegate.ConfigByString?.Invoke(key);
        }
        bool BooleanFromDelegate(string key)
        {
            // An unset delegate or a null result counts as false.
            return SharedFirebaseConfigDelegate.ConfigByBool?.Invoke(key) ?? false;
        }

        bool BooleanFromDelegateDefaultTrue(string key)
        {
            return SharedFirebaseConfigDelegate.ConfigByBool?.Invoke(key) ?? true;
        }
    }
}

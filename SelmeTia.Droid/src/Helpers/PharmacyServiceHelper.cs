/*
 * Reads Firebase Remote Config to drive a pharmacy-service promotional banner and exposes config
 * lookups to shared code. Initialize caches the advertising flag and assigns the singleton's
 * lookup methods and stored-username reader to SharedFirebaseConfigDelegate.
 * SetPharmacyServiceBanner shows or hides the container per location, then
 * SetPharmacyServiceBannerWithLayoutHelper builds a WarningLayout whose color, icon, title and
 * body come from config and whose click opens a landing page and logs an analytics event.
 * GetSelmeTiaPharmacyCustomerStatusAsync fetches the user's customer status and reports it to
 * analytics.
 */
using Android.App;
using Android.Content;
using Firebase.RemoteConfig;
using SelmeTia.Api;
using SelmeTia.ApiFirebase;
using SelmeTia.LocalCodeDelegates.Firebase;
using SelmeTia.State.Account;
using SelmeTia.ViewModels.PharmacyService;
using Refit;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelmeTia.Droid.Helpers
{
    public sealed class PharmacyServiceHelper
    {
        public static PharmacyServiceHelper Instance
        {
            get
            {
                // Every read takes the lock, not only the first, so the instance is created once
                // even under concurrent access.
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new PharmacyServiceHelper();
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Cached by Initialize and false until it runs; later config changes are not reflected.
        /// </summary>
        public bool AdvertisingEnabled => _advertisingEnabled;

        /// <summary>
        /// Read from FirebaseRemoteConfig.Instance on each access rather than stored.
        /// </summary>
        FirebaseRemoteConfig _configInstance => FirebaseRemoteConfig.Instance;

        static PharmacyServiceHelper _instance = null;
        private bool _advertisingEnabled;
        static readonly object padlock = new object();

        PharmacyServiceHelper()
        {
        }

        public string SharedConfigByString(string key)
        {
            return _configInstance.GetString(key);
        }

        public bool SharedConfigByBoolean(string key)
        {
            return _configInstance.GetBoolean(key);
        }

        public void Initialize()
        {
            // _instance is already set here, because an instance can only be obtained through
            // Instance; the delegates bind to that shared object's methods.
            _advertisingEnabled = RemoteconfigHelper.GetBooleanConfig("pharmacy_service_advertising_enabled");
            SharedFirebaseConfigDelegate.ConfigByString = _instance.SharedConfigByString;
            SharedFirebaseConfigDelegate.ConfigByBool = _instance.SharedConfigByBoolean;
            SharedFirebaseConfigDelegate.GetConfigUsername = _instance.PrefUserName;
        }

        public void SetPharmacyServiceBanner(Android.Support.V4.App.Fragment fragment, Context activity, Android.Views.ViewGroup view, string locationName)
        {
            WarningLayoutHelper warningLayoutHelper = new WarningLayoutHelper(activity, view);
            // Visibility is decided per location by the shared config service; the call below
            // checks the same condition before adding a banner.
            view.Visibility = SelmeTia.Services.SharedFirebaseConfigService.Instance.IsAdvertisingEnabled(locationName) ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            SetPharmacyServiceBannerWithLayoutHelper(fragment, activity, warningLayoutHelper, locationName);
        }

        public string PrefUserName()
        {
            var preferences = Application.Context.GetSharedPreferences(@"MyApp", FileCreationMode.Private);
            // The username is stored per API host under a key built from a fixed prefix and
            // MedApi.API_BASE_HOST; the result is null when it is missing.
            return preferences?.GetString("ApiUsername_" + MedApi.API_BASE_HOST, null);
        }

        public async Task<CustomerStatus> GetSelmeTiaPharmacyCustomerStatusAsync()
        {
            try
            {
                string userGuid = AccountState.Current.UserGuid;
                Logger.Log("MedApiFirebase customer status fetch started ");
                CustomerStatus resultCustomerStatus = await ApiFirebase.MedApiFirebase.Instance().GetCustomerStatus(userGuid);
                // A null or empty status is replaced with notFound, so the analytics event
                // receives a value.
                if (resultCustomerStatus.Status.IsNullOrEmpty())
                {
                    resultCustomerStatus.Status = "notFound";
                }
                Logger.Log("MedApiFirebase customer status  succesfull recieved: " + resultCustomerStatus);
                var context = Application.Context;
                FirebaseAnalyticsHelper.LogCustomerStatusUserEvent(context, resultCustomerStatus.Status);
                return resultCustomerStatus;
            }
            catch (ApiException e)
            {
                // An API error is logged with its HTTP status code and yields null; any other
                // exception yields null without logging, so callers must handle null.
                Logger.Log("MedApiFirebase clientstatus failed (" + e.StatusCode + ")");
                return null;
            }
            catch(Exception)
            {
                return null;
            }
        }

        public void SetPharmacyServiceBannerWithLayoutHelper(Android.Support.V4.App.Fragment fragment, Context context, WarningLayoutHelper warningLayoutHelper, string locationName)
        {
            // The status fetch is started but not awaited, and its result is not used here; the
            // banner is built right away while the fetch logs and sends its analytics event on its
            // own.
            GetSelmeTiaPharmacyCustomerStatusAsync();
            if (SelmeTia.Services.SharedFirebaseConfigService.Instance.IsAdvertisingEnabled(locationName))
            {
                // Matching is case-sensitive; an empty or unrecognized color name falls back to
                // blue, the same as the initial value.
                string colorString = _configInstance.GetString("pharmacy_service_banner_color");
                int colorInt = Resource.Color.selmetia_blue;
                if (colorString.Equals("red"))
                {
                    colorInt = Resource.Color.selmetia_app_background_red;
                }
                else if (colorString.Equals("orange"))
                {
                    colorInt = Resource.Color.selmetia_app_background_orange;
                }
                else if (colorString.Equals("coral"))
                {
                    colorInt = Resource.Color.selmetia_app_background_coral;
                }
                else
                {
                    colorInt = Resource.Color.selmetia_blue;
                }

                // Icon names follow the same pattern: warning, info or alarm, and anything else
                // gives the circled logo.
                string iconString = _configInstance.GetString("pharmacy_service_banner_icon");
                int iconInt = Resource.Drawable.logo_in_circle_white;
                if (iconString.Equals("warning"))
                {
                    iconInt = Resource.Drawable.ic_warning_selmetia;
                }
                else if (iconString.Equals("info"))
                {
                    iconInt = Resource.Drawable.ic_info_selmetia;
                }
                else if (iconString.Equals("alarm"))
                {
                    iconInt = Resource.Drawable.ic_alarm_selmetia;
                }
                else
                {
                    iconInt = Resource.Drawable.logo_in_circle_white;
                }
                WarningLayout warning = new WarningLayout.Builder(context)
                                                         .SetTag(WarningLayout.NOTIFICATION_WARNING)
                                                         .SetTitle(_configInstance.GetString("pharmacy_service_banner_title"))
                                                         .SetSubTitle(_configInstance.GetString("pharmacy_service_banner_body"))
                                                         .SetLinkDescription(PharmacyServiceHeaderViewModel.LinkTitle)
                                                         .SetTextColor(Android.Support.V4.Content.ContextCompat.GetColor(context, Resource.Color.white))
                                                         .SetBackgroundColor(Android.Support.V4.Content.ContextCompat.GetColor(context, colorInt))
                                                         .SetIcon(iconInt)
                                                         .SetClickAction(() =>
                                                         {
                                                             // Opens the landing page generated for this location
                                                             // and the stored username through the fragment, then
                                                             // logs the click with the location as its only
                                                             // parameter.
                                                             AppUriHandler.StartActivityForResult(fragment, SelmeTia.Services.SharedFirebaseConfigService.Instance.GenerateLandingPageUrl(locationName, PrefUserName()), 993, "SelmeTia Apotheekservice");
                                                             AnalyticsSDkHelper.Instance.LogEvent("pharmacy_service_advert_clicked", parameters: new Dictionary<string, string>
                                                             {
                                                                 { "location", locationName },
                                                             });
                                                         })
                                                         .Build();
                // The banner is added and the helper refreshed only when advertising is enabled
                // for the location.
                warningLayoutHelper.AddWarning(warning);
                warningLayoutHelper.Refresh();
            }
        }
    }
}

/*
 * Holds two static helpers. AppIndexingDelegate offers update and remove hooks for app index
 * entries, and it builds index content for each user product whose product guid matches a medicine
 * database product. AnalyticsLogger forwards events and properties to AnalyticsLoggerDelegate
 * under fixed names or prefixed names. Every AnalyticsLogger call uses null-conditional
 * invocation, so nothing is logged until a delegate is assigned.
 */
using System.Collections.Generic;
using System.Linq;
using SelmeTia.State.App;
using Xamarin.Essentials;

namespace SelmeTia.Util
{
    /// <summary>
    /// Update and Remove are static slots assigned elsewhere; CreateAllIndexes only builds content
    /// and calls neither.
    /// </summary>
    public class AppIndexingDelegate
    {
        public delegate void UpdateDelegate(AppIndexContent content);
        public static UpdateDelegate Update;

        public delegate void RemoveDelegate(string url);
        public static RemoveDelegate Remove;


        public static List<AppIndexContent> CreateAllIndexes()
        {
            var list = new List<AppIndexContent>();
            foreach (var userProduct in SelmeTia.Models.UserDB.UserProduct.GetAll())
            {
                // User products without a product guid are skipped before any database lookup.
                if (userProduct.productGuid != null)
                {
                    var selectedProducts = SelmeTia.Models.MedicineDB.Product.Where(p => p.guid == userProduct.productGuid);
                    // Any only checks that a matching product exists; the matched product itself
                    // is not used afterwards.
                    if (selectedProducts.Any())
                    {
                        var indexContent = userProduct.CreateIndex();

                        // CreateIndex can return null; only results that are not null are cast and
                        // kept.
                        if (indexContent != null)
                        {
                            list.Add((AppIndexContent)indexContent);
                        }
                    }
                }
            }
            return list;
        }
    }

    public class AnalyticsLogger
    {
        // OnBoarding Events

        public const string OnboardingNewOrExistingUser = @"onboarding_new_or_existing";

        public const string OnboardingBtnNewUser = @"onboarding_btn_new_user";
        public const string OnboardingBtnExistingUser = @"onboarding_btn_existing_user";

        public static void Log(string eventName, Dictionary<string, string> parameters = null)
        {
            // The parameters are passed by name as logParams, and the delegate's other optional
            // argument is left at its default.
            AnalyticsLoggerDelegate.LogEvent?.Invoke(eventName, logParams: parameters);
        }

        public static void LogView(string viewName, Dictionary<string, string> parameters = null)
        {
            // Views get the prefix v_; for example, LogView("home") logs v_home.
            AnalyticsLoggerDelegate.LogEvent?.Invoke("v_" + viewName, logParams: parameters);
        }

        public static void LogProperty(string propertyName, string parameters = null)
        {
            // Properties use the same v_ prefix as views, and the second argument is passed as the
            // property's value.
            AnalyticsLoggerDelegate.LogProperty?.Invoke("v_" + propertyName, parameters);

        }

        public static void LogButtonTap(string buttonName, Dictionary<string, string> parameters = null)
        {
            // For example, LogButtonTap("save") logs btn_save_tap.
            AnalyticsLoggerDelegate.LogEvent?.Invoke("btn_" + buttonName + "_tap", logParams: parameters);        
        }

        public static void OnboardingWelcomeView()
        {
            // This method and the onboarding methods after it each log one fixed event name with
            // no parameters.
            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_welcome_view");
        }

        public static void OnboardingWelcomeCarouselSlide(OnboardingCarouselSlideMethod slideMethod)
        {
            // Only Auto maps to auto; any other enum value is logged as manual.
            string method = slideMethod switch
            {
                OnboardingCarouselSlideMethod.Auto => "auto",
                _ => "manual",
            };

            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_welcome_carousel_slide", logParams: new Dictionary<string, string>
            {
                { "method", method }
            });
        }

        public static void OnboardingPrivacyView()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_privacy_view");
        }

        public static void OnboardingPrivacyAccepted()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_privacy_accepted");
        }

        public static void OnboardingPrivacyShow()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_privacy_show");
        }

        public static void OnboardingPermissionView()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_permission_view");
        }

        public static void OnboardingBLOCKEDView()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_blocked_view");
        }
        public static void GSStartedBLOCKEDView()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("gsstarted_blocked_view");
        }
        public static void OnboardingBLOCKEDMigrateClicked()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_blocked_migrate_clicked");
        }

        public static void OnboardingPermissionChecked()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_permission_checked");
        }

        public static void OnboardingPermissionUnchecked()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_permission_unchecked");
        }

        public static void OnboardingPermissionShowPrivacy()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_permission_show_privacy");
        }

        public static void OnboardingPermissionShowTerms()
        {
            // Logged under the show_disclaimer event name rather than a name containing terms.
            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_permission_show_disclaimer");
        }

        public static void OnboardingPermissionAccepted()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_permission_accepted");
        }

        public static void OnboardingPermissionMakeAccountView()
        {
            // The make-account events drop the permission part of the method names, as
            // onboarding_make_account_view, _register and _skip.
            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_make_account_view");
        }

        public static void OnboardingPermissionMakeAccountRegister()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_make_account_register");
        }

        public static void OnboardingPermissionMakeAccountSkip()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("onboarding_make_account_skip");
        }

        public static void ToggleAnalytics(bool isOn)
        {
            // Parameters are strings, so the flag is sent as the lower-case text true or false.
            string wordIsOn = isOn ? "true" : "false";

            AnalyticsLoggerDelegate.LogEvent?.Invoke("analytics_toggled", logParams: new Dictionary<string, string>
            {
                { "isOn", wordIsOn }
            });
        }
    }
}

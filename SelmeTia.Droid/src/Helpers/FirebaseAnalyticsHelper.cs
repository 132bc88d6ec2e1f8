/*
 * Static wrappers over Firebase Analytics. Each call gets the instance for the given context, then
 * logs an event or sets a user property. BindDelegate installs a callback on the shared
 * AnalyticsLoggerDelegate, so code that only sees that delegate can set the Firebase user id. The
 * string overload of LogFirebaseEvent puts its message in a bundle under the key "action" and
 * hands it to the bundle overload.
 */
using Android.App;
using Android.Content;
using Firebase.Analytics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.Helpers;

namespace SelmeTia.Droid.Helpers
{
    public class FirebaseAnalyticsHelper
    {
        public static void BindDelegate(Context context)
        {
            // The lambda captures the context passed here and uses it on every later call.
            AnalyticsLoggerDelegate.SetUserId = (userId) =>
            {
                var firebase = FirebaseAnalytics.GetInstance(context);
                firebase.SetUserId(userId);
            };
        }

        public static void LogFirebaseEvent(string tag, string msg, Context context)
        {
            var bundle = new Bundle();
            bundle.PutString("action", msg);
            LogFirebaseEvent(tag, bundle, context);
        }

        public static void LogFirebaseEvent(string tag, Bundle bundle, Context context)
        {
            var firebase = FirebaseAnalytics.GetInstance(context);
            firebase.LogEvent(tag, bundle);
        }

        /// <summary>
        /// The three public user-property methods route through this helper, each with its own
        /// fixed property name.
        /// </summary>
        static void LogFirebaseUserProperty(FirebaseAnalytics analytics, string tag, string value)
        {
            analytics.SetUserProperty(tag, value);
        }

        public static void LogSelectedPharmacyUserEvent(Context context, string pharmacyName)
        {
            LogFirebaseUserProperty(FirebaseAnalytics.GetInstance(context), "selected_pharmacy", pharmacyName);
        }

        public static void LogCustomerStatusUserEvent(Context context, string status)
        {
            LogFirebaseUserProperty(FirebaseAnalytics.GetInstance(context), "customer_status", status);
        }

        public static void LogHasAccountEvent(Context context, string yesno)
        {
            LogFirebaseUserProperty(FirebaseAnalytics.GetInstance(context), "has_account", yesno);
        }
    }
}

/*
 * Forwards the app's analytics events to Firebase Analytics through one shared instance. Whether
 * events go out is read once from the default preferences and cached. After that it changes only
 * through TurnOn and TurnOff, which also switch Firebase's own collection. Event and parameter
 * names are cleaned by EventName before sending, and an optional number goes under the "value"
 * parameter.
 */
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.OS;
using Firebase.Analytics;
using SelmeTia.Droid.Fragments;
using Application = Android.App.Application;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// Sends the app's analytics events to Firebase Analytics, while the user allows analytics (the switch on the
    /// privacy screen, on by default).
    /// </summary>
    public class AnalyticsSDkHelper
    {
        private const int MaxEventNameLength = 40;
        private const string EventMedicineAdded = "medicine_added";
        private const string ParamValue = "value";

        public static AnalyticsSDkHelper Instance { get; } = new AnalyticsSDkHelper();

        /// <summary>
        /// Null until first read, then cached, so a later change to the stored preference is not
        /// seen unless TurnOn or TurnOff is called.
        /// </summary>
        private bool? _enabled;

        private AnalyticsSDkHelper()
        {
        }

        private static Context Context => Application.Context;

        private bool Enabled
        {
            get
            {
                if (_enabled == null)
                {
                    // With no application context the check counts as enabled, but LogEvent still
                    // drops the event because it tests Context as well.
                    _enabled = Context == null || DefaultPreferenceManager.Prefs(Context).GetBoolean(PrivacyFragment.KEY_WANT_ANALYTICS, true);
                }
                return _enabled.Value;
            }
        }

        public void LogEvent(string name, double? valueToSum = null, Dictionary<string, string> parameters = null)
        {
            if (!Enabled || string.IsNullOrEmpty(name) || Context == null)
            {
                return;
            }

            var bundle = new Bundle();
            if (valueToSum.HasValue)
            {
                bundle.PutDouble(ParamValue, valueToSum.Value);
            }
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    // Parameter keys are cleaned like event names, so two keys that differ only in
                    // punctuation or non-ASCII letters become one key and the later value wins.
                    bundle.PutString(EventName(parameter.Key), parameter.Value);
                }
            }

            FirebaseAnalytics.GetInstance(Context).LogEvent(EventName(name), bundle);
        }

        public void LogMedicineAdd()
        {
            LogEvent(EventMedicineAdded);
        }

        public void TurnOn()
        {
            _enabled = true;
            if (Context != null)
            {
                FirebaseAnalytics.GetInstance(Context).SetAnalyticsCollectionEnabled(true);
            }
        }

        public void TurnOff()
        {
            _enabled = false;
            if (Context != null)
            {
                FirebaseAnalytics.GetInstance(Context).SetAnalyticsCollectionEnabled(false);
            }
        }

        // Firebase takes names of at most 40 letters, digits and underscores.
        private static string EventName(string name)
        {
            var builder = new StringBuilder();
            // Each character that is not an ASCII letter or digit becomes an underscore. For
            // example, " Medicine added! " is trimmed and becomes "Medicine_added_".
            foreach (char c in name.Trim())
            {
                builder.Append(char.IsLetterOrDigit(c) && c < 128 ? c : '_');
            }
            var result = builder.ToString();
            return result.Length > MaxEventNameLength ? result.Substring(0, MaxEventNameLength) : result;
        }
    }
}

using System;
using System.Collections.Generic;
using Android.Content;
using Microsoft.AppCenter.Crashes;
using SelmeTia.Droid.Fragments;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// Reports caught exceptions to App Center, when the user allows crash reports (the switch on the privacy screen,
    /// on by default).
    /// </summary>
    public class CrashReporting
    {
        /// <summary>
        /// The only instance; the private constructor below keeps callers from making others.
        /// </summary>
        public static CrashReporting Instance { get; } = new CrashReporting();

        private CrashReporting()
        {
        }

        /// <summary>
        /// Whether crash reporting is set up for this user: reports are only sent when the user agreed to them.
        /// </summary>
        public bool IsInitialized(Context context)
        {
            // Falls back to the application context so callers without one still read the user's
            // choice; with no context at all nothing is reported.
            context = context ?? Android.App.Application.Context;
            if (context == null)
            {
                return false;
            }

            // A preference that was never written counts as consent, matching the switch's default
            // of on.
            return DefaultPreferenceManager.Prefs(context).GetBoolean(PrivacyFragment.KEY_WANT_CRASH_REPORTS, true);
        }

        public void Report(Context context, Exception exception, Dictionary<string, string> properties = null)
        {
            if (exception == null || !IsInitialized(context))
            {
                return;
            }

            // Copies the caller's dictionary so adding "context" never changes it; a "context" key
            // the caller passed is overwritten.
            var info = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
            if (context != null)
            {
                info["context"] = context.GetType().Name;
            }

            Crashes.TrackError(exception, info);
        }
    }
}

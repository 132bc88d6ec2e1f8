/*
 * Clears the launcher app badge through ShortcutBadger and reads a badge count from the default
 * shared preferences. Both use the context stored at construction.
 */
using System;
using Android.Content;
using Android.Support.V7.Preferences;
using XamarinShortcutBadger;

namespace SelmeTia.Droid.Helpers
{
    public class AppBadgeHelper
    {

        private static string BADGE_COUNT_KEY = "BADGE_COUNT_KEY";

        Context _context;
        public AppBadgeHelper(Context context)
        {
            _context = context;
        }

        public void ResetAppBadge()
        {
            // Any exception from ShortcutBadger is ignored, so calling ResetAppBadge never fails.
            try
            {
                ShortcutBadger.RemoveCount(_context);
            }
            catch (Exception) {}
        }

        private int CurrentBadgeCount
        {
            get
            {
                var prefs = PreferenceManager.GetDefaultSharedPreferences(_context);
                // The count is 0 when no value has been stored under BADGE_COUNT_KEY.
                return prefs.GetInt(BADGE_COUNT_KEY, 0);
            }
        }
    }
}

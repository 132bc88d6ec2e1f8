/*
 * Wraps the default SharedPreferences of the support preference library. It reads the preferences
 * and writes single bool or int values.
 */
using Android.Content;
using Android.Support.V7.Preferences;

namespace SelmeTia.Droid.Helpers
{
    public static class DefaultPreferenceManager
    {
        public static ISharedPreferences Prefs(Context context)
        {
            return PreferenceManager.GetDefaultSharedPreferences(context);
        }
        private static ISharedPreferencesEditor Edit(Context context)
        {
            // Each call opens a fresh editor, so every Put commits only its own key.
            return Prefs(context).Edit();
        }

        public static void Put(Context context, string key, bool value)
        {
            Edit(context)
                .PutBoolean(key, value)
                .Apply();
        }

        public static void Put(Context context, string key, int value)
        {
            Edit(context)
                .PutInt(key, value)
                .Apply();
        }
    }
}

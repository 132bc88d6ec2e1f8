/*
 * Wraps the platform store of device-only values, resolving it from the container anew on each
 * access. The backup date is stored as an invariant-culture round-trip ("O") string, and setting
 * the profile picture uri to null removes its key instead of storing null.
 */
using System;
using System.Globalization;
using SelmeTia.DI;

namespace SelmeTia.LocalCodeDelegates
{
    /// <summary>
    /// Values kept on the device only, through the platform's <see cref="ILocalKeyValueStore"/>.
    /// </summary>
    public static class LocalKeyValueStore
    {
        private const string LastBackupDateKey = "LastBackupDate";
        private const string ProfilePictureUriKey = "ProfilePictureUri";

        private static ILocalKeyValueStore Store => Container.Resolve<ILocalKeyValueStore>();

        public static bool? GetBool(string key)
        {
            return Store.GetBool(key);
        }

        public static void SetBool(string key, bool value)
        {
            Store.SetBool(key, value);
        }

        public static DateTime? GetLastBackupDate()
        {
            var value = Store.GetString(LastBackupDateKey);
            if (value == null)
                return null;
            // RoundtripKind restores the Kind the "O" string recorded, so a UTC date read back
            // stays UTC; a missing key gives null, and a malformed string makes Parse throw.
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public static void SetLastBackupDate(DateTime date)
        {
            Store.SetString(LastBackupDateKey, date.ToString("O", CultureInfo.InvariantCulture));
        }

        public static string GetProfilePictureUri()
        {
            return Store.GetString(ProfilePictureUriKey);
        }

        public static void SetProfilePictureUri(string uri)
        {
            if (uri == null)
                Store.RemoveKey(ProfilePictureUriKey);
            else
                Store.SetString(ProfilePictureUriKey, uri);
        }
    }
}

using System;
using System.Collections.Generic;
using Android.Content;
using Android.Preferences;
using Newtonsoft.Json;

namespace SelmeTia.Droid.Helpers.Notifications
{
    /// <summary>
    /// A notification that went off while the database was not open, so that it could not be logged there: kept in
    /// the preferences (a JSON list) until the app can take it in.
    /// </summary>
    public class NotificationCacheLogObject
    {
        const string PrefsKey = "NotificationCacheLog";

        [JsonProperty("triggeredDate")]
        public DateTime triggeredDate;

        [JsonProperty("guid")]
        public string guid;

        [JsonProperty("isIntrusive")]
        public bool isIntrusive;

        public static void Add(Context context, NotificationCacheLogObject log)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(context);
            // A missing key reads as "[]" and a stored "null" yields null, so the append always
            // has a list.
            var logs = JsonConvert.DeserializeObject<List<NotificationCacheLogObject>>(prefs.GetString(PrefsKey, "[]"))
                       ?? new List<NotificationCacheLogObject>();
            logs.Add(log);
            // Commit writes at once rather than in the background, and the whole list is rewritten
            // on every call.
            prefs.Edit().PutString(PrefsKey, JsonConvert.SerializeObject(logs)).Commit();
        }
    }
}

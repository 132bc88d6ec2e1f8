/*
 * Stores feeling-score entries in a synced SQLite table. A table class declares the columns and
 * JSON names, and a subclass adds lazy loading of the related type, analytics on save and delete,
 * and query-string building. LoadChild resolves Type from TypeId on demand, and TypeString uses it
 * for JSON output. FeelingScoreQueryStrings walks every type in display order and turns its
 * entries into a map of epoch seconds to score. It emits one escaped query string for each type
 * that has entries.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeTia.Models.UserDB.FeelingScore
{
    [JsonObject(Title = "FeelingScoreEntry")]
    public class FeelingScoreEntryTable : SynchedBase<FeelingScoreEntry, FeelingScoreEntryTable, FeelingScoreEntryTable.Child>, IFeelingScoreEntry
    {
        private const string TableTitle = "FeelingScoreEntry";

        static FeelingScoreEntryTable()
        {
            // Sets the base's TableName for this entity type.
            TableName = TableTitle;
        }

        /// <summary>
        /// Left empty here, because children are resolved in the FeelingScoreEntry override.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
        }

        public enum Child
        {
            Type
        }

        /// <summary>
        /// Holds the Id of the owning FeelingScoreType. LoadChild uses it, and so does the query
        /// behind FeelingScoreType.Entries.
        /// </summary>
        public string TypeId { get; set; }

        [JsonProperty(PropertyName = "score")]
        public int Amount { get; set; }

        [JsonProperty(PropertyName = "date")]
        public DateTime Date { get; set; }

        [Indexed]
        public string PKBGuid { get; set; }


    }

    public class FeelingScoreEntry : FeelingScoreEntryTable

    {
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            switch (child)
            {
                case Child.Type:
                    // Looks the type up only when it is not yet loaded. An unknown TypeId leaves
                    // Type null.
                    if (Type == null)
                        Type = FeelingScoreType.Get(TypeId);
                    break;
            }
        }

        [Ignore, JsonProperty(PropertyName = "type_string")]
        public string TypeString
        {
            get
            {
                // If the type still can't be resolved, the literal string "null" is serialized
                // rather than a JSON null.
                if (Type == null)
                    LoadChild(Child.Type);
                if (Type != null)
                    return Type.Name;
                return "null";
            }
        }

        [ManyToOne, JsonIgnore]
        public FeelingScoreType Type { get; set; }

        /// <summary>
        /// Gives the hours of the day for spread reminders: five or three evenly spaced hours.
        /// Every other option yields an empty array.
        /// </summary>
        public static int[] FeelingScoreSpreadHours(FeelingScoreNotificationOption option)
        {
            switch (option)
            {
                case FeelingScoreNotificationOption.EvenSpreadFive: return new[] { 9, 12, 15, 18, 21 };
                case FeelingScoreNotificationOption.EvenSpreadThree: return new[] { 9, 15, 21 };
                default: return new int[0];
            }
        }

        public override string Save()
        {
            // A null Id means the row was never saved, so this save counts as an addition. Delete
            // logs only for saved rows. Neither logs when no analytics delegate is set.
            if (Id == null && AnalyticsLoggerDelegate.LogEvent != null)
                AnalyticsLoggerDelegate.LogEvent("symptom_measurement_added", null, null);

            return base.Save();
        }

        public override void Delete()
        {
            if (Id != null && AnalyticsLoggerDelegate.LogEvent != null)
                AnalyticsLoggerDelegate.LogEvent("symptom_measurement_removed", null, null);

            base.Delete();
        }

        public static List<string> FeelingScoreQueryStrings()
        {
            var types = FeelingScoreType.GetAllOrdered().ToList();
            List<string> strLs = new List<string>();

            for (int i = 0; i < types.Count(); i++)
            {
                var type = types[i];
                Dictionary<int, int> dict = new Dictionary<int, int>();
                type.LoadChildren();

                foreach (var entry in type.Entries)
                {
                    var _ = entry.Id;
                    // The key is UTC seconds since SelmeTiaExtensions.Epoch, cut to int. Two
                    // entries in the same second share a key, so the later one in Entries
                    // overwrites the earlier.
                    dict[(int)entry.Date.ToUniversalTime().Subtract(SelmeTiaExtensions.Epoch).TotalSeconds] = entry.Amount;
                }

                string strMerker = String.Empty;
                // Types without entries add nothing. For example, three types whose middle one is
                // empty yield two strings, so list positions don't line up with type positions.
                if (dict.Count > 0)
                {
                    string json = JsonConvert.SerializeObject(dict);
                    strMerker = "?data=" + Uri.EscapeDataString(json);
                    strMerker = strMerker + "&&title=" + Uri.EscapeDataString(type.Name);
                    strLs.Add(strMerker);
                }
            }
            return strLs;
        }
    }

}

/*
 * Maps history days to the synced HistoryDay table, with an indexed Date and a display
 * ElementCount. Its LoadChild is empty, so no children load at this level.
 */
using SelmeTia.Database;
using SQLite;
using System;
using Newtonsoft.Json;

namespace SelmeTia.Models.UserDB
{
    [JsonObject(Title = "HistoryDay")]
    public class IntakeHistoryDayTable : SynchedBase<IntakeHistoryDay, IntakeHistoryDayTable, IntakeHistoryDayTable.Child>
    {
        static IntakeHistoryDayTable()
        {
            TableName = "HistoryDay";
        }

        [Indexed]
        public DateTime Date { get; set; }

        public int ElementCount { get; set; }

        public enum Child
        {
            IntakeHistoryMoments
        }

        protected override void LoadChild(Child child, bool selfIsSaved)
        {
        }

    }
}

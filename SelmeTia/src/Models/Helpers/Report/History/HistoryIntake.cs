/*
 * Carries one intake record: when it was taken, the history date it belongs to, and whether it was
 * taken, serialized by Newtonsoft.Json under lowercase names.
 */
using System;
using Newtonsoft.Json;

namespace SelmeTia.Models.Helpers.Report.History
{
    public class HistoryIntake
    {
        [JsonProperty(PropertyName = "takendate")]
        public DateTime TakenDate { get; set; }

        [JsonProperty(PropertyName = "historydate")]
        public DateTime HistoryDate { get; set; }

        [JsonProperty(PropertyName = "taken")]
        public bool Taken { get; set; }
    }
}

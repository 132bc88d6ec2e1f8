/*
 * One medicine in the intake-history report, filled from the HistoryMedicine, HistoryMoment and
 * HistoryDay tables for a window running from 28 days before today to two days ahead. Fill finds
 * the distinct moments at which this medicine was scheduled, then has each moment load its own
 * intakes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Models.Helpers.Report.History
{
    public class HistoryMedicine
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "brand")]
        public string Brand { get; set; }

        [JsonProperty(PropertyName = "own")]
        public bool Own { get; set; }

        [JsonProperty(PropertyName = "quantity")]
        public float Amount { get; set; }

        [JsonProperty(PropertyName = "unit")]
        public string Unit { get; set; }

        [JsonProperty(PropertyName = "moments")]
        protected List<HistoryMoment> Moments { get; set; }

        public HistoryMedicine()
        {
            Moments = new List<HistoryMoment>();
        }

        /// <summary>
        /// d.Date is compared with seconds-since-1970 values, and the moment's time is added in
        /// seconds, so the upper bound checks the exact scheduled time rather than the day; a
        /// moment at 08:30 adds 8*3600 + 30*60 = 30600.
        /// </summary>
        private static string query =
            "SELECT DISTINCT m.Name, m.Hour, m.Minute, m.Icon " +
            "FROM HistoryMedicine p " +
            "INNER JOIN HistoryMoment m " +
            "ON p.HistoryMomentId = m.ID " +
            "INNER JOIN HistoryDay d " +
            "ON m.HistoryDayId = d.ID " +
            "WHERE p.Name = ? AND d.Date >= ? AND (d.Date + m.Hour * 3600 + m.Minute * 60) < ? ORDER BY m.Hour, m.Minute";

        public void Fill()
        {
            var start = System.DateTime.Today.AddDays(-28);

            var end = System.DateTime.Today.AddDays(2);

            foreach (var moment in IntakeHistoryProduct.Query<HistoryMoment>(query, Name, start.SecondsSince1970(), end.SecondsSince1970()))
            {
                Moments.Add(moment);

                // Each moment needs the medicine name to select only this medicine's intakes at
                // that moment.
                moment.Fill(Name);
            }
        }
    }
}

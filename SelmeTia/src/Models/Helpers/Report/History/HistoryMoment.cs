/*
 * One named intake moment of a medicine in the history report: its time as HH:mm plus the recorded
 * intakes for that medicine and moment within the same window, 28 days back to two days ahead.
 * Fill must be called with the medicine name after the query has set Name, Hour and Minute.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Models.Helpers.Report.History
{
    public class HistoryMoment
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }
        public IconType Icon;

        [JsonProperty(PropertyName = "icon")]
        public string SerializedIcon => Icon.ToString();

        [JsonProperty(PropertyName = "time")]
        public string Time { get; set; }

        [JsonProperty(PropertyName = "intakes")]
        protected List<HistoryIntake> Intakes { get; set; }

        public HistoryMoment()
        {
            Intakes = new List<HistoryIntake>();
        }

        private static string query = 
            "SELECT p.Taken, p.FilledInDate AS TakenDate, d.Date AS HistoryDate " +
            "FROM HistoryMedicine p " +
            "INNER JOIN HistoryMoment m " +
            "ON p.HistoryMomentId = m.ID " +
            "INNER JOIN HistoryDay d " +
            "ON m.HistoryDayId = d.ID " +
                "WHERE p.Name = ? AND m.Name = ? AND m.Hour = ? AND m.Minute = ? AND d.Date >= ? AND (d.Date + m.Hour * 3600 + m.Minute * 60) < ?";

        public void Fill(string ProductName)
        {
            // D2 pads both parts, so hour 8 and minute 5 give 08:05.
            Time = string.Format("{0:D2}:{1:D2}", Hour, Minute);

            var start = System.DateTime.Today.AddDays(-28);

            var end = System.DateTime.Today.AddDays(2);

            foreach (var intake in Intake.Query<HistoryIntake>(query, ProductName, Name, Hour, Minute, start.SecondsSince1970(), end.SecondsSince1970()))
            {
                // Rebuilds the scheduled moment: the day part of the stored date is marked local,
                // then this moment's hour and minute are added.
                intake.HistoryDate = System.DateTime.SpecifyKind(intake.HistoryDate.Date, System.DateTimeKind.Local);
                intake.HistoryDate = intake.HistoryDate.AddHours(Hour);
                intake.HistoryDate = intake.HistoryDate.AddMinutes(Minute);
                // ToLocalTime treats a DateTime of Unspecified kind as UTC when converting.
                intake.TakenDate = intake.TakenDate.ToLocalTime();
                // A moment still in the future is listed only once it is marked taken, while past
                // moments are listed whether taken or not. For example, at 10:00 today's 08:00
                // moment is kept even if untaken, but a 20:00 moment is kept only if Taken is
                // true.
                if (intake.HistoryDate <= System.DateTime.Now || intake.Taken)
                {
                    Intakes.Add(intake);
                }
            }
        }
    }
}

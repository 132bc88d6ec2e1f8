using System;

namespace SelmeTia.Models.UserDB
{
    // A row of HistoryStats: when a medicine was filled in against the time of its moment.
    public class IntakeDelayInfo
    {
        public DateTime FilledInDate { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }
        /// <summary>
        /// Only its day part counts; the time comes from Hour and Minute. A 08:30 moment filled in
        /// at 08:45 gives Diff 900.
        /// </summary>
        public DateTime Date { get; set; }

        // Seconds between the moment's time and filling in; negative when filled in early
        public int Diff => (int)(FilledInDate.ToLocalTime() - Date.Date.AddHours(Hour).AddMinutes(Minute)).TotalSeconds;
    }
}

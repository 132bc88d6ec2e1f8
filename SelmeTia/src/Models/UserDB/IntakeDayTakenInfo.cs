using System;

namespace SelmeTia.Models.UserDB
{
    // The intake that was taken worst, with the day of the week it was.
    public class IntakeDayTakenInfo
    {
        /// <summary>
        /// The worst-taken intake's figures.
        /// </summary>
        public IntakeTakenInfo Info { get; set; }
        /// <summary>
        /// Only the weekday is kept, not the date of that intake.
        /// </summary>
        public DayOfWeek Day { get; set; }
    }
}

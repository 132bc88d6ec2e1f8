using System;

namespace SelmeTia.Models.UserDB
{
    // How well the medicines of one day of the week were taken.
    public class DayTakenInfo
    {
        public DayOfWeek Day { get; set; }
        public int Taken { get; set; }
        public int Total { get; set; }
        /// <summary>
        /// Stored alongside Taken and Total; nothing here derives it.
        /// </summary>
        public double Percentage { get; set; }
    }
}

namespace SelmeTia.Models.UserDB
{
    // Monday is 0, as DayOfWeek.ToIntWithMondayAs0() gives it.
    public enum Day
    {
        /// <summary>
        /// Unlike System.DayOfWeek, where Sunday is 0.
        /// </summary>
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Sunday
    }
}

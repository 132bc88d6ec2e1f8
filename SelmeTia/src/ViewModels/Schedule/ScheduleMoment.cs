/*
 * Wraps an intake history moment for the schedule and reads its name on each access.
 * ScheduleDay.DeleteElement uses HistoryMoment to find and delete it. The implicit conversion
 * keeps null as null.
 */
using SelmeTia.Models.UserDB;

namespace SelmeTia.ViewModels.Schedule
{
    /// <summary>
    /// A moment of the schedule: the <see cref="IntakeHistoryMoment"/> it shows
    /// </summary>
    public class ScheduleMoment
    {
        public ScheduleMoment(IntakeHistoryMoment historyMoment)
        {
            HistoryMoment = historyMoment;
        }

        public IntakeHistoryMoment HistoryMoment { get; }

        public string Name => HistoryMoment.Name;

        public static implicit operator ScheduleMoment(IntakeHistoryMoment historyMoment)
        {
            return historyMoment == null ? null : new ScheduleMoment(historyMoment);
        }
    }
}

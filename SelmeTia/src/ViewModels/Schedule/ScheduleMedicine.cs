/*
 * Wraps an intake history product for the schedule and reads its name, amount with unit and colour
 * on each access instead of copying them. The implicit conversion turns a product into a wrapper
 * and null into null.
 */
using SelmeTia.Models.UserDB;

namespace SelmeTia.ViewModels.Schedule
{
    /// <summary>
    /// A medicine of a schedule moment: the <see cref="IntakeHistoryProduct"/> it shows
    /// </summary>
    public class ScheduleMedicine
    {
        public ScheduleMedicine(IntakeHistoryProduct historyMedicine)
        {
            HistoryMedicine = historyMedicine;
        }

        public IntakeHistoryProduct HistoryMedicine { get; }

        public string Title => HistoryMedicine.Name;

        public string Subtitle => $"{HistoryMedicine.Amount} {HistoryMedicine.UnitType}";

        public string Color => HistoryMedicine.Color;

        public static implicit operator ScheduleMedicine(IntakeHistoryProduct historyMedicine)
        {
            return historyMedicine == null ? null : new ScheduleMedicine(historyMedicine);
        }
    }
}

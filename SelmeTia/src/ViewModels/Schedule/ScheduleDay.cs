using System.Collections.Generic;
using System.Linq;
using SelmeTia.Models.UserDB;

namespace SelmeTia.ViewModels.Schedule
{
    /// <summary>
    /// A day of the schedule: its date and, when it has intakes, the <see cref="IntakeHistoryDay"/> it shows
    /// </summary>
    public class ScheduleDay
    {
        public ScheduleDay(Date date)
        {
            Date = date;
        }

        /// <summary>
        /// The stored date is cast to Date before chaining to the date constructor.
        /// </summary>
        public ScheduleDay(IntakeHistoryDay historyDay) : this((Date)historyDay.Date)
        {
            HistoryDay = historyDay;
        }

        public Date Date { get; }

        public IntakeHistoryDay HistoryDay { get; }

        /// <summary>
        /// Deletes a moment (with its medicines) or a medicine from the saved history of this day.
        /// A moment left without medicines goes as well.
        /// </summary>
        /// <returns>The positions the deleted elements had in the day's list (the day itself at 0, then each moment followed by its medicines), and whether the day has no moments left</returns>
        public (List<int> indexes, bool dayIsEmpty) DeleteElement((ScheduleDay day, ScheduleMoment moment, ScheduleMedicine medicine) element)
        {
            var indexes = new List<int>();
            var moments = HistoryDay.IntakeHistoryMoments;
            var historyMoment = element.moment.HistoryMoment;
            var index = 1;
            // The day takes row 0, and each earlier moment takes 1 + its medicine count. Example:
            // if the moments before this one have 2 and 1 medicines, index = 1 + 3 + 2 = 6.
            foreach (var moment in moments.TakeWhile(m => m != historyMoment))
                index += 1 + moment.IntakeHistoryMedicines.Count;

            var medicines = historyMoment.IntakeHistoryMedicines;
            // A medicine is removed on its own only when others remain; deleting a moment's last
            // medicine removes the whole moment.
            if (element.medicine != null && medicines.Count > 1)
            {
                // The row is taken before Remove, while IndexOf still finds the medicine. Example:
                // the second medicine of the first moment is at 1 + 1 + 1 = 3.
                indexes.Add(index + 1 + medicines.IndexOf(element.medicine.HistoryMedicine));
                medicines.Remove(element.medicine.HistoryMedicine);
                element.medicine.HistoryMedicine.Delete();
                historyMoment.ElementCount = 1 + medicines.Count;
                historyMoment.Save();
            }
            else
            {
                // Removes the moment row and all its medicine rows, e.g. index 4 with 1 medicine
                // gives rows 4 and 5.
                indexes.AddRange(Enumerable.Range(index, 1 + medicines.Count));
                moments.Remove(historyMoment);
                historyMoment.Delete();
            }

            // Kept consistent with the rows counted above: 1 for the day plus each moment's own
            // count.
            HistoryDay.ElementCount = 1 + moments.Sum(m => m.ElementCount);
            HistoryDay.Save();
            return (indexes, moments.Count == 0);
        }

        /// <summary>
        /// Maps null to null so that a missing history day converts without throwing.
        /// </summary>
        public static implicit operator ScheduleDay(IntakeHistoryDay historyDay)
        {
            return historyDay == null ? null : new ScheduleDay(historyDay);
        }
    }
}

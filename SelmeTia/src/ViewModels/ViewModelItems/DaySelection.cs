/*
 * Holds per-day selection flags, a tap callback for a day, and a margin.
 */
using SelmeTia.Models.UserDB;
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class DaySelection
    {
        public readonly bool[] IsSelectedDay;
        public readonly Action<Day> DayTapped;
        public readonly Margin Margin;

        public DaySelection(bool[] isSelectedDay, Action<Day> dayTapped = null, Margin? margin = null)
        {
            // The array is stored by reference, so later changes by the caller show through.
            // Without a margin, Margins.Default is used.
            IsSelectedDay = isSelectedDay;
            DayTapped = dayTapped;
            Margin = margin ?? Margins.Default;
        }
    }
}

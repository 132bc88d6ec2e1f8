/*
 * Keeps one medicine's dosing schedule, made of an amount per weekday and a repeating cycle of
 * weeks, and turns it into display text. SetAmount replaces any earlier entry for a day, so
 * entries added through it stay one per day. ContainsDay, GetAmount, DayAmount, FirstDayAmount,
 * ConstantWeek and Days read ProductDayAmounts with linear scans. AmountText and FrequencyText
 * build localized strings from those queries and fall back to every-day wording when no day is
 * set. SetWeekRepeat anchors the cycle to a Monday computed from today, and GetCurrentWeekInCyclus
 * later reads that anchor to find today's place in the cycle.
 */
using System;
using System.Collections.Generic;
using SelmeTia.Models.UserDB;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public class MedicineListObject
        {
            /// <summary>
            /// Supplies the unit text in AmountText, so it must be set before AmountText is called
            /// on a constant week.
            /// </summary>
            public ILocalUserProduct Medicine;
            /// <summary>
            /// Entries are appended in the order SetAmount is called, not in weekday order. The
            /// reference is readonly, but the list contents change.
            /// </summary>
            public readonly List<ProductDayAmount> ProductDayAmounts;

            public MedicineListObject()
            {
                ProductDayAmounts = new List<ProductDayAmount>();
                WeekRepeatWeeks = new List<int>();
            }

            /// <summary>
            /// Cycle length in weeks. GetCurrentWeekInCyclus divides by it and takes the remainder,
            /// so a value of zero makes that method throw DivideByZeroException.
            /// </summary>
            public int WeekRepeatInterval { get; set; }

            /// <summary>
            /// The Monday that counts as week 0 of the cycle, set by SetWeekRepeat.
            /// </summary>
            public DateTime WeekRepeatStartMonday { get; set; }

            public List<int> WeekRepeatWeeks { get; set; }

            /// <summary>
            /// Returns today's zero-based week in the cycle. It steps today back to its Monday,
            /// counts the whole weeks since WeekRepeatStartMonday and reduces that count modulo
            /// WeekRepeatInterval.
            /// </summary>
            public int GetCurrentWeekInCyclus()
            {
                var currentMonday = DateTime.Today;
                // Monday has no case and keeps today's date. Every other day moves back to the
                // Monday of the same week.
                switch (currentMonday.DayOfWeek)
                {
                    case DayOfWeek.Tuesday:
                        currentMonday = currentMonday.AddDays(-1);
                        break;
                    case DayOfWeek.Wednesday:
                        currentMonday = currentMonday.AddDays(-2);
                        break;
                    case DayOfWeek.Thursday:
                        currentMonday = currentMonday.AddDays(-3);
                        break;
                    case DayOfWeek.Friday:
                        currentMonday = currentMonday.AddDays(-4);
                        break;
                    case DayOfWeek.Saturday:
                        currentMonday = currentMonday.AddDays(-5);
                        break;
                    case DayOfWeek.Sunday:
                        currentMonday = currentMonday.AddDays(-6);
                        break;
                }

                var timeSpan = currentMonday - WeekRepeatStartMonday;
                // When the start comes from SetWeekRepeat, both dates are Mondays at midnight, so
                // the day count divides evenly by 7.
                var weeksBetweenDates = timeSpan.Days / 7;

                // Example: with interval 3 and a start two weeks ahead, the count is -2.
                // Ceiling(2/3.0) gives 1 cycle, -2 + 3 gives 1, and 1 % 3 keeps 1.
                if (weeksBetweenDates < 0)
                {
                    //the start lies in the future. add whole cycles to get a positive week count
                    var amount = (int)Math.Ceiling((double)-weeksBetweenDates / WeekRepeatInterval);
                    var correctPositiveWeeks = amount * WeekRepeatInterval;
                    weeksBetweenDates += correctPositiveWeeks;
                }

                // Example: 7 weeks since the start with interval 3 gives 7 % 3 = 1, the second
                // week of the cycle.
                weeksBetweenDates %= WeekRepeatInterval;

                return weeksBetweenDates;
            }

            /// <summary>
            /// Records a cycle in which this week is week currentWeek, by moving the start back
            /// currentWeek weeks and then to that week's Monday. Example: interval 4 and
            /// currentWeek 2 put the start two weeks before this week's Monday, so
            /// GetCurrentWeekInCyclus returns 2 today and 0 two weeks later.
            /// </summary>
            public void SetWeekRepeat(int weekRepeatInterval, List<int> weekRepeatWeeks, int currentWeek)
            {
                var weekRepeatStartMonday = DateTime.Today;
                // Whole weeks keep the weekday, so stepping back before aligning to Monday gives
                // the same Monday as aligning first.
                weekRepeatStartMonday = weekRepeatStartMonday.AddDays(-7 * currentWeek);
                switch (weekRepeatStartMonday.DayOfWeek)
                {
                    case DayOfWeek.Tuesday:
                        weekRepeatStartMonday = weekRepeatStartMonday.AddDays(-1);
                        break;
                    case DayOfWeek.Wednesday:
                        weekRepeatStartMonday = weekRepeatStartMonday.AddDays(-2);
                        break;
                    case DayOfWeek.Thursday:
                        weekRepeatStartMonday = weekRepeatStartMonday.AddDays(-3);
                        break;
                    case DayOfWeek.Friday:
                        weekRepeatStartMonday = weekRepeatStartMonday.AddDays(-4);
                        break;
                    case DayOfWeek.Saturday:
                        weekRepeatStartMonday = weekRepeatStartMonday.AddDays(-5);
                        break;
                    case DayOfWeek.Sunday:
                        weekRepeatStartMonday = weekRepeatStartMonday.AddDays(-6);
                        break;
                }

                WeekRepeatInterval = weekRepeatInterval;
                // The caller's list is stored by reference, not copied, so later changes to it
                // show up here.
                WeekRepeatWeeks = weekRepeatWeeks;
                WeekRepeatStartMonday = weekRepeatStartMonday;
            }

            /// <summary>
            /// Removes the day's entry, then adds a new one at the end of the list only if the
            /// amount is more than 0.0001 away from zero. So SetAmount(day, 0) clears the day.
            /// </summary>
            public void SetAmount(Day day, float amount)
            {
                var dayAmount = DayAmount(day);
                if (dayAmount != null)
                {
                    ProductDayAmounts.Remove(dayAmount);
                }

                if (Math.Abs(amount) > 0.0001)
                {
                    ProductDayAmounts.Add(new ProductDayAmount(day, amount));
                }
            }

            public bool ContainsDay(Day day)
            {
                foreach (var productDayAmount in ProductDayAmounts)
                {
                    if (productDayAmount.Day == day)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Returns 0 for a day without an entry, the same result a cleared day gives.
            /// </summary>
            public float GetAmount(Day day)
            {
                var amount = 0f;
                var dayAmount = DayAmount(day);
                if (dayAmount != null)
                {
                    amount = dayAmount.Amount;
                }

                return amount;
            }

            /// <summary>
            /// Returns the first entry for the day, or null when there is none.
            /// </summary>
            public ProductDayAmount DayAmount(Day day)
            {
                foreach (var productDayAmount in ProductDayAmounts)
                {
                    if (productDayAmount.Day == day)
                    {
                        return productDayAmount;
                    }
                }

                return null;
            }

            /// <summary>
            /// On an empty list this returns a new Monday entry with amount 0 instead of throwing,
            /// so AmountText shows 0 for an empty schedule. Otherwise an index outside the list
            /// throws ArgumentOutOfRangeException.
            /// </summary>
            public ProductDayAmount DayAmount(int index)
            {
                if (ProductDayAmounts.Count == 0)
                {
                    return new ProductDayAmount(Day.Monday, 0);
                }

                return ProductDayAmounts[index];
            }

            /// <summary>
            /// Checks Day values 0 through 6 in numeric order and returns the first that has an
            /// entry, whatever the list order. Returns null when the list is empty.
            /// </summary>
            public ProductDayAmount FirstDayAmount()
            {
                if (DayCount() > 0)
                {
                    for (var i = 0; i < 7; i++)
                    {
                        if (ContainsDay((Day)i))
                        {
                            return DayAmount((Day)i);
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// True when there are no entries or when every amount is within 0.0001 of the first
            /// entry's amount. Example: 1, 1.00005 and 1 count as constant, but 1 and 2 do not.
            /// </summary>
            public bool ConstantWeek()
            {
                if (DayCount() == 0)
                {
                    return true;
                }

                var firstDayAmount = ProductDayAmounts[0].Amount;
                foreach (var dayAmount in ProductDayAmounts)
                {
                    if (Math.Abs(dayAmount.Amount - firstDayAmount) > 0.0001)
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// For a constant week, shows the first entry's amount followed by the unit the
            /// medicine gives for that amount. Otherwise returns a fixed localized day-specific
            /// text.
            /// </summary>
            public string AmountText()
            {
                if (ConstantWeek())
                {
                    var dayAmount = DayAmount(0);
                    return dayAmount.Amount + " " + Medicine.Unit(dayAmount.Amount);
                }
                else
                {
                    return AppResources.MedicineListObjectDaySpecific;
                }
            }

            public string FrequencyText()
            {
                return StringWithDays(Days());
            }

            /// <summary>
            /// Has fixed texts for all seven days, for the five days without Saturday and Sunday,
            /// and for exactly Saturday plus Sunday. A single day gets its capitalized full name,
            /// and any other set gets the On text followed by short names.
            /// </summary>
            string StringWithDays(HashSet<Day> days)
            {
                var dayString = "";
                if (days.Count == 7)
                {
                    return AppResources.MedicineListObjectEveryDay;
                }
                else if (days.Count == 5 && !days.Contains(Day.Saturday) && !days.Contains(Day.Sunday))
                {
                    return AppResources.MedicineListObjectWeekDays;
                }
                else if (days.Count == 2 && days.Contains(Day.Saturday) && days.Contains(Day.Sunday))
                {
                    return AppResources.MedicineListObjectInWeekend;
                }
                else if (days.Count == 1)
                {
                    // The loop returns on the set's only element, which takes the single day out
                    // of the set.
                    foreach (var day in days)
                    {
                        return UppercaseFirst(LongString(day));
                    }
                }
                else
                {
                    dayString = MedicineResources.MedicineListObjectOn + " ";
                    // Names follow the HashSet's enumeration order. Each gets ", " appended, and
                    // TrimEnd then removes the trailing comma and spaces.
                    foreach (var day in days)
                    {
                        dayString += ShortString(day) + ", ";
                    }

                    dayString = dayString.TrimEnd(',', ' ');
                }

                return UppercaseFirst(dayString);
            }

            string ShortString(Day day)
            {
                {
                    // Any value other than Monday to Saturday falls to the Sunday text, as in
                    // LongString.
                    return day switch
                    {
                        Day.Monday => MedicineResources.MedicineListObjectMon,
                        Day.Tuesday => MedicineResources.MedicineListObjectTue,
                        Day.Wednesday => MedicineResources.MedicineListObjectWed,
                        Day.Thursday => MedicineResources.MedicineListObjectThu,
                        Day.Friday => MedicineResources.MedicineListObjectFri,
                        Day.Saturday => MedicineResources.MedicineListObjectSat,
                        _ => MedicineResources.MedicineListObjectSun,
                    };
                }
            }

            string LongString(Day day)
            {
                {
                    return day switch
                    {
                        Day.Monday => MedicineResources.MedicineListObjectMonday,
                        Day.Tuesday => MedicineResources.MedicineListObjectTuesday,
                        Day.Wednesday => MedicineResources.MedicineListObjectWednesday,
                        Day.Thursday => MedicineResources.MedicineListObjectThursday,
                        Day.Friday => MedicineResources.MedicineListObjectFriday,
                        Day.Saturday => MedicineResources.MedicineListObjectSaturday,
                        _ => MedicineResources.MedicineListObjectSunday,
                    };
                }
            }

            /// <summary>
            /// Returns an empty string for null or empty input. Otherwise upper-cases only the
            /// first character, using the current culture.
            /// </summary>
            string UppercaseFirst(string s)
            {
                if (string.IsNullOrEmpty(s))
                {
                    return string.Empty;
                }

                return char.ToUpper(s[0]) + s.Substring(1);
            }

            public int DayCount()
            {
                return ProductDayAmounts.Count;
            }

            /// <summary>
            /// With no entries, all seven days are returned, so FrequencyText shows the every-day
            /// text for an empty schedule. Otherwise returns the distinct days that have entries.
            /// </summary>
            public HashSet<Day> Days()
            {
                HashSet<Day> days = new HashSet<Day>();
                if (ProductDayAmounts.Count == 0)
                {
                    days.Add(Day.Monday);
                    days.Add(Day.Tuesday);
                    days.Add(Day.Wednesday);
                    days.Add(Day.Thursday);
                    days.Add(Day.Friday);
                    days.Add(Day.Saturday);
                    days.Add(Day.Sunday);
                }

                foreach (var productDayAmount in ProductDayAmounts)
                {
                    days.Add(productDayAmount.Day);
                }

                return days;
            }
        }
    }
}

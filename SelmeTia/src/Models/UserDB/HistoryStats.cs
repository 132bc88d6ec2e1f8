/*
 * Computes medication-adherence statistics from the intake history, where HistoryMedicine rows are
 * joined through HistoryMoment to HistoryDay, and turns them into one suggested message. Most
 * methods take a window given as days before today, turn it into midnight timestamps and run SQL
 * over the history. The counting, minimum-finding and delay helpers all feed
 * SuggestedHistoryStatsMessage. That method collects weighted candidate messages and picks one at
 * random through Choose. No state is kept between calls except the shared connection field.
 */
using SQLite;
using SelmeTia.Database;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeTia.Models.UserDB
{
    public static class HistoryStats
    {
        /// <summary>
        /// Set once when the class is first used. Only GetMinTakenIntakeOnDayOfWeek queries through
        /// it; every other query goes through IntakeHistoryProductTable.
        /// </summary>
        private static readonly SQLiteConnection db = DatabaseManager.UserDb;

        /// <summary>
        /// Counts history medicine entries whose day falls in the window, whether taken or not.
        /// This is the denominator that PercentageTaken uses.
        /// </summary>
        public static int TotalCount(int startDaysAgo, int endDaysAgo)
        {
            // The window is half-open, [start, end). The +1 on end makes the day endDaysAgo fully
            // included. For example, startDaysAgo 7 and endDaysAgo 0 run from midnight seven days
            // ago to midnight tomorrow, which is eight calendar days including today.
            var start = DateTime.Today.AddDays(-1 * startDaysAgo);
            var end = DateTime.Today.AddDays(-1 * endDaysAgo + 1);

            // Both bounds are passed as SecondsSince1970 values, the form the query compares
            // d.Date against.
            return IntakeHistoryProductTable.ExecuteScalar<int>("SELECT COUNT(*) FROM HistoryMedicine m " +
                "INNER JOIN HistoryMoment mo ON m.HistoryMomentId = mo.ID " +
                "INNER JOIN HistoryDay d ON mo.HistoryDayID = d.ID " +
                "WHERE d.Date >= ? AND d.Date < ?",
                start.SecondsSince1970(), end.SecondsSince1970());
        }

        /// <summary>
        /// Same joins and window as TotalCount, but it counts only entries with Taken = 1.
        /// </summary>
        public static int TotalTakenCount(int startDaysAgo, int endDaysAgo)
        {
            var start = DateTime.Today.AddDays(-1 * startDaysAgo);
            var end = DateTime.Today.AddDays(-1 * endDaysAgo + 1);

            return IntakeHistoryProductTable.ExecuteScalar<int>("SELECT COUNT(*) FROM HistoryMedicine m " +
                "INNER JOIN HistoryMoment mo ON m.HistoryMomentId = mo.ID " +
                "INNER JOIN HistoryDay d ON mo.HistoryDayID = d.ID " +
                "WHERE d.Date >= ? AND d.Date < ? AND m.Taken = 1",
                start.SecondsSince1970(), end.SecondsSince1970());
        }

        /// <summary>
        /// Both counts use the same window, so the result is a fraction from 0 to 1, not a percent.
        /// For example, 9 taken out of 12 gives 0.75.
        /// </summary>
        public static double PercentageTaken(int startDaysAgo, int endDaysAgo = 0)
        {
            var takenCount = TotalTakenCount(startDaysAgo, endDaysAgo);
            var totalCount = TotalCount(startDaysAgo, endDaysAgo);
            return takenCount * 1.0 / totalCount;
        }

        /// <summary>
        /// Groups by medicine name, so entries sharing a name are merged. ORDER BY Percentage with
        /// LIMIT 1 keeps the lowest ratio. FirstOrDefault yields null when the window has no rows.
        /// </summary>
        public static MedicineTakenInfo GetMinMedicineTaken(int startDaysAgo, int endDaysAgo)
        {
            var start = DateTime.Today.AddDays(-1 * startDaysAgo).SecondsSince1970();
            var end = DateTime.Today.AddDays(-1 * endDaysAgo + 1).SecondsSince1970();

            // The "* 1.0" forces real division in SQLite. Without it, SUM / COUNT on integers
            // would truncate, for example 2 / 3 to 0.
            return IntakeHistoryProductTable.Query<MedicineTakenInfo>(
                "SELECT m.Name, m.UserMedicineId, SUM(Taken) AS Taken, COUNT(*) AS Total, SUM(Taken) * 1.0 / COUNT(Taken) AS Percentage " +
                "FROM HistoryMedicine m " +
                "INNER JOIN HistoryMoment mo ON m.HistoryMomentId = mo.ID " +
                "INNER JOIN HistoryDay d ON mo.HistoryDayID = d.ID " +
                "WHERE d.Date >= ? AND d.Date < ? " +
                "GROUP BY m.Name " +
                "ORDER BY Percentage LIMIT 1", start, end).FirstOrDefault();
        }

        /// <summary>
        /// Finds the intake with the lowest taken ratio. Here the upper bound is not shifted by a
        /// day and is compared with &lt;=, so the range runs from start through end's own midnight
        /// timestamp.
        /// </summary>
        public static IntakeTakenInfo GetMinIntakeTaken(int startDaysAgo, int endDaysAgo)
        {
            var start = DateTime.Today.AddDays(-1 * startDaysAgo);
            var end = DateTime.Today.AddDays(-1 * endDaysAgo);

            return IntakeHistoryProductTable.Query<IntakeTakenInfo>(
                "SELECT i.ID AS IntakeId, SUM(Taken) AS Taken, COUNT(*) AS Total, SUM(Taken) * 1.0 / COUNT(Taken) AS Percentage " +
                "FROM HistoryMedicine m " +
                "INNER JOIN HistoryMoment mo ON m.HistoryMomentId = mo.ID " +
                "INNER JOIN HistoryDay d ON mo.HistoryDayID = d.ID " +
                "INNER JOIN IntakeMoment imo ON imo.ID = mo.IntakeMomentId " +
                "INNER JOIN Intake i ON i.ID = imo.IntakeId " +
                "WHERE d.Date >= ? AND d.Date <= ? " +
                "GROUP BY i.ID " +
                "ORDER BY Percentage LIMIT 1", start.SecondsSince1970(), end.SecondsSince1970()).FirstOrDefault();
        }

        /// <summary>
        /// Builds per-weekday taken and total counts day by day across the window, then returns the
        /// weekday with the lowest taken ratio.
        /// </summary>
        public static DayTakenInfo GetMinTakenDayOfWeek(int startDaysAgo, int endDaysAgo)
        {
            DateTime end, start = DateTime.Today.AddDays(-1 * startDaysAgo);
            end = DateTime.Today.AddDays(-1 * endDaysAgo + 1);

            var date = start;
            var totalDict = new Dictionary<DayOfWeek, int>();
            var takenDict = new Dictionary<DayOfWeek, int>();

            // Pre-seeding all seven days to zero lets the += below work without key checks. The
            // order of this array also sets which day is checked first when picking the minimum.
            DayOfWeek[] week = { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday };
            foreach (var day in week)
            {
                totalDict[day] = 0;
                takenDict[day] = 0;
            }

            // Each date costs two queries, one for taken and one for total, over its own one-day
            // range. A window of N days therefore runs 2N queries.
            while (date < end)
            {
                var endOfDay = date.AddDays(1);

                var taken = IntakeHistoryProductTable.ExecuteScalar<int>("SELECT COUNT(*) FROM HistoryMedicine m " +
                  "INNER JOIN HistoryMoment mo ON m.HistoryMomentId = mo.ID " +
                  "INNER JOIN HistoryDay d ON mo.HistoryDayID = d.ID " +
                  "WHERE d.Date >= ? AND d.Date < ? AND m.Taken = 1",
                  date.SecondsSince1970(), endOfDay.SecondsSince1970());

                var total = IntakeHistoryProductTable.ExecuteScalar<int>("SELECT COUNT(*) FROM HistoryMedicine m " +
                   "INNER JOIN HistoryMoment mo ON m.HistoryMomentId = mo.ID " +
                   "INNER JOIN HistoryDay d ON mo.HistoryDayID = d.ID " +
                   "WHERE d.Date >= ? AND d.Date < ?",
                   date.SecondsSince1970(), endOfDay.SecondsSince1970());

                takenDict[date.DayOfWeek] += taken;
                totalDict[date.DayOfWeek] += total;

                date = date.AddDays(1);
            }


            var min = -1.0;
            var minDay = DayOfWeek.Monday;
            foreach (var day in week)
            {
                // A weekday with no records gives 0/0, which is NaN. Comparisons with NaN are
                // false, so such a day never replaces an earlier minimum. Monday, checked first,
                // is always taken as the starting minimum whatever its value.
                var value = takenDict[day] * 1.0 / totalDict[day];
                if (min < 0 || value < min)
                {
                    min = value;
                    minDay = day;
                }
            }
            return new DayTakenInfo { Total = totalDict[minDay], Taken = takenDict[minDay], Percentage = min, Day = minDay };
        }

        /// <summary>
        /// Maps to Sunday-first numbering, 0 through 6. The offset arithmetic below relies on that
        /// numbering.
        /// </summary>
        private static int DayOfWeekToInt(DayOfWeek dayOfweek)
        {
            switch (dayOfweek)
            {
                case DayOfWeek.Sunday:
                    return 0;
                case DayOfWeek.Monday:
                    return 1;
                case DayOfWeek.Tuesday:
                    return 2;
                case DayOfWeek.Wednesday:
                    return 3;
                case DayOfWeek.Thursday:
                    return 4;
                case DayOfWeek.Friday:
                    return 5;
                case DayOfWeek.Saturday:
                    return 6;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Adds up, over every date in the window that falls on dayOfWeek, the lowest-ratio intake
        /// of that date. It then returns the intake with the lowest combined ratio.
        /// </summary>
        public static IntakeTakenInfo GetMinTakenIntakeOnDayOfWeek(DayOfWeek dayOfWeek, int startDaysAgo, int endDaysAgo)
        {
            var start = DateTime.Today.AddDays(-1 * startDaysAgo);
            var end = DateTime.Today.AddDays(-1 * endDaysAgo + 1);

            // Moves start forward to the first date with the requested weekday. For example, if
            // start is a Wednesday (3) and Monday (1) is wanted, diff is 1 - 3 = -2, which becomes
            // 5, so start moves five days ahead to the next Monday.
            var diff = 0 - DayOfWeekToInt(start.DayOfWeek) + DayOfWeekToInt(dayOfWeek);
            if (diff < 0)
            {
                diff += 7;
            }
            start = start.AddDays(diff);

            var date = start;
            var totalDict = new Dictionary<String, int>();
            var takenDict = new Dictionary<String, int>();

            while (date < end)
            {
                var endOfDay = date.AddDays(1);
                // The date filter sits in the INNER JOIN condition, which acts like a WHERE here.
                // LIMIT 1 means each date contributes only its single lowest-percentage intake.
                foreach (var info in db.Query<IntakeTakenInfo>(
                    "SELECT i.ID AS IntakeId, SUM(Taken) AS Taken, COUNT(*) AS Total, SUM(Taken) * 1.0 / COUNT(Taken) AS Percentage " +
                    "FROM HistoryMedicine m " +
                    "INNER JOIN HistoryMoment mo ON m.HistoryMomentId = mo.ID " +
                    "INNER JOIN HistoryDay d ON mo.HistoryDayID = d.ID " +
                    "INNER JOIN IntakeMoment imo ON imo.ID = mo.IntakeMomentId " +
                    "INNER JOIN Intake i ON i.ID = imo.IntakeId AND d.Date >= ? AND d.Date < ? " +
                    "GROUP BY i.ID " +
                    "ORDER BY Percentage LIMIT 1",
                    date.SecondsSince1970(), endOfDay.SecondsSince1970()))
                {
                    if (!totalDict.ContainsKey(info.IntakeId))
                    {
                        totalDict[info.IntakeId] = 0;
                        takenDict[info.IntakeId] = 0;
                    }
                    totalDict[info.IntakeId] += info.Total;
                    takenDict[info.IntakeId] += info.Taken;
                }
                // Steps one week at a time, so only dates with the requested weekday are visited.
                date = date.AddDays(7);
            }


            var min = -1.0;
            var minIntakeId = default(String);
            // Keys of both dictionaries are always added together, so the lookup in totalDict
            // cannot miss.
            foreach (var key in takenDict)
            {
                var value = takenDict[key.Key] * 1.0 / totalDict[key.Key];
                if (min < 0 || value < min)
                {
                    min = value;
                    minIntakeId = key.Key;
                }
            }
            // When no date matched, a zeroed result with a null IntakeId is returned instead of
            // null. Callers test IntakeId to detect this case.
            if (minIntakeId == null)
            {
                return new IntakeTakenInfo { Total = 0, Taken = 0, Percentage = 0, IntakeId = null };
            }
            return new IntakeTakenInfo { Total = totalDict[minIntakeId], Taken = takenDict[minIntakeId], Percentage = min, IntakeId = minIntakeId };

        }

        /// <summary>
        /// Collects one delay value per filled-in entry in the window. FilledInDate &gt; 0 excludes
        /// entries that were never filled in. Each value is the Diff computed by IntakeDelayInfo.
        /// </summary>
        private static List<int> IntakeDelays(int startDaysAgo, int endDaysAgo)
        {
            var start = DateTime.Today.AddDays(-1 * startDaysAgo);
            var end = DateTime.Today.AddDays(-1 * endDaysAgo + 1);

            var results = new List<int>();


            foreach (var info in IntakeHistoryProductTable.Query<IntakeDelayInfo>("SELECT m.FilledInDate, mo.Hour, mo.Minute, d.Date FROM HistoryMedicine m " +
                "INNER JOIN HistoryMoment mo ON m.HistoryMomentId = mo.ID " +
                "INNER JOIN HistoryDay d ON mo.HistoryDayID = d.ID WHERE " +
                "m.FilledInDate > 0 AND d.Date >= ? AND d.Date < ?", start.SecondsSince1970(), end.SecondsSince1970()))
            {
                results.Add(info.Diff);
            }

            return results;
        }

        /// <summary>
        /// Averages Diff per intake using integer division, then sorts the averages ascending. For
        /// example, delays of 100 and 251 for one intake average to 175.
        /// </summary>
        private static List<IntakeWithDelay> IntakeIntakeDelays(int startDaysAgo, int endDaysAgo)
        {
            var start = DateTime.Today.AddDays(-1 * startDaysAgo);
            var end = DateTime.Today.AddDays(-1 * endDaysAgo + 1);

            var totalDict = new Dictionary<string, int>();
            var countDict = new Dictionary<string, int>();

            foreach (var info in IntakeHistoryProductTable.Query<IntakeIntakeDelayInfo>("SELECT m.FilledInDate, mo.Hour, mo.Minute, d.Date, i.ID AS IntakeId FROM HistoryMedicine m " +
                "INNER JOIN HistoryMoment mo ON m.HistoryMomentId = mo.ID " +
                "INNER JOIN HistoryDay d ON mo.HistoryDayID = d.ID " +
                "INNER JOIN IntakeMoment imo ON imo.ID = mo.IntakeMomentId " +
                "INNER JOIN Intake i ON i.ID = imo.IntakeId WHERE " +
                "m.FilledInDate > 0 AND d.Date >= ? AND d.Date < ?", start.SecondsSince1970(), end.SecondsSince1970()))
            {
                if (!totalDict.ContainsKey(info.IntakeId))
                {
                    totalDict[info.IntakeId] = 0;
                    countDict[info.IntakeId] = 0;
                }
                totalDict[info.IntakeId] += info.Diff;
                countDict[info.IntakeId] += 1;
            }

            var results = new List<IntakeWithDelay>();

            foreach (var key in totalDict)
            {
                results.Add(new IntakeWithDelay() { IntakeId = key.Key, Diff = totalDict[key.Key] / countDict[key.Key] });
            }
            results.Sort((p1, p2) => p1.Diff.CompareTo(p2.Diff));

            return results;
        }


        /// <summary>
        /// Each weekday is evaluated with a fixed window of 7 days back through today. That span is
        /// eight days, so today's weekday covers two dates and every other weekday covers one.
        /// </summary>
        public static IntakeDayTakenInfo GetMinIntakeWithDay(int startDaysAgo, int endDaysAgo)
        {
            // display IntakeTakenInfo<->DayOfWeek pair with minimal percentage
            DayOfWeek[] week = { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday };
            var dict = new Dictionary<DayOfWeek, IntakeTakenInfo>();
            foreach (var day in week)
            {
                dict[day] = GetMinTakenIntakeOnDayOfWeek(day, 7, 0);
            }


            var min = -1.0;
            IntakeTakenInfo minInfo = null;
            var minDay = DayOfWeek.Sunday;
            foreach (var key in dict)
            {
                // Skips the zeroed placeholders returned when a weekday had no data.
                if (key.Value != null && key.Value.IntakeId != null)
                {
                    if (min < 0 || key.Value.Percentage < min)
                    {
                        min = key.Value.Percentage;
                        minInfo = key.Value;
                        minDay = key.Key;
                    }
                }
            }
            if (minInfo == null || minInfo.IntakeId == null)
            {
                return null;
            }

            return new IntakeDayTakenInfo { Info = minInfo, Day = minDay };
        }

        /// <summary>
        /// Integer mean of the delays, for example 100 and 250 give 175. An empty list divides 0 by
        /// 1 and returns 0.
        /// </summary>
        public static int AverageIntakeDelay(int startDaysAgo, int endDaysAgo)
        {
            var list = IntakeDelays(startDaysAgo, endDaysAgo);
            var sum = 0;
            foreach (var elem in list)
            {
                sum += elem;
            }
            return sum / (list.Count == 0 ? 1 : list.Count);
        }

        /// <summary>
        /// Population standard deviation, which divides by Count rather than Count - 1, rounded to
        /// an int. For example, 100 and 300 have mean 200, squared deviations of 10000 each,
        /// variance 10000 and result 100.
        /// </summary>
        public static int StdDevIntakeDelay(int startDaysAgo, int endDaysAgo)
        {
            var list = IntakeDelays(startDaysAgo, endDaysAgo);

            double average = 0;
            foreach (var elem in list)
            {
                average += elem;
            }
            average /= list.Count;

            double sum = 0;
            foreach (var elem in list)
            {
                sum += Math.Pow((elem - average), 2);
            }

            sum /= list.Count;

            return (int)Math.Round(Math.Sqrt(sum));
        }

        /// <summary>
        /// Returns the localized day name used in messages. Any value other than Monday through
        /// Saturday falls to the Sunday string.
        /// </summary>
        private static string LongString(DayOfWeek dayOfWeek)
        {
            if (dayOfWeek == DayOfWeek.Monday)
            {
                return AppResources.HistoryStatsMonday;
            }
            else if (dayOfWeek == DayOfWeek.Tuesday)
            {
                return AppResources.HistoryStatsTuesday;
            }
            else if (dayOfWeek == DayOfWeek.Wednesday)
            {
                return AppResources.HistoryStatsWednesday;
            }
            else if (dayOfWeek == DayOfWeek.Thursday)
            {
                return AppResources.HistoryStatsThursday;
            }
            else if (dayOfWeek == DayOfWeek.Friday)
            {
                return AppResources.HistoryStatsFriday;
            }
            else if (dayOfWeek == DayOfWeek.Saturday)
            {
                return AppResources.HistoryStatsSaturday;
            }
            else
            {
                return AppResources.HistoryStatsSunday;
            }
        }
        /// <summary>
        /// Each check below adds a candidate with a weight. The weight is the candidate's relative
        /// chance of being picked by Choose. The method returns null when nothing qualifies.
        /// </summary>
        public static String SuggestedHistoryStatsMessage()
        {
            var messages = new List<SuggestedMessage>();
            var adherence = PercentageTaken(7, 0);
            var totalPills = TotalTakenCount(30, 0);

            // With exactly one entry in the last 30 days, only the taken or not-taken message is
            // offered and the method returns early.
            if (TotalCount(30, 0) == 1)
            {
                if (totalPills == 1)
                {
                    messages.Add(new SuggestedMessage { Message = AppResources.HistoryStatsTakenMedicationMessage, Weight = 250 });
                }
                else
                {
                    messages.Add(new SuggestedMessage { Message = AppResources.HistoryStatsNotTakenMedicationMessage, Weight = 250 });
                }

                var chosen = Choose(messages);
                if (chosen != null)
                {
                    return chosen.Message;
                }
                return null;
            }

            if (PercentageTaken(30, 7) < 5 && adherence > 3)
            {
                messages.Add(new SuggestedMessage { Message = AppResources.HistoryStatsStartedTakingMedicationMessage, Weight = 250 });
            }

            // Returning here also drops any candidate added above.
            if (adherence < 0.2 || TotalTakenCount(14, 0) < 3)
            {
                return null; // everything wrong, be silent.
            }

            // The bounds are exclusive. Adherence of exactly 0.8, or between 0.9 and 0.95, adds
            // none of these three messages.
            if (adherence > 0.7 && adherence < 0.8)
            {
                messages.Add(new SuggestedMessage { Message = AppResources.HistoryStatsTakesInAccuratelyMessage, Weight = 100 });
            }
            if (adherence > 0.8 && adherence < 0.9)
            {
                messages.Add(new SuggestedMessage { Message = AppResources.HistoryStatsTakesInVeryAccuratelyMessage, Weight = 150 });
            }
            if (adherence > 0.95)
            {
                messages.Add(new SuggestedMessage { Message = AppResources.HistoryStatsTakesInPerfectMessage, Weight = 250 });
            }

            var minTakenDay = GetMinTakenDayOfWeek(7, 0);
            // The threshold is 80% of weekly adherence. For example, adherence 0.9 flags a weekday
            // below 0.72.
            if (minTakenDay.Percentage < adherence * 0.8)
            {
                var day = LongString(minTakenDay.Day);
                messages.Add(new SuggestedMessage { Message = String.Format(AppResources.HistoryStatsDifficultDayMessage, day), Weight = 200 });
            }
            var minMedicines = GetMinMedicineTaken(7, 0);
            if (minMedicines != null && minMedicines.Percentage < adherence * 0.8)
            {
                messages.Add(new SuggestedMessage { Message = String.Format(AppResources.HistoryStatsDifficultMedicineMessage, minMedicines.Name), Weight = 100 });
            }

            var minMoment = GetMinIntakeTaken(7, 0);
            if (minMoment != null && minMoment.Percentage < adherence * 0.8 && minMoment.IntakeId != null)
            {
                messages.Add(new SuggestedMessage { Message = String.Format(AppResources.HistoryStatsDifficultMomentMessage, minMoment.Intake.Name), Weight = 150 });
            }

            var avg = AverageIntakeDelay(7, 0);
            var stddev = StdDevIntakeDelay(7, 0);


            // 30 * 60 = 1800, compared in the units of Diff. The stddev check below uses the same
            // threshold.
            if (avg > 30 * 60)
            {
                messages.Add(new SuggestedMessage { Message = AppResources.HistoryStatsHalfHourLateMessage, Weight = 100 });
            }

            var minIntakeWithDelays = IntakeIntakeDelays(7, 0);

            if (minIntakeWithDelays.Count > 0)
            {
                // After the ascending sort in IntakeIntakeDelays, index 0 holds the intake with
                // the smallest average delay.
                if (minIntakeWithDelays[0].Diff > 1.5 * avg)
                {
                    messages.Add(new SuggestedMessage { Message = String.Format(AppResources.HistoryStatsMomentLateMessage, minIntakeWithDelays[0].Intake.Name), Weight = 150 });
                }
            }

            if (stddev > 30 * 60)
            {
                messages.Add(new SuggestedMessage { Message = AppResources.HistoryStatsHighStandardDeviationMessage, Weight = 300 });
            }

            DayOfWeek[] week = { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday };
            var dict = new Dictionary<DayOfWeek, IntakeTakenInfo>();
            foreach (var day in week)
            {
                dict[day] = GetMinTakenIntakeOnDayOfWeek(day, 7, 0);
            }


            var r = GetMinIntakeWithDay(7, 0);

            if (r != null)
            {
                var day = LongString(r.Day);
                messages.Add(new SuggestedMessage { Message = String.Format(AppResources.HistoryStatsDifficultMomentOnDayMessage, day, r.Info.Intake.Name), Weight = 100 });
            }

            // Covers the last four days, from three days ago through today, and is compared with
            // the eight-day adherence. For example, with adherence 0.6 the thresholds are 0.69 for
            // a 1.15 factor and 0.9 for a 1.5 factor.
            var newAdherence = PercentageTaken(3, 0);
            if (newAdherence > adherence * 1.15)
            {
                messages.Add(new SuggestedMessage { Message = AppResources.HistoryStatsMoreTakenInMessage, Weight = 200 });
            }
            if (newAdherence > adherence * 1.5)
            {
                messages.Add(new SuggestedMessage { Message = AppResources.HistoryStatsWayMoreTakenInMessage, Weight = 300 });
            }
            if (newAdherence > adherence * 1.15)
            {
                messages.Add(new SuggestedMessage { Message = AppResources.HistoryStatMoreAccuratelyTakenInMessage, Weight = 100 });
            }


            var newAverage = AverageIntakeDelay(3, 0);
            if (newAverage > avg * 1.15)
            {
                messages.Add(new SuggestedMessage { Message = AppResources.HistoryStatLessAccuratelyTakenInMessage, Weight = 200 });
            }
            if (newAverage < avg * 1.15)
            {
                messages.Add(new SuggestedMessage { Message = AppResources.HistoryStatMoreAccuratelyTakenInMessage, Weight = 100 });
            }

            if (adherence < 0.5 && newAdherence > 0.7)
            {
                messages.Add(new SuggestedMessage { Message = AppResources.HistoryStatIncreasedAdherenceMessage, Weight = 200 });
            }

            var chosenOne = Choose(messages);

            if (chosenOne != null)
            {
                return chosenOne.Message;
            }
            return null;

        }

        /// <summary>
        /// Weighted random pick. For weights 100 and 250, total is 350 and sel is in [0, 350). A
        /// sel below 100 picks the first item and any other picks the second. An empty list gives
        /// default(T), which is null for SuggestedMessage.
        /// </summary>
        private static T Choose<T>(List<T> list) where T : IWeighted
        {
            if (list.Count == 0)
            {
                return default(T);
            }
            int total = 0;
            foreach (var elem in list)
            {
                total += elem.Weight;
            }

            int sel = new Random().Next(total);
            int accum = 0;
            foreach (var elem in list)
            {
                accum += elem.Weight;
                if (sel < accum)
                {
                    return elem;
                }
            }

            // Reached only if the loop ends without a pick, and then returns the last item.
            return list[list.Count - 1];
        }

        private class SuggestedMessage : IWeighted
        {
            public String Message { get; set; }
            public int Weight { get; set; }
        }

        private interface IWeighted
        {
            int Weight { get; set; }
        }
    }
}

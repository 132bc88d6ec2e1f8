/*
 * Builds and caches the medicine intake schedule as IntakeHistoryDay objects, merging days already
 * stored in the history tables with days generated from moments and their doses. ScheduleService
 * keeps a dictionary of days keyed by a section index, where TodaySection is the key of the first
 * stored day from today onward (or of the last stored day). Under a shared lock it grows that
 * cache outward in either direction, by date or by index. Reset must run first, and the
 * constructor calls it, because it sets FirstDate, LastDate, TodaySection and the loaded date
 * range that LoadTillDay and LoadTillIndex extend. Both loaders go through
 * GenerateCombinedScheduleBetweenDates, which adds output of GenerateScheduleDays, built one
 * moment entry at a time by GenerateHistoryForMomentOnDay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelmeTia.Controllers;
using SelmeTia.DI;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Util;
using SelmeTia.ViewModels.Schedule;
using SQLite;

namespace SelmeTia.Services
{
    /// <summary>
    ///     Class for the "Moments"-data associated with a group
    /// </summary>
    public class MomentData
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public MomentData()
        {
        }

        /// <summary>
        ///     Constructor with moment associated with the group
        /// </summary>
        /// <param name="moment">Moment to associate</param>
        public MomentData(Moment moment)
        {
            MomentId = moment.Id;
            Name = moment.Name;
            // Time takes the first entry of the moment's per-weekday TimeOfDay list, which
            // GenerateHistoryForMomentOnDay treats as minutes since midnight.
            Time = moment.TimeOfDay.First();
            TimeString = new MomentTimeHelper(moment.TimeOfDay, false).TimeString;
            Icon = moment.Icon;
            Amount = 0;
            // One slot per weekday, all starting at zero, while the single Amount also starts at
            // zero.
            Amounts = new float[7];
        }

        /// <summary>
        ///     Id of the associated moment
        /// </summary>
        public string MomentId;
        public string Name;
        public string TimeString;
        /// <summary>
        /// Minutes since midnight from the moment's first TimeOfDay entry, as set by the moment
        /// constructor; for example 510 means 08:30.
        /// </summary>
        public int Time;
        /// <summary>
        ///     The <see cref="IconType" /> for the moment's icon
        /// </summary>
        public IconType Icon;
        /// <summary>
        ///     The amount of medicine used at the moment
        /// </summary>
        public float Amount;
        /// <summary>
        ///     the amounts when giving different amounts for each day.
        /// </summary>
        public float[] Amounts;
        public string VariableAmounts;
       
    }

    /// <summary>
    ///     Class for info about n weeks on then n weeks off
    /// </summary>
    public class StopWeekCycle
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public StopWeekCycle()
        {
            // Each new instance takes the current counter value and then advances it, so ids count
            // up from 0 in construction order for the life of the process.
            Id = CurrentId++;
        }

        /// <summary>
        ///     Next id to hand out
        /// </summary>
#pragma warning disable CA2211

        public static int CurrentId;
        /// <summary>
        ///     weeks with medicine intake
        /// </summary>
#pragma warning restore CA2211
        public int WeeksOn;
        /// <summary>
        ///     Weeks without medicine intake
        /// </summary>
        public int WeeksOff;
        /// <summary>
        ///     Id of the instance
        /// </summary>
        public int Id { get; }
    }

    /// <summary>
    /// Serves schedule days by date or by section index from an in-memory cache, loading or
    /// generating the missing range on demand.
    /// </summary>
    public class ScheduleService : IScheduleService
    {
        /// <summary>
        /// Resolves the registered IScheduleService from the container on every access rather than
        /// holding a field.
        /// </summary>
        public static IScheduleService Instance => Container.Resolve<IScheduleService>();

        public SelmeTia.ViewModels.Schedule.Date FirstDate { get; private set; }

        public SelmeTia.ViewModels.Schedule.Date LastDate { get; private set; }
        /// <summary>
        /// Inclusive date span already covered by loading; the loaders return early for dates
        /// inside it and DateLoaded only ever widens it.
        /// </summary>
        private SelmeTia.ViewModels.Schedule.Date _firstDateLoaded;
        private SelmeTia.ViewModels.Schedule.Date _lastDateLoaded;

        public bool CanGenerateSchedule { get; private set; }
        /// <summary>
        ///     Day index representing Today
        /// </summary>
        public int TodaySection { get; private set; }

        /// <summary>
        /// Section index to day; keys are contiguous around TodaySection, rising into the future
        /// and falling into the past, and can be negative.
        /// </summary>
        private readonly Dictionary<int, IntakeHistoryDay> _cachedHistoryDays = new Dictionary<int, IntakeHistoryDay>();
        /// <summary>
        /// Guards the cache and the loaded range shared by Reset and both loaders.
        /// </summary>
        private readonly object _cacheLock = new object();

        public ScheduleService()
        {
            Reset();
        }

        /// <summary>
        /// Reloads the schedule boundaries and clears the cache
        /// </summary>
        public void Reset()
        {
            lock (_cacheLock)
            {
                _cachedHistoryDays.Clear();
                // By the count formula used in GenerateScheduleDays, a day with at least one
                // moment has an ElementCount above 1, so this finds the earliest stored day that
                // holds moments.
                var firstHistoryDay = IntakeHistoryDay.FirstOrDefault("ElementCount > 1 order by Date");
                FirstDate = (Date)(firstHistoryDay?.Date ?? DateTime.Today);

                TodaySection = -1;
                if (firstHistoryDay != null)
                {
                    // Counts stored days with moments before today, which is the zero-based
                    // position of the first such day from today onward; dates are compared as
                    // seconds since 1970.
                    TodaySection = IntakeHistoryDay.ExecuteScalar<int>($"select count() from HistoryDay where ElementCount > 1 and Date < '{SelmeTiaExtensions.SecondsSince1970(Date.Today.ToDateTime())}'");
                    var needsGeneration = IntakeHistoryDay.FirstOrDefault($"ElementCount > 1 and Date >= '{SelmeTiaExtensions.SecondsSince1970(Date.Today.ToDateTime())}' order by Date");
                    if (needsGeneration == null)
                    {
                        // With no stored day from today onward, the latest stored day is used and
                        // its position is one less than the count, e.g. two past days give count 2
                        // and key 1.
                        var intakeHistoryDay = IntakeHistoryDay.FirstOrDefault("ElementCount > 1 order by Date desc");
                        if (intakeHistoryDay != null)
                        {
                            needsGeneration = intakeHistoryDay;
                            TodaySection -= 1;
                        }
                    }

                    if (needsGeneration != null)
                    {
                        // Seeds the cache with one anchor day so later loads number outward from
                        // TodaySection.
                        _cachedHistoryDays[TodaySection] = needsGeneration;
                    }

                    // The loaded range starts as just the anchor's date, so the first load in
                    // either direction begins next to it.
                    _firstDateLoaded = (Date)(needsGeneration?.Date ?? (DateTime)Date.Today);
                    _lastDateLoaded = (Date)(needsGeneration?.Date ?? (DateTime)Date.Today);
                }
                else
                {
                    _firstDateLoaded = Date.Today;
                    _lastDateLoaded = Date.Today;
                }

                CanGenerateSchedule = ScheduleController.CheckCanGenerate();
                if (CanGenerateSchedule)
                {
                    // With no stored history but a schedule to generate, today's section becomes 0
                    // and the first generated day is numbered from there.
                    if (TodaySection == -1)
                    {
                        TodaySection = 0;
                    }

                    // The schedule ends at the latest prescription end date, or today when there
                    // is no prescription.
                    LastDate = (Prescription.Query("select * from Prescription order by _endDateMillis desc limit 1").FirstOrDefault())?.EndDate ?? (Date)DateTime.Today;
                }
                else
                {
                    LastDate = (Date)DateTime.Today;
                }
            }
        }

        /// <summary>
        /// Loads the cache up to the date, then searches the cached values for it.
        /// </summary>
        public IntakeHistoryDay GetScheduleDay(Date date)
        {
            LoadTillDay(date);
            // Matches a day whose Date falls from the start of date up to one second before the
            // next midnight; yields null when no day with moments exists for that date.
            return _cachedHistoryDays.Values.FirstOrDefault(day => day.Date >= (DateTime)date && day.Date < ((DateTime)date).AddSeconds(-1).AddDays(1));
        }

        public IntakeHistoryDay GetScheduleDay(int index)
        {
            LoadTillIndex(index);
            // Null when loading could not reach the index, for example past LastDate or before
            // FirstDate.
            return !_cachedHistoryDays.ContainsKey(index) ? null : _cachedHistoryDays[index];
        }

        public IEnumerable<IntakeHistoryDay> GetScheduleDays(Date firstDate, Date lastDate, bool generateNew = false)
        {
            if (generateNew)
            {
                // Bypasses the cache and stored history and builds days purely from the current
                // moments and doses.
                return GenerateScheduleDays((DateTime)firstDate, (DateTime)lastDate);
            }

            LoadTillDay(firstDate);
            LoadTillDay(lastDate);

            // Both ends were loaded, so the span between them is covered; the values are filtered
            // but not sorted here.
            return _cachedHistoryDays.Values.Where(day => day.Date >= (DateTime)firstDate && day.Date < ((DateTime)lastDate).AddSeconds(-1).AddDays(1));
        }

        /// <summary>
        ///     Calculates the index of this day in the cached days.
        ///     ALERT: this index does have no relation to other indices
        /// </summary>
        /// <param name="date">Day to get index of</param>
        /// <returns>The index of the day. Returns 0 if day is not in the list</returns>
        public int GetIndex(Date date)
        {
            // The returned value is a cache key, so it shares numbering with TodaySection and
            // GetScheduleDay(int).
            if (date < FirstDate)
            {
                return 0;
            }

            LoadTillDay(date);
            if (_cachedHistoryDays.Keys.Count == 0)
            {
                return 0;
            }

            // Picks the earliest cached day on or after date, so a date without moments maps to
            // the next day that has them.
            var firstDateAfterDate = _cachedHistoryDays.Values.OrderBy(d => d.Date).FirstOrDefault(i => i.Date >= (DateTime)date);
            if (firstDateAfterDate == null)
            {
                // When every cached day is earlier, the newest key is returned.
                return _cachedHistoryDays.Keys.Max();
            }
            return _cachedHistoryDays.FirstOrDefault(i => i.Value  == firstDateAfterDate).Key;
        }

        public IntakeHistoryMoment GetFirstMomentAfter(DateTime referenceDate)
        {
            // Walks day by day from the reference date to LastDate, loading each day, until a
            // later moment is found; returns null if none is.
            for (var date = (Date)referenceDate; date <= LastDate; date = date.AddDays(1))
            {
                var day = GetScheduleDay(date);
                if (day != null)
                {
                    var list = day.IntakeHistoryMoments;
                    // Sorts the cached day's moment list in place, so the cached day keeps this
                    // order afterwards.
                    list.Sort((m1, m2) => m1.Date.CompareTo(m2.Date));
                    var target = list.FirstOrDefault(moment => moment.Date > referenceDate);
                    if (target != null)
                    {
                        return target;
                    }
                }
            }
            return null;
        }

        /// <summary>
        ///     Loads days in the cache until the day is reached
        /// </summary>
        /// <param name="date">Day to load to</param>
        private void LoadTillDay(Date date)
        {
            lock (_cacheLock)
            {
                if (date >= _firstDateLoaded && date <= _lastDateLoaded)
                {
                    return;
                }

                // Any date outside the loaded range is either after it, loaded forward, or before
                // it, loaded backward.
                var future = date > _lastDateLoaded;

                // The new span touches the loaded range: forward it starts the day after the last
                // loaded date, backward it ends the day before the first.
                var start = future ? _lastDateLoaded.AddDays(1) : date;
                var end = future ? date : _firstDateLoaded.AddDays(-1);

                // Keeps the start within FirstDate and LastDate and the end no later than
                // LastDate.
                if (start < FirstDate)
                {
                    start = FirstDate;
                }
                if (start > LastDate)
                {
                    start = LastDate;
                }
                if (end > LastDate)
                {
                    end = LastDate;
                }

                var list = GenerateCombinedScheduleBetweenDates(start, end);

                if (!future)
                {
                    // Backward loads are walked newest first so each day gets the next lower key.
                    list.Reverse();
                }

                var increment = future ? 1 : -1;
                // With an empty cache the first added day lands on TodaySection, e.g. TodaySection
                // 0 going forward starts at -1 and stores at 0; otherwise numbering continues from
                // the outermost key, e.g. keys 2 to 4 going backward give 1, 0, -1.
                var index = TodaySection - increment;
                if (_cachedHistoryDays.Keys.Count > 0)
                {
                    index = future ? _cachedHistoryDays.Keys.Max() : _cachedHistoryDays.Keys.Min();
                }

                foreach (var intakeHistoryDay in list)
                {
                    // Days already inside the loaded range are skipped so no day gets a second
                    // key.
                    if ((Date)intakeHistoryDay.Date >= _firstDateLoaded && (Date)intakeHistoryDay.Date <= _lastDateLoaded)
                    {
                        continue;
                    }
                    index += increment;
                    _cachedHistoryDays[index] = intakeHistoryDay;
                    // The loaded range grows only to the dates of days actually added.
                    DateLoaded((Date)intakeHistoryDay.Date);
                }
            }
        }

        /// <summary>
        ///     Loads days in the cache until the index is reached
        /// </summary>
        /// <param name="index">Index to load to</param>
        private void LoadTillIndex(int index)
        {
            lock (_cacheLock)
            {
                // future is true when every key is above index and past when every key is below
                // it; both are true for an empty cache.
                var future = !_cachedHistoryDays.Keys.Any(i => i <= index);
                var past = !_cachedHistoryDays.Keys.Any(i => i >= index);

                // An index inside the key span is treated as loaded, even when that key is
                // missing.
                if (!future && !past)
                {
                    return;
                }
                if (!CanGenerateSchedule && _cachedHistoryDays.Keys.Count == 0)
                {
                    return;
                }

                var increment = past ? 1 : -1;
                // With an empty cache the walk starts the day before today at index -1, so the
                // first day found is stored at 0.
                var start = Date.Yesterday;
                var oldIndex = -1;
                if (_cachedHistoryDays.Keys.Count > 0)
                {
                    oldIndex = past ? _cachedHistoryDays.Keys.Max() : _cachedHistoryDays.Keys.Min();
                    start = (Date)_cachedHistoryDays[oldIndex].Date;
                }

                // Steps one date at a time until enough days with moments are stored, e.g. keys 0
                // to 3 and index 5 keep generating dates after key 3's day until two more are
                // added at 4 and 5.
                while (increment == 1 ? oldIndex < index : oldIndex > index)
                {
                    start = start.AddDays(increment);
                    // Leaving the FirstDate to LastDate span ends the walk early and leaves the
                    // index unloaded.
                    if (start > LastDate || start < FirstDate)
                    {
                        return;
                    }

                    var newList = GenerateCombinedScheduleBetweenDates(start, start);
                    DateLoaded(start);
                    
                    // Days without moments are recorded as loaded but take no index.
                    if (newList.Count > 0 && newList[0].IntakeHistoryMoments.Count > 0)
                    {
                        oldIndex += increment;
                        _cachedHistoryDays[oldIndex] = newList[0];
                    }
                }
            }
        }

        /// <summary>
        /// Widens the loaded range to include date, never narrowing it.
        /// </summary>
        private void DateLoaded(Date date)
        {
            if (date > _lastDateLoaded)
            {
                _lastDateLoaded = date;
            }
            if (date < _firstDateLoaded)
            {
                _firstDateLoaded = date;
            }
        }

        /// <summary>
        ///     Generates <see cref="IntakeHistoryDay" /> of combination of the database schedule and the actual schedule
        /// </summary>
        /// <param name="startDate">Day to start generating</param>
        /// <param name="endDate">Day to stop generating</param>
        /// <returns>List of combined schedule</returns>
        private static List<IntakeHistoryDay> GenerateCombinedScheduleBetweenDates(Date startDate, Date endDate)
        {
            // Noon today rounded down to midnight plus one day is tomorrow at midnight, marked as
            // UTC; generation normally starts here.
            var weekPeriodStart = DateTime.SpecifyKind(DateTime.Today.AddHours(12).Date.AddDays(1), DateTimeKind.Utc);
            var historyDays = new List<IntakeHistoryDay>();

            // Stored days in the inclusive date span, oldest first, with their moments, medicines
            // and products loaded so callers get complete objects.
            foreach (var day in IntakeHistoryDay.Where(day => day.Date >= (DateTime)startDate && day.Date < endDate.ToDateTime().AddSeconds(-1).AddDays(1)).OrderBy(day => day.Date).ToList())
            {
                day.LoadChildren(false, false);
                foreach (var moment in day.IntakeHistoryMoments)
                {
                    moment.LoadIntakeHistoryMedicines();
                    foreach (var ihMedicine in moment.IntakeHistoryMedicines)
                    {
                        ihMedicine.LoadChildren();
                    } 
                }
                
                // Stored days with no moments are dropped, matching how generated days are
                // filtered.
                if (day.IntakeHistoryMoments.Count > 0)
                {
                    historyDays.Add(day);
                }
            }

            // When tomorrow is not earlier than the last stored day (or the start with none
            // stored), generation begins tomorrow, so today and past days come only from stored
            // history; otherwise it begins at startDate. Example: start three days ago, none
            // stored, generation runs from tomorrow to endDate.
            var newDaysWithoutHistory = GenerateScheduleDays(
                weekPeriodStart >= (historyDays.LastOrDefault()?.Date ?? (DateTime)startDate) ? weekPeriodStart : DateTime.SpecifyKind((DateTime)startDate, DateTimeKind.Utc), DateTime.SpecifyKind((DateTime)endDate, DateTimeKind.Utc));

            foreach (var scheduleDay in newDaysWithoutHistory)
            {
                // A stored day wins over a generated one on the same date.
                if (historyDays.Exists(day => day.Date.IsSameDayAs(scheduleDay.Date)))
                {
                    continue;
                }
                historyDays.Add(scheduleDay);
            }

            foreach (var day in historyDays)
            {
                // Orders each day's moments by minutes since midnight, e.g. 08:30 is 510.
                day.IntakeHistoryMoments = day.IntakeHistoryMoments.OrderBy(moment => moment.Minute + moment.Hour * 60).ToList();
            }

            historyDays.Sort((day1, day2) => day1.Date.CompareTo(day2.Date));
            return historyDays;
        }

        /// <summary>
        ///     Generates and returns a list of <see cref="IntakeHistoryDay" /> from the schedule prescriptions
        /// </summary>
        /// <param name="beginDate">Start date to generate</param>
        /// <param name="endDate">End date to generate</param>
        /// <returns>List of generated schedule</returns>
        private static List<IntakeHistoryDay> GenerateScheduleDays(DateTime beginDate, DateTime endDate)
        {
            var scheduleDays = new List<IntakeHistoryDay>();

            var moments = Moment.GetAll();
            // Inclusive of endDate; each iteration advances one day from beginDate.
            while (beginDate <= endDate)
            {
                // Each day is stamped at midnight UTC of beginDate's calendar date.
                var day = new IntakeHistoryDay
                {
                    Date = new DateTime(beginDate.Year, beginDate.Month, beginDate.Day, 0, 0, 0, DateTimeKind.Utc)
                };

                var historyOfDay = new List<IntakeHistoryMoment>();

                foreach (var moment in moments)
                {
                    var intakeHistoryMoment = GenerateHistoryForMomentOnDay(day, moment);
                    if (intakeHistoryMoment != null)
                    {
                        historyOfDay.Add(intakeHistoryMoment);
                    }
                }

                if (historyOfDay.Count > 0)
                {
                    historyOfDay.Sort(new MomentComparer());
                    day.IntakeHistoryMoments = historyOfDay;
                    // Day count is 1 for the day plus each moment's count, e.g. moments with 2 and
                    // 1 medicines count 3 and 2, giving 6.
                    day.ElementCount = 1 + day.IntakeHistoryMoments.Sum(moment => moment.ElementCount);
                    scheduleDays.Add(day);
                }
               
                beginDate = beginDate.AddDays(1);
            }

            return scheduleDays.OrderBy(day => day.Date).ToList();
        }

        /// <summary>
        ///     Generates an <see cref="IntakeHistoryMoment" /> for a <see cref="Moment" /> for a <see cref="IntakeHistoryDay"/>
        /// </summary>
        /// <param name="day">Associated <see cref="IntakeHistoryDay" /></param>
        /// <param name="moment">Moment to generate for</param>
        /// <returns>A generated <see cref="IntakeHistoryMoment" /></returns>
        private static IntakeHistoryMoment GenerateHistoryForMomentOnDay(IntakeHistoryDay day, Moment moment)
        {
            // TimeOfDay holds one time per weekday in minutes since midnight; 510 becomes 08:30.
            var timeOfDay = moment.TimeOfDay[(int)Statics.WeekDayConvert(day.Date.DayOfWeek)];

            var intakeHistoryMoment = new IntakeHistoryMoment
            {
                Hour = timeOfDay / 60,
                Minute = timeOfDay % 60,
                Icon = moment.Icon,
                Name = moment.Name,
                IntakeHistoryDay = day,
                MomentId = moment.Id
            };

            var intakeHistoryMedicines = new List<IntakeHistoryProduct>();

            moment.LoadChild(MomentTable.Child.MomentDoses);
            // Iterates a copy of the dose list.
            foreach (var momentDose in new List<MomentDoses>(moment.DosesOnMoment))
            {
                // Doses with no positive amount on this date add nothing.
                var amountOnDay = momentDose.AmountOnDay((Date)day.Date);
                if (amountOnDay <= 0)
                {
                    continue;
                }

                momentDose.Prescription.LoadChild(PrescriptionTable.Child.UserProduct);
                var userProduct = momentDose.Prescription.UserProduct;
                // Prescriptions without a user product are skipped.
                if (userProduct == null)
                {
                    continue;
                }

                var ihMedicine = new IntakeHistoryProduct
                {
                    Amount = amountOnDay,
                    EditAmountsOnIntake = momentDose.Prescription.EditAmountsOnIntake,
                    IntakeHistoryMoment = intakeHistoryMoment
                };
                ihMedicine.SetProduct(userProduct as UserProduct);

                intakeHistoryMedicines.Add(ihMedicine);
            }

            // A moment with no medicine that day yields null, so GenerateScheduleDays leaves it
            // out.
            if (intakeHistoryMedicines.Count <= 0)
            {
                return null;
            }
            
            intakeHistoryMedicines.Sort(new MedicineComparer());
            intakeHistoryMoment.IntakeHistoryMedicines = intakeHistoryMedicines;
            intakeHistoryMoment.IntakeHistoryMedicinesLoaded = true;
            // Moment count is 1 plus its medicines, e.g. 2 medicines give 3.
            intakeHistoryMoment.ElementCount = 1 + intakeHistoryMoment.IntakeHistoryMedicines.Count;
            return intakeHistoryMoment;
        }
    }
}

/*
 * Brings the saved intake history up to today and adds one-time intakes, writing only under
 * HistoryUpdatingLock. UpdateHistory runs on a pool thread. Holding the lock, it drops today's
 * untouched future moments if the schedule was invalidated, saves the planned moments still
 * missing, and resets the schedule service. After releasing the lock, it builds cards for the new
 * moments and raises the history events. The ElementCount of a day or moment counts the record
 * itself plus everything under it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelmeTia.Controllers;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.UserDB;
using SelmeTia.Services;
using SelmeTia.ViewModels.Schedule;

namespace SelmeTia
{
    /// <summary>
    /// Keeps the saved intake history (HistoryDay, HistoryMoment, HistoryMedicine) up to date with the schedule:
    /// every day up to today gets the moments and doses its prescriptions plan. Days after today are generated
    /// on the fly by the <see cref="ScheduleService"/>.
    /// </summary>
    public static class IntakeHistoryController
    {
        /// <summary>
        /// UpdateHistory and GenerateOneTimeIntake both take this lock, so those two never write
        /// days and their ElementCount at the same time.
        /// </summary>
        public static readonly object HistoryUpdatingLock = new object();

        public static event Action UpdatedHistory;

        /// <summary>
        /// True only while UpdateHistory holds the lock; the finally block clears it even when a
        /// step throws, before any cards or events are produced.
        /// </summary>
        public static bool IsUpdatingHistory { get; private set; }

        /// <summary>
        /// Set by InvalidateFutureHistory and cleared by the next UpdateHistory; any number of
        /// invalidations between two updates cause one removal.
        /// </summary>
        private static bool _futureHistoryInvalidated;

        /// <summary>
        /// The schedule changed: planned moments of today that lie ahead and are not filled in yet are
        /// generated again on the next <see cref="UpdateHistory"/>
        /// </summary>
        public static void InvalidateFutureHistory()
        {
            _futureHistoryInvalidated = true;
        }

        public static Task UpdateHistory()
        {
            return Task.Run(() =>
            {
                List<IntakeHistoryMoment> newMoments;
                lock (HistoryUpdatingLock)
                {
                    IsUpdatingHistory = true;
                    try
                    {
                        if (_futureHistoryInvalidated)
                        {
                            _futureHistoryInvalidated = false;
                            // Removal comes before AddMissingHistory, so the moments it deletes
                            // are saved again from the current schedule in the same run.
                            RemoveFutureHistory();
                        }
                        newMoments = AddMissingHistory();
                        ScheduleService.Instance.Reset();
                    }
                    finally
                    {
                        IsUpdatingHistory = false;
                    }
                }

                // Cards are made after the lock is released, so a one-time intake can be saved
                // meanwhile; only moments saved in this run get a card.
                var intakeCards = IntakeCardsController.Create();
                foreach (var moment in newMoments)
                    intakeCards.GenerateIntakeHistoryCard(moment);
                intakeCards.CheckAllFilledInStatusCard();

                SelmeTiaEvent.HistoryUpdated();
                UpdatedHistory?.Invoke();
            });
        }

        /// <summary>
        /// Saves a moment with the given medicines that is not part of the schedule. When its time has passed, the medicines are taken.
        /// </summary>
        public static void GenerateOneTimeIntake(DateTime time, string name, List<(ILocalUserProduct product, float amount)> medicines, StockDaysLeftDelegate stockDaysLeftDelegate)
        {
            IntakeHistoryMoment moment;
            lock (HistoryUpdatingLock)
            {
                var day = GetOrCreateDay(time);
                moment = new IntakeHistoryMoment
                {
                    Name = name,
                    Hour = time.Hour,
                    Minute = time.Minute,
                    Icon = IconType.Generic,
                    IntakeHistoryDay = day,
                    IntakeHistoryMedicines = medicines.Select(m =>
                    {
                        var medicine = new IntakeHistoryProduct { Amount = m.amount };
                        medicine.SetProduct(m.product);
                        return medicine;
                    }).ToList()
                };
                SaveMoment(day, moment);
                // SaveMoment set the moment's count to one plus its medicines, so a one-time
                // intake of two medicines raises the day's count by 3.
                day.ElementCount += moment.ElementCount;
                day.Save();
            }

            // A time now or in the past marks every medicine taken at once, outside the lock, and
            // blocks the caller until that finishes.
            if (time <= DateTime.Now)
                moment.TakeAllMedicine(stockDaysLeftDelegate, null, null, null).GetAwaiter().GetResult();

            ScheduleService.Instance.Reset();
            NotificationController.Reschedule(ScheduleType.Medicines, AlarmScheduleReason.OneTimeIntakeAdded);
            UpdatedHistory?.Invoke();
        }

        private static void RemoveFutureHistory()
        {
            var now = DateTime.Now;
            var day = IntakeHistoryDay.GetHistoryDayForToday();
            if (day == null)
                return;

            foreach (var moment in day.IntakeHistoryMoments.ToList())
            {
                // Only scheduled moments still ahead with no medicine filled in are deleted;
                // AddMissingHistory plans those again.
                if (moment.MomentId == null || moment.Date <= now || moment.IntakeHistoryMedicines.Any(m => m.Taken || m.NotTaken))
                    continue;
                day.IntakeHistoryMoments.Remove(moment);
                moment.Delete();
            }
            // A day counts itself plus each moment's count: moments with 2 and 1 medicines give 1
            // + 3 + 2 = 6.
            day.ElementCount = 1 + day.IntakeHistoryMoments.Sum(m => m.ElementCount);
            day.Save();
        }

        /// <summary>
        /// Saves the planned moments of the days since the last saved day up to and including today
        /// </summary>
        private static List<IntakeHistoryMoment> AddMissingHistory()
        {
            var newMoments = new List<IntakeHistoryMoment>();
            var today = Date.Today;
            // This finds the latest saved day on or before today, and the range starts there, so
            // that day also gets the moments it lacks. If the last saved day is Monday and today
            // is Thursday, Monday to Thursday are filled, four days; with no saved day, only today
            // is.
            var lastDay = IntakeHistoryDay.FirstOrDefault("Date < ? order by Date desc", today.ToDateTime().AddDays(1).SecondsSince1970());
            var first = lastDay == null ? today : (Date)lastDay.Date;

            var planned = ScheduleService.Instance.GetScheduleDays(first, today, true).ToList();

            for (var date = first; date <= today; date = date.AddDays(1))
            {
                var day = GetOrCreateDay(date);
                var plannedDay = planned.FirstOrDefault(d => (Date)d.Date == date);
                foreach (var moment in plannedDay?.IntakeHistoryMoments ?? new List<IntakeHistoryMoment>())
                {
                    // A planned moment already saved with the same MomentId, hour and minute is
                    // skipped, so running again adds nothing twice; a moment whose time changed
                    // counts as new.
                    if (day.IntakeHistoryMoments.Any(m => m.MomentId == moment.MomentId && m.Hour == moment.Hour && m.Minute == moment.Minute))
                        continue;
                    SaveMoment(day, moment);
                    newMoments.Add(moment);
                }
                day.ElementCount = 1 + day.IntakeHistoryMoments.Sum(m => m.ElementCount);
                day.Save();
            }
            return newMoments;
        }

        private static IntakeHistoryDay GetOrCreateDay(Date date)
        {
            var day = IntakeHistoryDay.GetHistoryDay(date);
            if (day != null)
                return day;

            day = new IntakeHistoryDay { Date = date.ToDateTime(), ElementCount = 1, IntakeHistoryMoments = new List<IntakeHistoryMoment>() };
            day.Save();
            return day;
        }

        private static void SaveMoment(IntakeHistoryDay day, IntakeHistoryMoment moment)
        {
            var medicines = moment.IntakeHistoryMedicines;
            moment.IntakeHistoryDay = day;
            moment.ElementCount = 1 + medicines.Count;
            moment.Save();
            foreach (var medicine in medicines)
            {
                medicine.HistoryMomentId = moment.Id;
                medicine.IntakeHistoryMoment = moment;
                medicine.Save();
            }
            // The day's list grows only in memory; callers set ElementCount and save the day
            // afterwards.
            day.IntakeHistoryMoments.Add(moment);
        }
    }
}

/*
 * Models a named time slot in the schedule that has one time per weekday. The times are stored as
 * a JSON array of minutes after midnight, parsed lazily through TimeOfDay and written back only in
 * Save. The linked doses (DosesOnMoment) are loaded on demand through LoadChild. Delete walks
 * those doses to remove them, and any prescription left without doses. The history methods find
 * the intake history day for a date and build flat (day, moment, medicine) rows: a day row, then a
 * moment row, then one row per medicine. MarkFirstMoment and MarkMomentOnDate take such rows, pick
 * the history moment and take all its medicine.
 */
using SelmeTia.ViewModels.Schedule;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using SelmeTia.Models.Intakes;

namespace SelmeTia.Models.UserDB.Schedule
{
    public class Moment : MomentTable
    {
        public Moment()
        {

        }

        /// <summary>
        /// Loads the doses linked by MomentId only while DosesOnMoment is still null, so a list
        /// that is already set or loaded is kept. selfIsSaved is not used, and other Child values
        /// do nothing.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            if (child == Child.MomentDoses)
            {
                if (DosesOnMoment == null)
                    DosesOnMoment = MomentDoses.Where(f => f.MomentId == Id);
            }
        }

        public List<MomentDoses> DosesOnMoment { get; set; }

        /// <summary>
        /// Needs DosesOnMoment loaded first, because it reads Count with no null check. Every
        /// linked dose is counted, active or not, and a count of exactly one picks the singular
        /// resource word.
        /// </summary>
        public string AmountString => String.Concat(DosesOnMoment.Count, " ", DosesOnMoment.Count == 1 ? AppResources.medicine : AppResources.medicines);

        /// <summary>
        /// Builds an unsaved moment with the same time on all seven days. With the defaults that is
        /// an empty name at 0 minutes, which is midnight.
        /// </summary>
        public static Moment GenericMoment(string name = "", int time = 0)
        {
            Moment moment = new Moment
            {
                Icon = IconType.Generic,
                Name = name,
                TimeOfDay = new[] {time, time, time, time, time, time, time}
            };

            return moment;
        }
      

        int[] _timeOfDay;
        public int[] TimeOfDay
        {
            // Parses the stored JSON once and caches it, and with no stored value it yields seven
            // zeros. The setter only changes the cache, so the column changes when Save runs.
            get => _timeOfDay ?? (_timeOfDay = _serializedTimeOfDayInMinutes == null
                       ? new int[7]
                       : Newtonsoft.Json.JsonConvert.DeserializeObject<int[]>(_serializedTimeOfDayInMinutes));
            set => _timeOfDay = value;
        }

        public void SetTimeOfDay(int hour, int minute)
        {
            // Minutes after midnight: 8:30 gives 8 * 60 + 30 = 510, which is copied to all seven
            // weekdays.
            var time = hour * 60 + minute;
            TimeOfDay = new[] { time, time, time, time, time, time, time };
        }

        public string TimeString => new Util.MomentTimeHelper(TimeOfDay, false).TimeString;
        public int GetHour(DayOfWeek dayOfWeek) => new Util.MomentTimeHelper(TimeOfDay, false).GetHour(dayOfWeek);
        public int GetHour(Day day = Day.Monday) => new Util.MomentTimeHelper(TimeOfDay, false).GetHour(day);
        public int GetMinute(DayOfWeek dayOfWeek) => new Util.MomentTimeHelper(TimeOfDay, false).GetMinute(dayOfWeek);
        public int GetMinute(Day day = Day.Monday) => new Util.MomentTimeHelper(TimeOfDay, false).GetMinute(day);

        /// <summary>
        /// Always uses today's date and takes only the hour and minute from the given weekday's
        /// entry, which is Monday by default.
        /// </summary>
        public DateTime GetTime(DayOfWeek dayOfWeek = DayOfWeek.Monday)
            => DateTime.Today + new TimeSpan(GetHour(dayOfWeek), GetMinute(dayOfWeek), 0);


        /// <summary>
        /// Builds the rows for this moment on the day of dateTime. With no history day for that
        /// date it returns one row holding a new ScheduleDay. With a day but no history moment for
        /// this Id it returns just the day row. Otherwise it adds a moment row and one row per
        /// medicine of the latest history moment.
        /// </summary>
        public List<(ScheduleDay day, ScheduleMoment moment, ScheduleMedicine medicine)> GetHistoryDayForMomentLatest(DateTime dateTime)
        {
            var date = (Date)dateTime;
            var currentDayList = new List<(ScheduleDay day, ScheduleMoment moment, ScheduleMedicine medicine)>();

            IntakeHistoryDay now = IntakeHistoryDay.FirstOrDefault(day => day.Date == date.ToDateTime());

            if (now == null)
            {
                return new List<(ScheduleDay day, ScheduleMoment moment, ScheduleMedicine medicine)>() { (new ScheduleDay(date), null, null) };
            }

            ScheduleDay dayToCheck = now;
            currentDayList.Add((dayToCheck, null, null));
            now.LoadChild(IntakeHistoryDayTable.Child.IntakeHistoryMoments);
            // One day can hold several history moments for this Id; ordering by Time and taking
            // the last picks the most recent one.
            IntakeHistoryMoment intakeHistoryMoment = now.IntakeHistoryMoments.Where(i => i.MomentId == Id).OrderBy(i => i.Time).LastOrDefault();

            if (intakeHistoryMoment == null)
            {
                return currentDayList;
            }

            // Products are loaded before the loop below reads IntakeHistoryMedicines.
            intakeHistoryMoment.LoadChild(IntakeHistoryMomentTable.Child.IntakeHistoryProducts);

            ScheduleMoment momentForNow = intakeHistoryMoment;

            currentDayList.Add((dayToCheck, momentForNow, null));
            foreach (var intakeHistoryProduct in intakeHistoryMoment.IntakeHistoryMedicines)
            {
                currentDayList
                    .Add((dayToCheck, momentForNow, intakeHistoryProduct));
            }

            return currentDayList;
        }

        /// <summary>
        /// A non-null historyMomentId wins: the rows come from that stored history moment and its
        /// own day, and momentId and dateTime are ignored. Otherwise the moment is fetched by
        /// momentId and its latest history for the day of dateTime is used. Both paths give the
        /// same shape of day row, moment row and medicine rows.
        /// </summary>
        public static List<(ScheduleDay day, ScheduleMoment moment, ScheduleMedicine medicine)> GetScheduleForMomentOrHistory(string momentId, string historyMomentId, DateTime dateTime)
        {
            var returnList = new List<(ScheduleDay day, ScheduleMoment moment, ScheduleMedicine medicine)>();
            if (historyMomentId != null)
            {
                IntakeHistoryMoment historyMoment = IntakeHistoryMoment.Get(historyMomentId);
                historyMoment.LoadChild(IntakeHistoryMomentTable.Child.IntakeHistoryDay);
                ScheduleDay day = historyMoment.IntakeHistoryDay;
                ScheduleMoment moment = historyMoment;
                returnList.Add((day, null, null));
                returnList.Add((day, moment, null));
                foreach (var medicine in historyMoment.IntakeHistoryMedicines)
                {
                    returnList.Add((day, moment, medicine));
                }
            }
            else
            {
                Moment moment = Get(momentId);
                returnList = moment.GetHistoryDayForMomentLatest(dateTime);
            }

            return returnList;
        }
        /// <summary>
        /// Same as the overload above, with the date given as DateTime ticks.
        /// </summary>
        public static List<(ScheduleDay day, ScheduleMoment moment, ScheduleMedicine medicine)> GetScheduleForMomentOrHistory(string momentId, string historyMomentId, long ticks)
        {
            return GetScheduleForMomentOrHistory(momentId, historyMomentId, new DateTime(ticks));
        }


        /// <summary>
        /// Matches the hour and minute of dateTime exactly, with seconds dropped: 08:30 gives 510
        /// minutes, so hour 8 and minute 30. Returns the first matching history moment for this Id
        /// with its products loaded, or null when there is no history day or no match.
        /// </summary>
        public IntakeHistoryMoment GetHistoryMomentForMoment(DateTime dateTime)
        {
            var date = (Date)dateTime;
            int totalMinutes = (int)dateTime.TimeOfDay.TotalMinutes;
            int hour = totalMinutes / 60;
            int minute = totalMinutes % 60;
            var day = IntakeHistoryDay.FirstOrDefault(x => x.Date == date.ToDateTime());
            if (day == null)
                return null;
            day.LoadChild(IntakeHistoryDayTable.Child.IntakeHistoryMoments);
            foreach (var moment in day.IntakeHistoryMoments)
            {
                if (moment.MomentId == Id && moment.Hour == hour && moment.Minute == minute)
                {
                    moment.LoadChild(IntakeHistoryMomentTable.Child.IntakeHistoryProducts);
                    return moment;
                }
            }

            return null;
        }

        /// <summary>
        /// Does not load the doses, so it returns 0 while DosesOnMoment has not been loaded.
        /// </summary>
        public int ActivePrescriptionsCount()
        {
            var doses = DosesOnMoment;
            return doses?.Count(x => x.IsActivePrescription()) ?? 0;
        }

        /// <summary>
        /// Expects a non-empty row list as built above. The history moment comes from the first row
        /// if that row has a moment, else from the second row; in lists from
        /// GetHistoryDayForMomentLatest the first row is the day row, so the second is used. With
        /// no moment it completes allTaskCompleted with false, logs an error and returns false;
        /// otherwise it hands the completion source to TakeAllMedicine.
        /// </summary>
        public static async Task<bool> MarkFirstMoment(List<(ScheduleDay day, ScheduleMoment moment, ScheduleMedicine medicine)> day, StockDaysLeftDelegate daysLeftDelegate = null, TaskCompletionSource<bool> allTaskCompleted = null)
        {
            IntakeHistoryMoment firstMoment = null;
            if (day[0].moment != null)
            {
                firstMoment = day[0].moment.HistoryMoment;
            }
            if (day[0].moment == null && day.Count > 1)
            {
                firstMoment = day[1].moment.HistoryMoment;
            }

            if (firstMoment == null)
            {
                allTaskCompleted?.SetResult(false);
                Logger.Log(LogLevel.Error, new Exception("HistoryMoment is null when trying to take medicines on moment"), null);
                return false;
            }

            await firstMoment.TakeAllMedicine(daysLeftDelegate, null, null, allTaskCompleted);
            return true;
        }

        /// <summary>
        /// Picks the moment as MarkFirstMoment does, from the rows for date. It returns false
        /// without logging, for example when that day has no history moment for this Id.
        /// </summary>
        public async Task<bool> MarkMomentOnDate(DateTime date, StockDaysLeftDelegate daysLeftDelegate = null)
        {
            var day = GetHistoryDayForMomentLatest(date);
            IntakeHistoryMoment firstMoment = null;
            if (day[0].moment != null)
            {
                firstMoment = day[0].moment.HistoryMoment;
            }
            if (day[0].moment == null && day.Count > 1)
            {
                firstMoment = day[1].moment.HistoryMoment;
            }

            if (firstMoment == null)
            {
                return false;
            }

            await firstMoment.TakeAllMedicine(daysLeftDelegate, null, null, null);
            return true;
        }

        public override string Save()
        {
            // Called on every save, before the row is written.
            IntakeHistoryController.InvalidateFutureHistory();
            // Serializes only when TimeOfDay was read or set; otherwise the stored column keeps
            // its value.
            if (_timeOfDay != null)
            {
                _serializedTimeOfDayInMinutes = Newtonsoft.Json.JsonConvert.SerializeObject(_timeOfDay);
            }
            return base.Save();
        }

        /// <summary>
        /// For each linked dose, removes it from its prescription's Dosages. If that leaves the
        /// prescription with no doses, the prescription is unlinked from its user product and
        /// deleted. The dose is then deleted, and this moment last.
        /// </summary>
        public override void Delete()
        {
            LoadChild(Child.MomentDoses);
            foreach (var m in DosesOnMoment)
            {
                m.LoadChild(MomentDosesTable.Child.Prescription);
                var p = m.Prescription;
                p.LoadChild(PrescriptionTable.Child.Doses);
                p.Dosages.Remove(m);
                if (p.Dosages.Count == 0)
                {
                    p.LoadChild(PrescriptionTable.Child.UserProduct);
                    p.UserProduct?.Prescriptions?.Remove(p);
                    p.Delete();
                }
                m.Delete();
            }
            base.Delete();
        }
    }
}

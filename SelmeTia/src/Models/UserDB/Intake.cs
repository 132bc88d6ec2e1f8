/*
 * Keeps an intake schedule of up to seven weekly moments, each holding per-product amounts, and
 * turns it into intake history. The editing methods load moments and amounts lazily, write rows
 * with Save or Delete, and wrap their writes in a transaction only when none is already open, so
 * callers can nest them. MedicineCount caches the number of distinct products in
 * SavedMedicineCount, and both Save overloads raise IntakesChanged. AddMissingIntakeHistory walks
 * each date from an intake's start up to an end date and calls AddMissingHistoryOnDate, which
 * creates history rows and applies the static FutureTakenIntakes cache. IntakeSchedule builds
 * unsaved history days for display.
 */
using SelmeTia.Database;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using SQLiteNetExtensions.Attributes;
using SelmeTia.Models.Helpers;
using SQLite;

namespace SelmeTia.Models.UserDB
{
    public class Intake : IntakeTable
    {
        /// <summary>
        /// Static, so subscribers hear about every intake, not one instance; both Save overloads
        /// raise it after the base save.
        /// </summary>
        public static event Action IntakesChanged;

        public Intake() : base()
        {
            IntakeMoments = new List<IntakeMoment>();
        }

        /// <summary>
        /// Once set, LoadIntakeMoments stops re-querying, so rows written elsewhere after the first
        /// load are not read back into this instance.
        /// </summary>
        bool DidLoadIntakeMoments = false;
        public List<IntakeMoment> IntakeMoments { get; set; }

        /// <summary>
        /// Only IntakeMoments is a child at this level; any other Child value is ignored.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            switch (child)
            {
                case Child.IntakeMoments:
                    LoadIntakeMoments(selfIsSaved);
                    break;
                default:
                    break;
            }
        }

        void LoadIntakeMoments(bool selfIsSaved)
        {
            // An unsaved intake has no Id to query by, so the in-memory list is kept as it is.
            if (!selfIsSaved || DidLoadIntakeMoments)
            {
                return;
            }

            // Each loaded moment gets its Intake back-reference set, so code working from a moment
            // can reach this intake without another query.
            IntakeMoments = IntakeMomentTable.Where("IntakeId = ?", this.Id).ToList();
            foreach (IntakeMoment moment in IntakeMoments)
            {
                moment.Intake = this;
            }
            DidLoadIntakeMoments = true;
        }

        public IntakeMoment IntakeMomentForDayOfWeek(DayOfWeek dayOfWeek)
        {
            // Maps DayOfWeek to a Monday-first index: Sunday (0) gives (0+6)%7 = 6, Monday (1)
            // gives 0, Saturday (6) gives 5. The match is by list position, not by each moment's
            // Day field, so it relies on the list being in Monday-first order.
            int day = ((int)dayOfWeek + 6) % 7;
            // day is always between 0 and 6, so in practice this only checks that the list is long
            // enough; a shorter list returns null.
            if (day >= 0 && day < IntakeMoments.Count && IntakeMoments.Count > 0)
            {
                return IntakeMoments[day];
            }

            return null;
        }

        /// <summary>
        /// Sets one time for all seven days. With exactly seven moments, each is retimed; with any
        /// other count, the list is replaced by seven new saved moments.
        /// </summary>
        public void SetTimeAndMedicinesForWeek(int hour, int minute)
        {
            // Begins a transaction only if none is open and commits only the one it began, so a
            // caller's open transaction stays in charge.
            var wasTransaction = DatabaseManager.UserDb.IsInTransaction;
            if (!wasTransaction)
            {
                DatabaseManager.UserDb.BeginTransaction();
            }

            // Future history is invalidated before the times change.
            IntakeHistoryController.InvalidateFutureHistory();

            LoadChild(Child.IntakeMoments);
            // Any count other than seven, including zero, replaces the list; moment i gets Day
            // cast from i.
            if (IntakeMoments.Count != 7)
            {
                IntakeMoments = new List<IntakeMoment>();
                for (int i = 0; i <= 6; i++)
                {
                    var moment = new IntakeMoment();
                    moment.Intake = this;
                    moment.Day = (Day)i;
                    moment.Hour = hour;
                    moment.Minute = minute;
                    moment.Intake = this;
                    moment.Save();
                    IntakeMoments.Add(moment);
                }
            }
            else
            {
                foreach (IntakeMoment item in IntakeMoments)
                {
                    item.Hour = hour;
                    item.Minute = minute;
                    item.Save();
                }
            }
            // Saving the intake recounts its products through Save.
            this.Save();

            if (!wasTransaction)
            {
                DatabaseManager.UserDb.Commit();
            }
        }

        /// <summary>
        /// Returns a count plus the singular or plural resource word, e.g. 1 gives the singular
        /// word and 0 or 3 give the plural. The count comes from the cached MedicineCount.
        /// </summary>
        public string SetAmount
        {
            get
            {
                var medicamentText = "Test";

                int count = MedicineCount();
                if (count == 1)
                {
                    medicamentText = count.ToString() + " " + SelmeTia.AppResources.medicine;
                }
                else
                {
                    medicamentText = count.ToString() + " " + SelmeTia.AppResources.medicines;
                }

                return medicamentText;
            }
        }

        /// <summary>
        /// Both GetHour and GetMinute read from GetEarliest, so with no moments they return the
        /// fields of a fresh unsaved IntakeMoment.
        /// </summary>
        public int GetHour()
        {
            return GetEarliest().Hour;
        }

        public int GetMinute()
        {
            return GetEarliest().Minute;
        }

        public bool HasWeekCycle
        {
            get
            {

                // Does not load IntakeMoments itself; it loads each moment's amounts and returns
                // true at the first amount whose WeekRepeatInterval is not zero.
                foreach (IntakeMoment intakeMoment in this.IntakeMoments)
                {
                    intakeMoment.LoadChild(IntakeMomentTable.Child.MedicineAmounts);
                    var amountAtIndex = intakeMoment.MedicineAmounts.Find(m => m.WeekRepeatInterval != 0);
                    if (amountAtIndex != null)
                    {
                        return true;
                    }
                }
                return false;
            }

        }

        public bool HasMomentsWithConsitentAmounts
        {
            get
            {
                // Fewer than seven moments never counts as consistent.
                if (IntakeMoments.Count < 7)
                {
                    return false;
                }
                IntakeMoments[0].LoadChild(IntakeMomentTable.Child.MedicineAmounts);
                // Compares only how many amounts neighbouring moments have, not which products
                // they hold. Counts 2,2,2,2,2,2,2 give true; 2,2,3,... give false at the third
                // moment.
                for (int i = 1; i < IntakeMoments.Count; i++)
                {
                    var intakeMoment = IntakeMoments[i];
                    intakeMoment.LoadChild(IntakeMomentTable.Child.MedicineAmounts);
                    var previousAmountCount = IntakeMoments[i - 1].MedicineAmounts.Count;
                    var amountCount = intakeMoment.MedicineAmounts.Count;
                    if (previousAmountCount != amountCount)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Loads children first, then scans for the smallest hour and minute. Comparisons are
        /// strict, so on a tie the first moment in list order wins.
        /// </summary>
        public IntakeMoment GetEarliest()
        {
            LoadChildren();

            // The scan starts from 23:59. A lone moment at exactly 23:59 is never picked, and the
            // unsaved placeholder below is returned instead; 23:30 is picked because its minute 30
            // is below 59.
            int hour = 23;
            int minute = 59;
            var nextIntakeMoment = new IntakeMoment();
            nextIntakeMoment.Intake = this;

            // Example: moments at 08:30, 07:45 and 07:45 give the first 07:45.
            foreach (IntakeMoment intakeMoment in IntakeMoments)
            {
                if (intakeMoment.Hour < hour)
                {
                    hour = intakeMoment.Hour;
                    minute = intakeMoment.Minute;
                    nextIntakeMoment = intakeMoment;
                }
                else if (intakeMoment.Hour == hour && intakeMoment.Minute < minute)
                {
                    hour = intakeMoment.Hour;
                    minute = intakeMoment.Minute;
                    nextIntakeMoment = intakeMoment;
                }
            }

            return nextIntakeMoment;
        }

        /// <summary>
        /// Builds a MedicineListObject carrying only the medicine. SetMedicineAmountOnDays then
        /// removes that product from each day that the object does not report through ContainsDay.
        /// </summary>
        public void RemoveMedicine(UserProduct medicine)
        {
            MedicineListObject medicineList = new MedicineListObject();
            medicineList.Medicine = medicine;
            SetMedicineAmountOnDays(medicineList);
        }

        /// <summary>
        /// Returns the cached SavedMedicineCount unless fromSave is set or nothing is cached.
        /// Otherwise it counts distinct UserMedicineId values across all moments' amounts.
        /// </summary>
        public int MedicineCount(bool fromSave = false)
        {
            // The public Save passes fromSave true, so the recount there skips the cache and does
            // not call Save again, which would recurse.
            if (fromSave == false && SavedMedicineCount != null)
            {
                return SavedMedicineCount.Value;
            }

            Statics.LogTimeStamp("MedicineCount start");
            LoadChildren();
            List<String> medicinesIds = new List<String>();
            foreach (var intakeMoment in IntakeMoments)
            {
                // Amounts are reloaded only when the list is null or empty, so a non-empty
                // in-memory list is counted as it stands.
                if (intakeMoment.MedicineAmounts == null || intakeMoment.MedicineAmounts.Count == 0)
                {
                    intakeMoment.LoadChild(IntakeMomentTable.Child.MedicineAmounts);
                }

                foreach (var amount in intakeMoment.MedicineAmounts)
                {
                    // Amounts with no UserMedicineId are deleted from the database as they are
                    // met.
                    if (amount.UserMedicineId == null)
                    {
                        amount.LoadChildren();
                        amount.Delete();
                    }
                    if (!medicinesIds.Contains(amount.UserMedicineId))
                    {
                        medicinesIds.Add(amount.UserMedicineId);
                    }
                }
            }
            Statics.LogTimeStamp("MedicineCount end");
            // Outside Save, the fresh count is persisted through the private Save(int), which
            // stores the count without recounting.
            SavedMedicineCount = medicinesIds.Count;
            if (fromSave == false)
            {
                Save(medicinesIds.Count);
            }
            return SavedMedicineCount.Value;
        }

        /// <summary>
        /// Groups every moment's amounts by product Id into one MedicineListObject per product, in
        /// the order each product first appears. Amounts whose Product does not load are skipped.
        /// </summary>
        public List<MedicineListObject> MedicineList()
        {
            LoadChild(Child.IntakeMoments);
            Dictionary<string, MedicineListObject> medicinesDictionary = new Dictionary<string, MedicineListObject>();
            List<MedicineListObject> medicinesList = new List<MedicineListObject>();

            foreach (IntakeMoment intakeMoment in IntakeMoments)
            {
                intakeMoment.LoadChild(IntakeMomentTable.Child.MedicineAmounts);
                foreach (ProductAmount amount in intakeMoment.MedicineAmounts)
                {
                    amount.LoadChildren();
                    var medicine = amount.Product;
                    if (medicine != null)
                    {
                        MedicineListObject userMedicineObject;
                        // The first amount seen for a product supplies that product's week-repeat
                        // settings; later amounts only add their day's amount.
                        if (medicinesDictionary.ContainsKey(medicine.Id))
                        {
                            userMedicineObject = medicinesDictionary[medicine.Id];
                        }
                        else
                        {
                            userMedicineObject = new MedicineListObject();
                            medicinesList.Add(userMedicineObject);
                            medicinesDictionary.Add(medicine.Id, userMedicineObject);
                            userMedicineObject.Medicine = medicine;
                            userMedicineObject.WeekRepeatWeeks = amount.WeekRepeatWeeks;
                            userMedicineObject.WeekRepeatInterval = amount.WeekRepeatInterval;
                            // The stored start Monday is converted to local time for the list
                            // object.
                            userMedicineObject.WeekRepeatStartMonday = (amount.WeekRepeatStartMonday).ToLocalTime();
                        }
                        // Records this moment's day and amount on the product's entry, so a
                        // product on Monday and Wednesday ends with two day amounts.
                        userMedicineObject.SetAmount(intakeMoment.Day, amount.Amount);
                    }
                }
            }
            return medicinesList;
        }

        /// <summary>
        /// Applies one product's per-day amounts across the week: it makes sure all seven days have
        /// a moment, updates or creates the product's amount on days the object contains, and
        /// removes it from the others. The Logger calls record the time of day in milliseconds
        /// between stages.
        /// </summary>
        public void SetMedicineAmountOnDays(MedicineListObject medicineListObject)
        {
            var time = DateTime.Now;
            var timeOfDay = time.TimeOfDay;
            Logger.Log(timeOfDay.TotalMilliseconds);

            LoadChildren();
            time = DateTime.Now;
            timeOfDay = time.TimeOfDay;
            Logger.Log(timeOfDay.TotalMilliseconds);

            // Missing days are filled with new saved moments. Each copies the time of the first
            // existing moment, or uses 00:00 when there are none.
            if (IntakeMoments.Count < 7)
            {
                for (Day d = Day.Monday; d <= Day.Sunday; d++)
                {
                    if (IntakeMoments.Find(m => m.Day == d) == null)
                    {
                        IntakeMoment newIntakeMoment = new IntakeMoment();
                        newIntakeMoment.Intake = this;
                        newIntakeMoment.Day = d;
                        newIntakeMoment.Hour = IntakeMoments.Count == 0 ? 0 : IntakeMoments.First().Hour;
                        newIntakeMoment.Minute = IntakeMoments.Count == 0 ? 0 : IntakeMoments.First().Minute;
                        newIntakeMoment.Save();
                        IntakeMoments.Add(newIntakeMoment);
                    }
                }
                this.Save();
            }
            time = DateTime.Now;
            timeOfDay = time.TimeOfDay;
            Logger.Log(timeOfDay.TotalMilliseconds);

            // Builds two lookups: the moment for each day and this product's amount on each day.
            // If a day held the product twice, the later amount wins.
            Dictionary<Day, SelmeTia.Models.UserDB.ProductAmount> medicineAmountsByDay = new Dictionary<Day, SelmeTia.Models.UserDB.ProductAmount>();
            Dictionary<Day, IntakeMoment> intakeMomentByDay = new Dictionary<Day, IntakeMoment>();

            foreach (IntakeMoment intakeMoment in IntakeMoments)
            {
                intakeMoment.LoadChild(IntakeMomentTable.Child.MedicineAmounts);
                intakeMomentByDay[intakeMoment.Day] = intakeMoment;
                foreach (SelmeTia.Models.UserDB.ProductAmount medicineAmount in intakeMoment.MedicineAmounts)
                {
                    if (medicineAmount.UserMedicineId == medicineListObject.Medicine.Id)
                    {
                        medicineAmount.LoadChild(ProductAmountTable.Child.UserProduct);
                        medicineAmountsByDay[intakeMoment.Day] = medicineAmount;
                    }
                }
            }

            time = DateTime.Now;
            timeOfDay = time.TimeOfDay;
            Logger.Log(timeOfDay.TotalMilliseconds);

            for (Day d = Day.Monday; d <= Day.Sunday; d++)
            {
                // This indexer throws if a day has no moment, so every day from Monday to Sunday
                // must have one by this point.
                var intakeMoment = intakeMomentByDay[d];

                SelmeTia.Models.UserDB.ProductAmount medicineAmount = null;
                if (medicineAmountsByDay.ContainsKey(d))
                {
                    medicineAmount = medicineAmountsByDay[d];
                }

                // Days listed in the object get an amount upserted; the other days lose any amount
                // of this product.
                if (medicineListObject.ContainsDay(d))
                {
                    SetMedicineAmountOnDay(medicineListObject.Medicine, medicineListObject.GetAmount(d), medicineListObject.WeekRepeatInterval, medicineListObject.WeekRepeatStartMonday, medicineListObject.WeekRepeatWeeks, d, intakeMoment, medicineAmount);
                }
                else
                {
                    RemoveMedicineAmountFromDay(intakeMoment, medicineAmount);
                }
            }

            time = DateTime.Now;
            timeOfDay = time.TimeOfDay;
            Logger.Log(timeOfDay.TotalMilliseconds);

            // Each moment and the intake are saved once more after the per-day edits, then the
            // added-medicine event fires.
            foreach (var intakeMoment in IntakeMoments)
            {
                intakeMoment.Save();
            }
            this.Save();
            SelmeTiaEvent.AddedMedicineToIntake();

            time = DateTime.Now;
            timeOfDay = time.TimeOfDay;
            Logger.Log(timeOfDay.TotalMilliseconds);
        }

        /// <summary>
        /// Upserts one day's amount. A null medicineAmount creates a new one linked to the product
        /// and moment and adds it to the moment's list before saving.
        /// </summary>
        void SetMedicineAmountOnDay(ILocalUserProduct medicine, float amount, int repeatInterval, DateTime startMonday, List<int> weeks, Day day, IntakeMoment intakeMoment, SelmeTia.Models.UserDB.ProductAmount medicineAmount)
        {
            // Same nesting rule as elsewhere: a transaction is opened and committed here only when
            // the caller has none.
            var wasTransaction = DatabaseManager.UserDb.IsInTransaction;
            if (!wasTransaction)
            {
                DatabaseManager.UserDb.BeginTransaction();
            }

            if (medicineAmount == null)
            {
                medicineAmount = new SelmeTia.Models.UserDB.ProductAmount();
                medicineAmount.Product = medicine;
                medicineAmount.IntakeMoment = intakeMoment;
                intakeMoment.MedicineAmounts.Add(medicineAmount);
            }

            // A null week list, or one whose count equals the interval, is stored as no cycle.
            // Interval 2 with weeks [0,1] clears the cycle, while interval 3 with weeks [0] keeps
            // it. Clearing leaves WeekRepeatStartMonday unchanged.
            if (weeks == null || repeatInterval == weeks.Count)
            {
                medicineAmount.WeekRepeatInterval = 0;
                medicineAmount.WeekRepeatWeeks = new List<int>();
            }
            else
            {
                medicineAmount.WeekRepeatInterval = repeatInterval;
                medicineAmount.WeekRepeatStartMonday = startMonday;
                medicineAmount.WeekRepeatWeeks = weeks;
            }

            medicineAmount.Amount = amount;
            medicineAmount.Save();
            this.Save();

            if (!wasTransaction)
            {
                DatabaseManager.UserDb.Commit();
            }
        }

        /// <summary>
        /// With no amount for the day, only the intake is saved.
        /// </summary>
        void RemoveMedicineAmountFromDay(IntakeMoment intakeMoment, SelmeTia.Models.UserDB.ProductAmount medicineAmount)
        {
            if (medicineAmount != null)
            {
                intakeMoment.MedicineAmounts.Remove(medicineAmount);
                medicineAmount.Delete();
            }
            this.Save();
        }

        /// <summary>
        /// Applies a single amount to the given days. Matching is by UserMedicineId, and only the
        /// first match per moment is changed. Existing amounts get the new Amount but keep their
        /// week-repeat fields; new ones copy only Product and Amount.
        /// </summary>
        public void SetMedicineAmountOnDays(SelmeTia.Models.UserDB.ProductAmount medicineAmount, HashSet<Day> days)
        {
            var wasTransaction = DatabaseManager.UserDb.IsInTransaction;
            if (!wasTransaction)
            {
                DatabaseManager.UserDb.BeginTransaction();
            }

            LoadChildren();
            foreach (IntakeMoment intakeMoment in IntakeMoments)
            {
                intakeMoment.LoadChildren();
                // Days in the set get the amount updated or created; other days lose the product's
                // first matching amount.
                if (days.Contains(intakeMoment.Day))
                {
                    SelmeTia.Models.UserDB.ProductAmount existingMedicine = null;
                    foreach (SelmeTia.Models.UserDB.ProductAmount intakeMedicine in intakeMoment.MedicineAmounts)
                    {
                        intakeMedicine.LoadChildren();
                        if (intakeMedicine.UserMedicineId == medicineAmount.UserMedicineId)
                        {
                            existingMedicine = intakeMedicine;
                            break;
                        }
                    }

                    if (existingMedicine != null)
                    {
                        existingMedicine.Amount = medicineAmount.Amount;
                        existingMedicine.Save();
                    }
                    else
                    {
                        existingMedicine = new SelmeTia.Models.UserDB.ProductAmount();
                        existingMedicine.Product = medicineAmount.Product;
                        existingMedicine.Amount = medicineAmount.Amount;
                        existingMedicine.IntakeMoment = intakeMoment;
                        existingMedicine.Save();
                        intakeMoment.MedicineAmounts.Add(existingMedicine);
                        intakeMoment.Save();
                    }
                }
                else
                {
                    SelmeTia.Models.UserDB.ProductAmount existingMedicine = null;
                    foreach (SelmeTia.Models.UserDB.ProductAmount intakeMedicine in intakeMoment.MedicineAmounts)
                    {
                        if (intakeMedicine.UserMedicineId == medicineAmount.UserMedicineId)
                        {
                            existingMedicine = intakeMedicine;
                            break;
                        }
                    }

                    if (existingMedicine != null)
                    {
                        intakeMoment.MedicineAmounts.Remove(existingMedicine);
                        existingMedicine.Delete();
                        intakeMoment.Save();
                    }
                }
            }
            this.Save();

            if (!wasTransaction)
            {
                DatabaseManager.UserDb.Commit();
            }
        }

        /// <summary>
        /// Blocks on the async query via Result and takes the newest history day. It falls back to
        /// today when there is none, then numbers the week with Monday as first day and the
        /// first-four-day-week rule.
        /// </summary>
        public static int GetLastHistoryWeekNumber()
        {
            // Without history rows this is null, which the fallback below handles.
            IntakeHistoryDay lastIntakeHistoryDay = IntakeHistoryDayTable.Table.OrderByDescending(h => h.Date).ToEnumerableAsync().Result.FirstOrDefault();
            return DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(lastIntakeHistoryDay?.Date ?? DateTime.Today, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }

        /// <summary>
        /// Walks every intake and fills history day by day through AddMissingHistoryOnDate. The end
        /// date is exclusive: without withFuture, history runs through today; with withFuture and
        /// AdditionalDays 2, it runs up to today+3, so today, +1 and +2.
        /// </summary>
        private static void AddMissingIntakeHistory(bool withFuture = false, int AdditionalDays = 2, bool keepTakenMedicine = false)
        {

            IntakeHistoryDay LastIntakeHistoryDay = IntakeHistoryDayTable.Table.OrderByDescending(h => h.Date).ToEnumerableAsync().Result.FirstOrDefault();

            // we add until tomorrow, in case the user crosses midnight, still display those intakes
            DateTime addUptoDate = DateTime.Today.AddDays(withFuture ? AdditionalDays + 1 : 1);

            // The newest history day is read once before the loop and shared by all intakes.
            foreach (Intake intake in IntakeTable.GetAll())
            {
                //Create History For Today if it's not there 
                intake.LoadChildren();

                // History starts at the intake's creation date unless later history already
                // exists. With withFuture, it resumes from the earlier of today and the newest
                // history day, so today gets filled even if future days exist.
                DateTime OldestHistoryDate = intake.CreatedAt.Date;
                if (LastIntakeHistoryDay != null && LastIntakeHistoryDay.Date > OldestHistoryDate)
                {
                    if (withFuture)
                    {
                        //check if todays history is missing, otherwise continue where it ended
                        //this is usually the case if we need to update the history after changing the schedule
                        OldestHistoryDate = (DateTime.Today < LastIntakeHistoryDay.Date) ? DateTime.Today : LastIntakeHistoryDay.Date;
                    }
                    else
                    {
                        //this is usually the case if we additionally need to update weekly history
                        OldestHistoryDate = LastIntakeHistoryDay.Date;
                    }
                }
                // A start date after the end date returns from the whole method, so intakes later
                // in the list are not processed either.
                if (OldestHistoryDate > addUptoDate)
                {
                    return;
                }
                var dayForHistory = OldestHistoryDate;
                // do-while runs at least once, so a start date equal to addUptoDate still gets one
                // call.
                do
                {
                    intake.AddMissingHistoryOnDate(dayForHistory, withFuture);
                    dayForHistory = dayForHistory.AddDays(1);
                }
                while (dayForHistory < addUptoDate);
            }

        }

        /// <summary>
        /// Adds at most one history moment for this intake on the given date, using the moment
        /// whose weekday matches. It skips when one already exists at that time or for that moment,
        /// when the time is still ahead, or when no product is scheduled that week.
        /// </summary>
        private void AddMissingHistoryOnDate(DateTime Date, bool withFuture = false)
        {
            // Normalises the date to midnight so lookups match stored dates regardless of the time
            // of day passed in.
            var correctedDate = new DateTime(Date.Year, Date.Month, Date.Day, 0, 0, 0);
            var historyDay = IntakeHistoryDayTable.Where(h => h.Date == correctedDate).FirstOrDefault();
            if (historyDay == null)
            {
                historyDay = new IntakeHistoryDay();
                historyDay.Date = correctedDate;
            }
            historyDay.LoadChildren(false, false);
            // The day is saved even when nothing else gets added, so it has an Id for the queries
            // below.
            historyDay.Save();

            // A date of unspecified kind is taken as local; any other kind is converted to local
            // time before its weekday is read.
            DateTime localHistoryDate = historyDay.Date.Kind == DateTimeKind.Unspecified ? historyDay.Date : historyDay.Date.ToLocalTime();
            var momentForWeekday = FindIntakeMomentForDayOfWeek(localHistoryDate.DayOfWeek);
            if (momentForWeekday == null)
            {
                return;
            }

            //without withFuture we don't add the history for intakes later today
            DateTime timeNow = DateTime.Now;
            int momentForWeekday_Hour = momentForWeekday.Hour;
            int momentForWeekday_Minute = momentForWeekday.Minute;
            // Example without withFuture: at 14:10 today, a moment at 15:00 or at 14:30 is
            // skipped, while 14:05 continues.
            if (!withFuture && localHistoryDate == DateTime.Today)
            {
                if (momentForWeekday.Hour > timeNow.Hour || (momentForWeekday_Hour == timeNow.Hour && momentForWeekday_Minute > timeNow.Minute))
                {
                    //same day, but later then now
                    return;
                }
            }

            // The first query matches the time on this day across all intakes, so a history moment
            // from any intake at that hour and minute blocks adding one here.
            var existingMoments = IntakeHistoryMomentTable.Query("SELECT * FROM HistoryMoment WHERE Hour = ? AND Minute = ? And HistoryDayId = ?", momentForWeekday_Hour, momentForWeekday_Minute, historyDay.Id);
            var existingMomentsForThisIntake = IntakeHistoryMomentTable.Query("SELECT * FROM HistoryMoment WHERE HistoryDayId = ? AND IntakeMomentId = ? ORDER BY Hour Desc, Minute Desc", historyDay.Id, momentForWeekday.Id);

            if (existingMoments.Count > 0)
            {
                return;
            }

            // If this intake moment already has history on the day, the latest one is checked
            // first, since the query orders by hour and minute descending.
            if (existingMomentsForThisIntake.Count > 0)
            {
                var lastIntakeMoment = existingMomentsForThisIntake.FirstOrDefault();

                //history should never be added after time now
                if (lastIntakeMoment.Hour > timeNow.Hour || (lastIntakeMoment.Hour == timeNow.Hour && (lastIntakeMoment.Minute) > timeNow.Minute))
                {
                    return;
                }

                // On today's date, with history already present for this intake moment, a
                // scheduled time already past also blocks adding another.
                if (correctedDate.Equals(new DateTime(timeNow.Year, timeNow.Month, timeNow.Day, 0, 0, 0)))
                {
                    if (momentForWeekday_Hour < timeNow.Hour || (momentForWeekday_Hour == timeNow.Hour && momentForWeekday_Minute < timeNow.Minute))
                    {
                        return;
                    }
                }
            }

            // Counts products that shouldScheduleInWeek places in this date's week; with none, no
            // history moment is created.
            int numberOfMeds = 0;

            momentForWeekday.LoadChildren();
            foreach (ProductAmount med in momentForWeekday.MedicineAmounts)
            {
                if (med.shouldScheduleInWeek(localHistoryDate))
                {
                    numberOfMeds++;
                }
            }

            if (numberOfMeds == 0)
            {
                return;
            }

            int weekday = (int)(localHistoryDate.DayOfWeek);

            // A final check for history already tied to this intake moment on this day.
            List<IntakeHistoryMoment> moments = IntakeHistoryMomentTable.Query("SELECT * FROM HistoryMoment ihm, IntakeMoment im, HistoryDay ihd WHERE ihm.IntakeMomentId = im.ID AND im.Day = ? AND ihm.HistoryDayId = ? AND im.ID = ?", weekday, historyDay.Id, momentForWeekday.Id);
            if (moments != null && moments.Count > 0)
            {
                return;
            }

            // The new history moment copies the moment's time and the intake's name and is linked
            // on both sides. It and its day are saved before AddProductsToHistory, so the products
            // can refer to saved rows.
            IntakeHistoryMoment intakeHistoryMoment = new IntakeHistoryMoment();
            intakeHistoryMoment.IntakeHistoryDay = historyDay;
            intakeHistoryMoment.Hour = momentForWeekday.Hour;
            intakeHistoryMoment.Minute = momentForWeekday.Minute;
            intakeHistoryMoment.Name = this.Name;
            intakeHistoryMoment.IntakeMoment = momentForWeekday;
            momentForWeekday.IntakeHistoryMoments.Add(intakeHistoryMoment);
            historyDay.IntakeHistoryMoments.Add(intakeHistoryMoment);
            intakeHistoryMoment.IntakeHistoryDay = historyDay;

            momentForWeekday.Save();
            historyDay.Save();
            intakeHistoryMoment.Save();
            AddProductsToHistory(intakeHistoryMoment, momentForWeekday, localHistoryDate);

            intakeHistoryMoment.Save();

            historyDay.Save();

            // Replays cached taken marks: each cache entry on this date whose hour, minute and
            // medicine id match a history product sets Taken on that product and marks the entry
            // Added.
            foreach (var futureHistoryMoment in FutureTakenIntakes)
            {
                if (futureHistoryMoment.Date == historyDay.Date)
                {
                    foreach (var historyMoment in historyDay.IntakeHistoryMoments)
                    {
                        if (historyMoment.Hour == futureHistoryMoment.Hour && historyMoment.Minute == futureHistoryMoment.Minute)
                        {
                            foreach (var historyMedicine in historyMoment.IntakeHistoryMedicines)
                            {
                                if (historyMedicine.UserMedicineId == futureHistoryMoment.MedicineID)
                                {
                                    historyMedicine.Taken = true;
                                    historyMedicine.Save();
                                    futureHistoryMoment.Added = true;
                                }
                            }
                        }
                    }
                }
            }

        }

        public static bool HasIntakeChanged = false;
        public static bool IsUpdating = false;
        /// <summary>
        /// Shared static cache read by AddMissingHistoryOnDate; entries get Added set once applied
        /// to a history product.
        /// </summary>
        public static List<FutureIntakeCache> FutureTakenIntakes = new List<FutureIntakeCache>();

        /// <summary>
        /// Adds one IntakeHistoryProduct per amount that shouldScheduleInWeek keeps for the date
        /// and whose Product loads, copying the amount and product.
        /// </summary>
        public void AddProductsToHistory(IntakeHistoryMoment historyMoment, IntakeMoment moment, DateTime LocalDateTime)
        {
            foreach (var medicineAmount in moment.MedicineAmounts)
            {
                if (medicineAmount.shouldScheduleInWeek(LocalDateTime))
                {
                    medicineAmount.LoadChildren();
                    if (medicineAmount.Product != null)
                    {
                        IntakeHistoryProduct historyMedicine = new IntakeHistoryProduct();
                        historyMedicine.IntakeHistoryMoment = historyMoment;
                        historyMedicine.Amount = medicineAmount.Amount;
                        historyMedicine.SetProduct(medicineAmount.Product);
                        historyMoment.IntakeHistoryMedicines.Add(historyMedicine);
                        historyMedicine.IntakeHistoryMoment = historyMoment;
                        historyMedicine.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Matches on each moment's own IsOnDayOfWeek, not on list position, and loads the match's
        /// children before returning it; with no match it returns null.
        /// </summary>
        IntakeMoment FindIntakeMomentForDayOfWeek(DayOfWeek dayOfWeek)
        {
            foreach (var moment in this.IntakeMoments)
            {
                if (moment.IsOnDayOfWeek(dayOfWeek))
                {
                    moment.LoadChildren();
                    return moment;
                }
            }
            return null;
        }

        /// <summary>
        /// Moments are deleted first, then future history is invalidated and rebuilt, and only then
        /// is the intake row itself deleted.
        /// </summary>
        public override void Delete()
        {
            this.LoadChildren();
            foreach (var moment in IntakeMoments)
            {
                moment.Delete();
            }
            IntakeHistoryController.InvalidateFutureHistory();
            IntakeHistoryController.UpdateHistory();
            base.Delete();
        }

        /// <summary>
        /// Full save: fills CreatedAt if unset, recounts products without recursing, saves, raises
        /// the alarm event when notifications are on, invalidates future history and notifies
        /// listeners.
        /// </summary>
        public override string Save()
        {
            // A CreatedAt whose year is at or below this cutoff is treated as unset and replaced
            // with the current time.
            if (this.CreatedAt.Year <= 2005)
            {
                this.CreatedAt = DateTime.Now;
            }

            SavedMedicineCount = MedicineCount(true);
            var ret = base.Save();

            if (NotificationsEnabled == true)
            {
                SelmeTiaEvent.DidEnableIntakeAlarm();
            }

            IntakeHistoryController.InvalidateFutureHistory();
            IntakesChanged?.Invoke();
            return ret;
        }

        /// <summary>
        /// Save path used by MedicineCount: it stores the given count without recounting and,
        /// unlike the public Save, does not fix CreatedAt or invalidate future history.
        /// </summary>
        string Save(int medicineAmount)
        {
            SavedMedicineCount = medicineAmount;
            var ret = base.Save();

            if (NotificationsEnabled == true)
            {
                SelmeTiaEvent.DidEnableIntakeAlarm();
            }

            IntakesChanged?.Invoke();
            return ret;
        }

        /// <summary>
        /// True when at least one intake row exists.
        /// </summary>
        public static bool HasSchedule()
        {
            if (IntakeTable.GetAll().Count() > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Builds unsaved history days for display, starting from this week's Monday and covering
        /// day offsets StartFromDay up to 7*weeks-1. weeks 2 with StartFromDay 3 gives Thursday of
        /// this week through Sunday of next week.
        /// </summary>
        public static List<IntakeHistoryDay> IntakeSchedule(int weeks = 1, int StartFromDay = 0)
        {
            DateTime today = DateTime.Today;
            DateTime monday = today;
            // Steps back to Monday. On a Thursday, for example, monday becomes today minus 3 days.
            switch (today.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    monday = today;
                    break;
                case DayOfWeek.Tuesday:
                    monday = today.AddDays(-1);
                    break;
                case DayOfWeek.Wednesday:
                    monday = today.AddDays(-2);
                    break;
                case DayOfWeek.Thursday:
                    monday = today.AddDays(-3);
                    break;
                case DayOfWeek.Friday:
                    monday = today.AddDays(-4);
                    break;
                case DayOfWeek.Saturday:
                    monday = today.AddDays(-5);
                    break;
                case DayOfWeek.Sunday:
                    monday = today.AddDays(-6);
                    break;
                default:
                    break;
            }
            var historyDays = new List<IntakeHistoryDay>();
            var allIntakes = IntakeTable.GetAll();
            // Every intake's moments are checked for each day, and a moment is kept when its
            // IsOnDayOfWeek matches the day.
            for (int i = StartFromDay; i < (7 * weeks); i++)
            {
                DateTime dayForHistory = monday.AddDays(i);
                var historyDay = new IntakeHistoryDay();
                historyDay.Date = dayForHistory;
                var historyMoments = new List<IntakeHistoryMoment>();
                foreach (var intake in allIntakes)
                {
                    intake.LoadChild(IntakeTable.Child.IntakeMoments);
                    foreach (var intakeMoment in intake.IntakeMoments)
                    {
                        if (intakeMoment.IsOnDayOfWeek(dayForHistory.DayOfWeek))
                        {
                            intakeMoment.LoadChild(IntakeMomentTable.Child.MedicineAmounts);
                            var histMoment = new IntakeHistoryMoment();
                            histMoment.Hour = intakeMoment.Hour;
                            histMoment.Minute = intakeMoment.Minute;
                            histMoment.Name = intake.Name;
                            histMoment.IntakeHistoryDay = historyDay;
                            var medicines = new List<IntakeHistoryProduct>();
                            foreach (var amount in intakeMoment.MedicineAmounts)
                            {
                                // Amounts of zero or less, and amounts whose product does not
                                // load, are left out.
                                if (amount.Amount > 0)
                                {
                                    amount.LoadChild(ProductAmountTable.Child.UserProduct);
                                    if (amount.Product != null)
                                    {
                                        IntakeHistoryProduct historyMedicine = new IntakeHistoryProduct();
                                        historyMedicine.Amount = amount.Amount;
                                        historyMedicine.SetProduct(amount.Product);
                                        historyMedicine.IntakeHistoryMoment = histMoment;
                                        medicines.Add(historyMedicine);
                                    }
                                }
                            }
                            // Moments without any products are dropped, and a day without moments
                            // is dropped too.
                            if (medicines.Count > 0)
                            {
                                medicines.Sort(new MedicineComparer());
                                histMoment.IntakeHistoryMedicines = medicines;
                                // ElementCount is one for the moment plus one per product; the day
                                // adds one for itself. A day with moments of 2 and 1 products
                                // gives 3 + 2 + 1 = 6.
                                histMoment.ElementCount = 1 + histMoment.IntakeHistoryMedicines.Count;
                                historyMoments.Add(histMoment);
                            }
                        }
                    }
                }
                if (historyMoments.Count > 0)
                {
                    historyMoments.Sort(new MomentComparer());
                    historyDay.IntakeHistoryMoments = historyMoments;
                    var elementCount = 1;
                    foreach (var moment in historyDay.IntakeHistoryMoments)
                    {
                        elementCount += moment.ElementCount;
                    }
                    historyDay.ElementCount = elementCount;
                    historyDays.Add(historyDay);
                }
            }
            return historyDays;
        }
    }

    /// <summary>
    /// Sorts history products by product name. A missing name becomes a run of z letters, so
    /// unnamed products tend to sort after named ones. string.CompareTo is culture-sensitive.
    /// </summary>
    class MedicineComparer : IComparer<IntakeHistoryProduct>
    {
        public int Compare(IntakeHistoryProduct x, IntakeHistoryProduct y)
        {
            var first = "zzz";
            var second = "zzzz";
            if (x.Product?.Name != null)
            {
                first = x.Product.Name;
            }
            if (y.Product?.Name != null)
            {
                second = y.Product.Name;
            }

            return first.CompareTo(second);
        }
    }


    /// <summary>
    /// Orders history moments by hour, then by minute, earliest first.
    /// </summary>
    class MomentComparer : IComparer<IntakeHistoryMoment>
    {
        public int Compare(IntakeHistoryMoment x, IntakeHistoryMoment y)
        {
            if ((x.Hour.CompareTo(y.Hour)) == 0)
            {
                return (x.Minute.CompareTo(y.Minute));
            }
            return x.Hour.CompareTo(y.Hour);        }
    }
}

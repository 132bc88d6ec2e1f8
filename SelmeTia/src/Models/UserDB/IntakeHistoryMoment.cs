/*
 * Models one intake moment of a history day: a time of day with its medicines, linked to its day,
 * its planned intake moment and its moment. The day and the medicines are loaded from the database
 * on first use, and each loaded medicine is pointed back at this moment; a moment without an Id
 * keeps its in-memory list instead. The take, skip and toggle methods mark medicines through
 * SetTaken or SetNotTaken and then call CheckAllMedicineFilledIn, which updates the dashboard
 * cards, raises the intake event and reschedules the medicine reminders. Save copies the parents'
 * Ids into the foreign keys first, and Delete removes the medicines before the moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelmeTia.Controllers;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Services;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace SelmeTia.Models.UserDB
{
    [JsonObject(Title = "HistoryMoment")]
    public class IntakeHistoryMoment : IntakeHistoryMomentTable
    {
        /// <summary>
        /// Null until LoadIntakeHistoryMedicines or the setter fills it.
        /// </summary>
        private List<IntakeHistoryProduct> _intakeHistoryMedicines;

        [ManyToOne, JsonIgnore]
        public IntakeHistoryDay IntakeHistoryDay { get; set; }

        [ManyToOne, JsonIgnore]
        public IntakeMoment IntakeMoment { get; set; }

        [ManyToOne, JsonIgnore]
        public Moment Moment { get; set; }

        /// <summary>
        /// Loads the medicines of a saved moment on first use
        /// </summary>
        [OneToMany, JsonIgnore]
        public List<IntakeHistoryProduct> IntakeHistoryMedicines
        {
            get
            {
                if (!IntakeHistoryMedicinesLoaded)
                    LoadIntakeHistoryMedicines();
                return _intakeHistoryMedicines;
            }
            // Setting the list does not mark it loaded, so for a saved moment the next get still
            // replaces it with the rows from the database; an unsaved moment keeps the list it was
            // given.
            set
            {
                _intakeHistoryMedicines = value;
            }
        }

        [JsonIgnore]
        public bool IntakeHistoryMedicinesLoaded { get; set; }

        /// <summary>
        /// Moments generated for the future schedule are not saved
        /// </summary>
        [JsonIgnore]
        public bool IsRealHistoryMoment => Id != null;

        [JsonIgnore]
        public DateTime Date
        {
            get
            {
                // Reading Date can query the database, because the day is fetched here when only
                // HistoryDayId is known.
                LoadIntakeHistoryDay();
                // A moment without a day gets DateTime.MinValue, so IsEarlierThan places it before
                // every dated moment.
                if (IntakeHistoryDay == null)
                    return DateTime.MinValue;
                // The day's date as local time plus this moment's time, e.g. a day of 3 March with
                // Hour 8 and Minute 30 gives 3 March 08:30.
                return DateTime.SpecifyKind(IntakeHistoryDay.Date.Date, DateTimeKind.Local).AddHours(Hour).AddMinutes(Minute);
            }
        }

        [JsonIgnore]
        public TimeSpan Time => new TimeSpan(Hour, Minute, 0);

        [JsonIgnore]
        public bool AllMedicineFilledIn => IntakeHistoryMedicines.All(m => m.Taken || m.NotTaken);

        [JsonIgnore]
        public bool AnyMedicineTaken => IntakeHistoryMedicines.Any(m => m.Taken);

        [JsonIgnore]
        public bool ExplicitAllMedicineTaken => IsRealHistoryMoment && AllMedicineTaken();

        [JsonIgnore]
        public bool ExplicitAnyMedicineTaken => IsRealHistoryMoment && AnyMedicineTaken;

        public bool AllMedicineTaken(bool skippedIsTaken = false)
        {
            // With skippedIsTaken a medicine marked NotTaken also counts; a moment without
            // medicines gives true.
            return IntakeHistoryMedicines.All(m => m.Taken || (skippedIsTaken && m.NotTaken));
        }

        public bool IsEarlierThan(IntakeHistoryMoment other)
        {
            return Date < other.Date;
        }

        public string TitleString()
        {
            // Zero-padded, e.g. Hour 8 and Minute 5 give "Name 08:05".
            return $"{Name} {Hour:00}:{Minute:00}";
        }

        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            switch (child)
            {
                case Child.IntakeHistoryDay:
                    LoadIntakeHistoryDay();
                    break;
                case Child.IntakeHistoryProducts:
                    LoadIntakeHistoryMedicines();
                    break;
                case Child.Moment:
                    // Fetched only when not set yet and an Id is known, so repeated calls query at
                    // most once.
                    if (Moment == null && MomentId != null)
                        Moment = Moment.Get(MomentId);
                    break;
            }
        }

        public void LoadIntakeHistoryDay()
        {
            // Only fetches when the day is missing and a foreign key is set; otherwise the current
            // day is kept.
            if (IntakeHistoryDay == null && HistoryDayId != null)
                IntakeHistoryDay = IntakeHistoryDay.Get(HistoryDayId);
        }

        public void LoadIntakeHistoryMedicines()
        {
            if (IntakeHistoryMedicinesLoaded)
                return;

            // An unsaved moment has no rows to query, so its in-memory list is kept, or an empty
            // one is made.
            if (Id == null)
            {
                _intakeHistoryMedicines = _intakeHistoryMedicines ?? new List<IntakeHistoryProduct>();
            }
            else
            {
                // Sorted by name, and each medicine gets this moment as its parent so it can reach
                // the moment and its day.
                _intakeHistoryMedicines = IntakeHistoryProduct.Where("HistoryMomentId = ?", Id).OrderBy(m => m.Name).ToList();
                foreach (var medicine in _intakeHistoryMedicines)
                    medicine.IntakeHistoryMoment = this;
            }
            // Marked loaded even when no rows came back, so the query is not repeated; setting
            // IntakeHistoryMedicinesLoaded to false makes the next read query again.
            IntakeHistoryMedicinesLoaded = true;
        }

        /// <summary>
        /// Takes every medicine of the moment that is not taken yet. Medicines whose amount is set at intake
        /// are asked through the requester, when one is given.
        /// </summary>
        public async Task TakeAllMedicine(StockDaysLeftDelegate stockDaysLeftDelegate, IIntakeService intakeService, ITakenAmountRequester takenAmountRequester, TaskCompletionSource<bool> allTaskCompleted)
        {
            // Copied to a list so the selection is fixed before SetTaken changes the Taken flags.
            var notTaken = IntakeHistoryMedicines.Where(m => !m.Taken).ToList();
            // Amounts are asked only when both the service and the requester are given; otherwise
            // every untaken medicine goes straight to SetTaken.
            var askAmount = intakeService != null && takenAmountRequester != null
                ? notTaken.Where(m => m.EditAmountsOnIntake == true).ToList()
                : new List<IntakeHistoryProduct>();

            if (askAmount.Count > 0)
                await intakeService.RequestTakenAmount(askAmount, takenAmountRequester, stockDaysLeftDelegate);

            // Except leaves out the medicines handed to RequestTakenAmount, so they are not set
            // here; after ConfigureAwait(false) the rest of the method, CheckAllMedicineFilledIn
            // included, may run on a thread-pool thread.
            foreach (var medicine in notTaken.Except(askAmount))
                await medicine.SetTaken(true, stockDaysLeftDelegate, true).ConfigureAwait(false);

            CheckAllMedicineFilledIn();
            // Completed only after the cards and reminders are updated; null when no caller waits
            // on it.
            allTaskCompleted?.SetResult(true);
        }

        public async Task TakeNoMedicine(StockDaysLeftDelegate stockDaysLeftDelegate)
        {
            // Copied to a list first, since SetNotTaken changes the flags the filter reads.
            foreach (var medicine in IntakeHistoryMedicines.Where(m => !m.NotTaken).ToList())
                await medicine.SetNotTaken(true, stockDaysLeftDelegate, true);

            CheckAllMedicineFilledIn();
        }

        public async Task ToggleAll(StockDaysLeftDelegate stockDaysLeftDelegate)
        {
            // If any medicine is not taken, all are taken without asking amounts; only when all
            // are taken are they set back to not taken, and an empty moment counts as all taken.
            if (!AllMedicineTaken())
            {
                await TakeAllMedicine(stockDaysLeftDelegate, null, null, null);
                return;
            }

            foreach (var medicine in IntakeHistoryMedicines)
                await medicine.SetTaken(false, stockDaysLeftDelegate, true);
            CheckAllMedicineFilledIn();
        }

        /// <summary>
        /// Brings the dashboard cards and the reminders in line with what is filled in on this moment
        /// </summary>
        public void CheckAllMedicineFilledIn()
        {
            IntakeCardsController.Create().UpdateCardsOnIntake(this);
            SelmeTiaEvent.DidToggleIntake();
            // MomentTaken when every medicine is taken or skipped, otherwise MedicineTaken.
            NotificationController.Reschedule(ScheduleType.Medicines, AllMedicineFilledIn ? AlarmScheduleReason.MomentTaken : AlarmScheduleReason.MedicineTaken);
        }

        public override string Save()
        {
            // Copies the parents' Ids just before saving, so a parent that got its Id after being
            // linked is still referenced correctly.
            if (IntakeHistoryDay != null)
                HistoryDayId = IntakeHistoryDay.Id;
            if (IntakeMoment != null)
                IntakeMomentId = IntakeMoment.Id;
            return base.Save();
        }

        public override void Delete()
        {
            // Reading IntakeHistoryMedicines loads them if needed, so the medicine rows are
            // removed before the moment row.
            foreach (var medicine in IntakeHistoryMedicines)
                medicine.Delete();
            base.Delete();
        }
    }
}

/*
 * Keeps the calendar as text that is parsed lazily into Calendar and serialized as soon as it is
 * set. The start and end dates are held as milliseconds since the epoch. Frequency and interval
 * come from the first recurrence rule of the first recurring item, and default to every day.
 * Occurrence counts from the calendar feed MomentDoses.AmountOnDay. DosesOnDay, the summary
 * strings and DeleteWithChildren walk the lazily loaded Dosages, and Save keeps the user product
 * link and its prescription list consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Serialization;
using SelmeTia.ViewModels.Schedule;
using Newtonsoft.Json;

namespace SelmeTia.Models.UserDB.Schedule
{
    /// <summary>
    /// The schedule of a user product: an iCalendar of the days it is taken, from <see cref="StartDate"/> up to
    /// and including <see cref="EndDate"/>, and the doses per moment (<see cref="Dosages"/>)
    /// </summary>
    public class Prescription : PrescriptionTable, ILocalPrescription
    {
        private Calendar _calendar;

        /// <summary>
        /// A new prescription starts today and has no end.
        /// </summary>
        public Prescription()
        {
            StartDate = Date.Today;
            EndDate = Date.MaxValue;
        }

        [JsonIgnore]
        public Date StartDate
        {
            // Kept as milliseconds since the epoch in the inherited column, and rebuilt into a
            // Date on every read.
            get => SelmeTiaExtensions.Epoch.AddMilliseconds(_startDateMillis);
            set => _startDateMillis = value.ToDateTime().MillisecondsSince1970();
        }

        /// <summary>
        /// Date.MaxValue when the prescription has no end
        /// </summary>
        [JsonIgnore]
        public Date EndDate
        {
            get => SelmeTiaExtensions.Epoch.AddMilliseconds(_endDateMillis);
            set => _endDateMillis = value.ToDateTime().MillisecondsSince1970();
        }

        [JsonIgnore]
        public ILocalUserProduct UserProduct { get; set; }

        [JsonIgnore]
        public List<MomentDoses> Dosages { get; set; }

        [JsonIgnore]
        public Calendar Calendar
        {
            // Parsed once from the stored text and cached; empty text gives null. The setter
            // serializes at once, so the column and the cache match.
            get => _calendar ?? (_calendar = string.IsNullOrEmpty(_serializedCalendar) ? null : Calendar.Load(_serializedCalendar));
            set
            {
                _calendar = value;
                _serializedCalendar = value == null ? null : new CalendarSerializer(value).SerializeToString();
            }
        }

        [JsonIgnore]
        public IEnumerable<IRecurrable> RecurringItems => Calendar?.RecurringItems ?? Enumerable.Empty<IRecurrable>();

        /// <summary>
        /// Reads only the first rule of the first recurring item. FrequencyType and Interval fall
        /// back to daily and 1 when there is no rule.
        /// </summary>
        private RecurrencePattern Rule => RecurringItems.FirstOrDefault()?.RecurrenceRules?.FirstOrDefault();

        [JsonIgnore]
        public FrequencyType FrequencyType => Rule?.Frequency ?? FrequencyType.Daily;

        [JsonIgnore]
        public int Interval => Rule?.Interval ?? 1;

        /// <summary>
        /// Today lies in the period of the prescription
        /// </summary>
        [JsonIgnore]
        public bool IsActive => StartDate <= Date.Today && EndDate >= Date.Today;

        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            switch (child)
            {
                case Child.UserProduct:
                    // Skipped when no UserProductId is set, which leaves UserProduct null.
                    if (UserProduct == null && UserProductId != null)
                        UserProduct = SynchedBase<UserProduct, UserProductTable, UserProductTable.Child>.Get(UserProductId);
                    break;
                case Child.Doses:
                    if (Dosages == null)
                    {
                        // An unsaved prescription gets an empty list instead of a query. Each
                        // loaded dose gets this instance as its Prescription, so the dose's own
                        // LoadChild does not fetch another copy.
                        Dosages = selfIsSaved ? MomentDoses.Where("PrescriptionId = ?", Id) : new List<MomentDoses>();
                        foreach (var dose in Dosages)
                            dose.Prescription = this;
                    }
                    break;
            }
        }

        /// <summary>
        /// The number of intake days from the first date up to and including the last date
        /// </summary>
        public int GetOccurrences(Date first, Date last)
        {
            var calendar = Calendar;
            if (calendar == null)
                return 0;

            // Counts occurrences from first until one starts at or after midnight after last. For
            // a daily calendar, Monday to Wednesday gives an end of Thursday 00:00 and a count of
            // 3.
            var end = last.AddDays(1).ToDateTime();
            return calendar.GetOccurrences(new CalDateTime(first.ToDateTime()))
                .TakeWhile(o => o.Period.StartTime.AsUtc < end)
                .Count();
        }

        public bool HasOccurrencesOnDate(Date date)
        {
            // A one-day range, so it is true when an intake falls on that date.
            return GetOccurrences(date, date) > 0;
        }

        public bool HasIntakesAfterDate(DateTime date)
        {
            // Counts from the start of that day, so an intake on the date itself counts too; false
            // when there is no calendar.
            return Calendar?.GetOccurrences(new CalDateTime(((Date)date).ToDateTime())).Any() ?? false;
        }

        /// <summary>
        /// Returns each moment with its amount for that day. Doses whose amount is 0 or less, and
        /// doses whose moment cannot be loaded, are skipped.
        /// </summary>
        public List<(Moment Moment, float Dose)> DosesOnDay(DateTime day)
        {
            LoadChild(Child.Doses);
            var doses = new List<(Moment Moment, float Dose)>();
            foreach (var dose in Dosages)
            {
                var amount = dose.AmountOnDay(day);
                if (amount <= 0)
                    continue;
                dose.LoadChild(MomentDosesTable.Child.Moment);
                if (dose.Moment != null)
                    doses.Add((dose.Moment, amount));
            }
            return doses;
        }

        public static string GetPeriodString(Date startDate, Date endDate)
        {
            var start = startDate.ToReadableString().ToLower();
            // Date.MaxValue marks an open end, so only the start is shown.
            return endDate == Date.MaxValue
                ? $"vanaf {start}"
                : $"van {start} tot en met {endDate.ToReadableString().ToLower()}";
        }

        public string GetPrescriptionTitle()
        {
            return Statics.UppercaseFirst(GetPeriodString(StartDate, EndDate));
        }

        public string GetScheduleString()
        {
            var interval = Interval;
            switch (FrequencyType)
            {
                case FrequencyType.Weekly:
                    // Rule is non-null here, because FrequencyType falls back to Daily when there
                    // is no rule. Stop weeks are mentioned when the calendar has more than one
                    // recurring item.
                    var days = string.Join(", ", Rule.ByDay.Select(d => d.DayOfWeek.ToLocalString().ToLower()));
                    var weeks = interval == 1 ? "Elke week" : $"Om de {interval} weken";
                    return RecurringItems.Count() > 1 ? $"{weeks} op {days}, met stopweken" : $"{weeks} op {days}";
                case FrequencyType.Monthly:
                    return interval == 1 ? "Elke maand" : $"Om de {interval} maanden";
                default:
                    return interval == 1 ? AppResources.MedicineListObjectEveryDay : $"Om de {interval} dagen";
            }
        }

        public string GetAmountString()
        {
            LoadChild(Child.Doses);
            LoadChild(Child.UserProduct);
            var amounts = new List<string>();
            foreach (var dose in Dosages)
            {
                dose.LoadChild(MomentDosesTable.Child.Moment);
                if (dose.Amounts.Length == 0)
                    continue;
                var min = dose.Amounts.Min();
                var max = dose.Amounts.Max();
                // Different amounts show as a range: [1, 2] gives "1 - 2". The unit is chosen with
                // the largest amount.
                var amount = dose.HasEqualAmounts() ? $"{min}" : $"{min} - {max}";
                // Trim drops the trailing space when the unit is null.
                amounts.Add($"{dose.Moment?.Name}: {amount} {UserProduct?.Unit(max)}".Trim());
            }
            return string.Join("\n", amounts);
        }

        public void DeleteWithChildren()
        {
            LoadChildren();
            // Loops over a copy of Dosages, removing each dose from its moment's list and deleting
            // it. It then empties the list, unlinks from the user product and deletes this
            // prescription.
            foreach (var dose in Dosages.ToList())
            {
                dose.LoadChild(MomentDosesTable.Child.Moment);
                dose.Moment?.DosesOnMoment?.Remove(dose);
                dose.Delete();
            }
            Dosages.Clear();
            UserProduct?.Prescriptions?.Remove(this);
            Delete();
        }

        public override string Save()
        {
            // A null Id means the row has not been saved yet. Only then is the prescription added
            // to the product's Prescriptions, and only if it is not already there.
            var isNew = Id == null;
            if (UserProduct != null)
            {
                // Copied from the attached product on every save.
                UserProductId = UserProduct.Id;
                if (isNew && UserProduct.Prescriptions != null && !UserProduct.Prescriptions.Contains(this))
                    UserProduct.Prescriptions.Add(this);
            }
            return base.Save();
        }
    }
}

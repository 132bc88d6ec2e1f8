/*
 * Keeps the editing state for one medicine's intake schedule and turns it into stored records.
 * Reload loads a prescription, or starts an unsaved one for a product, and reads frequency, week
 * days, stop-week cycles, dose input type and per-moment amounts out of its stored recurrence
 * rules and dose records. Properties then expose and change that state and build the summary
 * strings for the UI. Save checks the inputs, rebuilds the calendar events, writes the
 * prescription and one dose record per moment, then invalidates and rebuilds future intake history
 * and reschedules medicine notifications. Reload must run before other members, since nearly all
 * of them read _prescription or MomentData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using SelmeTia.Api;
using SelmeTia.Controllers;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Util;
using SelmeTia.ViewModels.Schedule;

namespace SelmeTia.Services
{
    /// <inheritdoc />
    public class PrescriptionSetupService : IPrescriptionSetupService
    {
        /// <summary>
        /// Worked out once, when the type is first used, from the platform; it decides whether
        /// PossibleInputTypes offers AtIntake.
        /// </summary>
        public static bool CanEditAmountsOnIntake = MedApi.Platform == Platform.Android;
        
        /// <summary>
        /// Set by Reload: true when the product's only prescription is this one (editing) or when
        /// the product has no prescriptions yet (new).
        /// </summary>
        public bool ScheduleCanBeDisabled;
        /// <summary>
        /// Chooses between a numbered day of the month and an nth weekday; CalculateFrequencyInfo
        /// reads it from monthly rules, and CreateCalendarEvents and FrequencySummaryString use it.
        /// </summary>
        public MonthSelectionType MonthSelectionType;
        /// <summary>
        /// One array shared by every instance and handed out by SelectedDays for non-weekly
        /// schedules, so it must never be written to.
        /// </summary>
        private static readonly bool[] _allDays = { true, true, true, true, true, true, true };

        
        /// <summary>
        /// Backing field; CalculateFrequencyInfo sets it directly so the setter's side effects do
        /// not run before MomentData exists.
        /// </summary>
        private DosesInputType _dosesInputType;

        /// <summary>
        /// The record being edited; its Id is null while it is a new, unsaved prescription created
        /// from a product.
        /// </summary>
        private Prescription _prescription;

        private string _userProductId;
        /// <summary>
        /// Kept between Reload calls; a UserProduct reload clears it, and a Prescription reload
        /// leaves the earlier _userProductId untouched.
        /// </summary>
        private string _prescriptionId;
        /// <summary>
        /// Ids of moments the caller has just added; CalculateMomentsInfo gives these a starting
        /// amount of 1 if they have no stored dose.
        /// </summary>
        private string[] _selectedMoments;
        /// <summary>
        /// Per-weekday flags with Monday as index 0; only read while the frequency type is Weekly.
        /// </summary>
        private bool[] _selectedDays;

        /// <summary>
        /// Null-conditional, so it gives null before the first Reload.
        /// </summary>
        public ILocalUserProduct UserProduct => _prescription?.UserProduct;

        /// <inheritdoc />
        public void Reload(ConstructorType type, string id, string[] selectedMoments = null)
        {
            // The constructor type decides which id is replaced; any other value leaves both ids
            // as they were.
            switch (type)
            {
                case ConstructorType.UserProduct:
                    _userProductId = id;
                    _prescriptionId = null;
                    break;
                case ConstructorType.Prescription:
                    _prescriptionId = id;
                    break;
            }

            _selectedMoments = selectedMoments;

            if (_prescriptionId != null)
            {
                // Loads the prescription together with its product and all of that product's
                // prescriptions, which the count below needs.
                _prescription = Prescription.Get(_prescriptionId);
                _prescription.LoadChild(PrescriptionTable.Child.UserProduct);
                _prescription.UserProduct.LoadChild(UserProductTable.Child.Prescriptions);
                // The schedule may only be turned off when this is the product's single
                // prescription.
                ScheduleCanBeDisabled = _prescription.UserProduct.Prescriptions.Count == 1;
            }
            else
            {
                var userProduct = Models.UserDB.UserProduct.Get(_userProductId);
                // Kept in memory only; nothing is written until Save.
                _prescription = new Prescription {UserProduct = userProduct};
                userProduct.LoadChild(UserProductTable.Child.Prescriptions);
                // A count of zero means no other prescription exists for the product.
                ScheduleCanBeDisabled = userProduct.Prescriptions.Count == 0;
            }
            
            _prescription.LoadChild(PrescriptionTable.Child.UserProduct);
            // Order matters: CalculateFrequencyInfo sets _selectedDays, StopWeekCycles and
            // _dosesInputType, which CalculateMomentsInfo then uses to spread the stored amounts
            // over the days.
            CalculateFrequencyInfo();
            CalculateMomentsInfo();
        }

        /// <inheritdoc />
        public async Task<string> Save()
        {
            // Runs on the thread pool. It returns a validation message when the inputs are
            // rejected and null when saving went ahead.
            return await Task.Run(async () =>
            {
                if (!HasSchedule) // set no Calendar on Prescription
                {
                    // A new prescription without a schedule has nothing stored, so only an
                    // existing one is deleted.
                    if (_prescription.Id != null) // Prescription existed, remove all intakes + dosages
                    {
                        _prescription.DeleteWithChildren();
                        IntakeHistoryController.InvalidateFutureHistory();
                        // History is invalidated and rebuilt before notifications are rescheduled,
                        // the same order Delete and the end of Save use.
                        await IntakeHistoryController.UpdateHistory();
                        NotificationController.Reschedule(ScheduleType.Medicines, AlarmScheduleReason.IntakesChanged);
                    }
                    return null;
                }
                // schedule is on, so prescription needs to save calendar and dosages
                
                var invalid = CheckValidInputs();
                if (invalid != null)
                {
                    return invalid;
                }
                // A single amount per moment is stored unless Variable is selected and still
                // allowed. For example, Variable chosen and then the frequency changed to every 2
                // days makes CanChooseVariableAmounts false, so the constant Amount is used.
                bool allDosesEqual = (!CanChooseVariableAmounts || DosesInputType != DosesInputType.Variable);

                _prescription.StartDate = StartDate;
                _prescription.EndDate = EndDate;
                // The whole calendar is replaced by events built from the current settings; no
                // earlier event is kept.
                var c = new Calendar();
                c.Events.AddRange(CreateCalendarEvents());
                _prescription.Calendar = c;
                _prescription.EditAmountsOnIntake = DosesInputType == DosesInputType.AtIntake;
                // Saved before the dose records so a new prescription has an Id for
                // MomentDoses.PrescriptionId.
                _prescription.Save();
                // Loads the existing dose records so each moment can reuse its record instead of
                // getting a second one.
                _prescription.LoadChild(PrescriptionTable.Child.Doses);

                foreach (var momentData in MomentData)
                {
                    // Amounts below the small thresholds count as zero, so such a moment loses its
                    // dose record.
                    bool hasDoses = (allDosesEqual && momentData.Amount > 0.001) || 
                                    (!allDosesEqual && momentData.Amounts.Any(a => a > 0.01));
                    if (hasDoses)
                    {
                        var doses = _prescription.Dosages.FirstOrDefault(m => m.MomentId == momentData.MomentId);
                        if (doses == null)
                        {
                            doses = new MomentDoses {PrescriptionId = _prescription.Id, MomentId = momentData.MomentId};
                            _prescription.Dosages.Add(doses);
                        }
                        if (allDosesEqual)
                        {
                            doses.Amounts = new[] {momentData.Amount};
                        }
                        else
                        {
                            var selectedAmounts = new List<float>();
                            // Compacts seven per-day amounts into one value per selected day,
                            // starting at the weekday of the first event. Example: Mon and Wed
                            // selected and the first event on a Wednesday (index 2) gives d =
                            // 2,3,4,5,6,0,1, so the stored order is [Wednesday amount, Monday
                            // amount]. CalculateMomentsInfo spreads them back in the same order.
                            var days = SelectedFrequencyType == IntakeFrequencyType.Weekly ? SelectedDays : _allDays;
                            var startDate = CalculateEventStartDate();
                            // Turned into the Monday-0 index used by the day arrays.
                            int startWeekDay = (int) Statics.WeekDayConvert(startDate.DayOfWeek);
                            for (int i = 0; i < days.Length; i++)
                            {
                                int d = (i + startWeekDay) % days.Length;
                                if (days[d])
                                {
                                    selectedAmounts.Add(momentData.Amounts[d]);
                                }
                            }
                            
                            doses.Amounts = selectedAmounts.ToArray();
                        }

                        // The record is saved before the moment is loaded, so the moment's list
                        // gets a stored dose.
                        doses.Save();
                        doses.LoadChild(MomentDosesTable.Child.Moment);
                        var moment = doses.Moment;
                        // Registering a dose on a moment also turns that moment's notifications on
                        // if they were off.
                        if (moment.DosesOnMoment != null && !moment.DosesOnMoment.Contains(doses))
                        {
                            moment.DosesOnMoment.Add(doses);
                            if (!moment.NotificationsEnabled)
                            {
                                moment.NotificationsEnabled = true;
                                moment.Save();
                            }
                        }
                    }
                    else
                    {
                        // A moment left without amounts loses its dose record: it is taken off the
                        // moment's list, deleted, and removed from the prescription.
                        var dose = _prescription.Dosages.FirstOrDefault(m => m.MomentId == momentData.MomentId);
                        if (dose != null)
                        {
                            dose.LoadChild(MomentDosesTable.Child.Moment);
                            if (dose.Moment.DosesOnMoment != null && dose.Moment.DosesOnMoment.Contains(dose))
                            {
                                dose.Moment.DosesOnMoment.Remove(dose);
                            }

                            dose.Delete();
                            _prescription.Dosages.Remove(dose);
                        }
                    }
                }
                IntakeHistoryController.InvalidateFutureHistory();
                await IntakeHistoryController.UpdateHistory();
                NotificationController.Reschedule(ScheduleType.Medicines, AlarmScheduleReason.IntakesChanged);
                return null;
            });
        }

        /// <inheritdoc />
        public async Task Delete()
        {
            // Removes the prescription with its children, then refreshes history and notifications
            // in the same order as Save.
            _prescription.DeleteWithChildren();
            IntakeHistoryController.InvalidateFutureHistory();
            await IntakeHistoryController.UpdateHistory();
            NotificationController.Reschedule(ScheduleType.Medicines, AlarmScheduleReason.IntakesChanged);
        }

        /// <inheritdoc />
        public string MedicineName => Title;
        
        /// <inheritdoc />
        public string MedicineSubtitle => _prescription.UserProduct.SubTitle;

        /// <inheritdoc />
        public string Title => _prescription.UserProduct.Title;

        /// <inheritdoc />
        public string SubTitle => _prescription.UserProduct.SubTitle;

        /// <inheritdoc />
        public string Color => _prescription.UserProduct.Color;

        /// <inheritdoc />
        public string Summary
        {
            // Returns null before a product is known. Without a schedule it returns the
            // manual-intake text; otherwise it joins the product title, the frequency phrase,
            // SelectedMomentsCount and the period.
            get
            {
                //no name has been set yet
                if (_prescription?.UserProduct == null)
                {
                    return null;
                }

                return !HasSchedule
                    ? $"U ontvangt geen herinneringen.\nOm {_prescription.UserProduct.Title} in te nemen drukt u op de medicijnpagina op \"Nu innemen\". U kunt ook in het Schema een inname toevoegen door op het potlood te drukken."
                    : $"{_prescription.UserProduct.Title} wordt ingesteld voor gebruik op {FrequencySummaryString} {SelectedMomentsCount}x daags " + PeriodString;
            }
        }


        /// <inheritdoc />
        public string PeriodString => Prescription.GetPeriodString(StartDate, EndDate);
        /// <inheritdoc />
        public string PeriodStringExtended => StartDateStringExtended + "\n\n" + EndDateStringExtended;
        /// <inheritdoc />
        public string StartDateStringExtended => "Uw eerste inname staat " + StartDate.ToReadableLongString().ToLower() + " gepland.";
        /// <inheritdoc />
        public string EndDateStringExtended =>
            EndDate != Date.MaxValue
                ? "Uw laatste inname staat gepland op " + EndDate.ToReadableLongString().ToLower() + "."
                : "Er is geen einddatum ingesteld.";

        /// <inheritdoc />
        public Date StartDate
        {
            // Reads and writes the prescription record directly; its weekday also sets the default
            // selected day and the rotation start for per-day amounts.
            get => _prescription.StartDate;
            set => _prescription.StartDate = value;
        }

        /// <inheritdoc />
        public string StartDateString => StartDate.ToReadableString();

        /// <inheritdoc />
        public Date EndDate
        {
            // Date.MaxValue means no end date; the string properties and EventEndDate check for
            // it.
            get => _prescription.EndDate;
            set => _prescription.EndDate = value;
        }

        /// <inheritdoc />
        public string EndDateString => EndDate != Date.MaxValue ? EndDate.ToReadableString() : "n.v.t.";

        /// <inheritdoc />
        public IntakeFrequencyType SelectedFrequencyType { get; set; }

        /// <inheritdoc />
        public int Frequency { get; set; }

        /// <inheritdoc />
        public bool[] SelectedDays
        {
            // Non-weekly schedules report every day as selected through the shared all-true array.
            get => SelectedFrequencyType != IntakeFrequencyType.Weekly ? _allDays : _selectedDays;
            set
            {
                _selectedDays = value;
                // Re-syncs the per-day amounts with the new selection; SetMomentAmounts reads the
                // getter, so a non-weekly schedule still uses all days.
                SetMomentAmounts();
            }
        }

        /// <summary>
        /// Turns the Monday-0 flags into iCalendar weekdays, e.g. flags for Monday and Wednesday
        /// give [Monday, Wednesday]; non-weekly schedules give all seven.
        /// </summary>
        private List<WeekDay> SelectedWeekDays
        {
            get
            {
                var days = SelectedFrequencyType == IntakeFrequencyType.Weekly ? SelectedDays : _allDays;
                var weekDays = new List<WeekDay>();
                for (int i = 0; i < 7; i++)
                {
                    if (days[i])
                        weekDays.Add(new WeekDay(((Models.UserDB.Day) i).WeekDayConvert()));
                }

                return weekDays;
            }
        }

        /// <inheritdoc />
        public DosesInputType DosesInputType
        {
            get => _dosesInputType;
            set
            {
                // Setting the same value again returns early, so the amounts and labels are not
                // rebuilt.
                if (value == _dosesInputType)
                {
                    return;
                }

                _dosesInputType = value;
                // Amounts are synced before the labels are rebuilt; in any mode but Variable the
                // labels become null.
                SetMomentAmounts();
                CreateVariableAmountsString();
            }
        }

        /// <inheritdoc />
        public string DosesInputTypeExplanation
        {
            // Gives null for any value not listed.
            get => DosesInputType switch
            {
                DosesInputType.Constant => PrescriptionResources.DosesInputTypeExplanationConstant,
                DosesInputType.Variable => PrescriptionResources.DosesInputTypeExplanationVariable,
                DosesInputType.AtIntake => PrescriptionResources.DosesInputTypeExplanationAtIntake,
                _ => null
            };
        }

        /// <summary>
        /// Constant is always offered; Variable only when CanChooseVariableAmounts is true;
        /// AtIntake only on platforms where CanEditAmountsOnIntake is true, giving four possible
        /// arrays.
        /// </summary>
        public DosesInputType[] PossibleInputTypes => 
            CanEditAmountsOnIntake 
                ? (CanChooseVariableAmounts? 
                    new [] {DosesInputType.Constant, DosesInputType.Variable, DosesInputType.AtIntake} : 
                    new [] {DosesInputType.Constant, DosesInputType.AtIntake}) 
                : (CanChooseVariableAmounts? 
                    new [] {DosesInputType.Constant, DosesInputType.Variable} : 
                    new [] {DosesInputType.Constant});

        /// <inheritdoc />
        public bool CanChooseStopWeek =>
            Frequency == 1 && 
            (SelectedFrequencyType == IntakeFrequencyType.Daily ||
            SelectedFrequencyType == IntakeFrequencyType.Weekly);

        /// <inheritdoc />
        public bool CanChooseVariableAmounts =>
            (Frequency == 1 &&
             SelectedFrequencyType == IntakeFrequencyType.Daily) ||
             SelectedFrequencyType == IntakeFrequencyType.Weekly;

        /// <inheritdoc />
        public string FrequencyTypeString => FrequencyTypeOptions[(int) SelectedFrequencyType];

        /// <inheritdoc />
        public string FrequencyString =>
            Frequency == 1 ? 
                FrequencyOptions[(int) SelectedFrequencyType].FirstCharacter().ToString().ToUpperInvariant() + FrequencyOptions[(int) SelectedFrequencyType].Substring(1) :
                $"{Frequency} {FrequencyOptions[(int) SelectedFrequencyType]}";

        /// <inheritdoc />
        public string[] FrequencyOptions => Frequency == 1 ? new[] {"dag", "week", "maand"} : new[] {"dagen", "weken", "maanden"};

        /// <inheritdoc />
        public string[] FrequencyTypeOptions => MedApi.Platform != Platform.Windows
            ? FrequencyOptions
            : new[] {"Dagelijks", "Wekelijks", "Maandelijks"};

        /// <inheritdoc />
        public string[] MonthSelectionOptions =>
            new[]
            {
                $"De {StartDate.Day}e van de maand",
                $"De {WeekNr} {StartDate.DayOfWeek().ToLocalString()}"
            };

        /// <summary>
        /// Which occurrence of its weekday the start date is: days 1–7 give 1, 8–14 give 2, and so
        /// on. Day 23 gives (22 / 7) + 1 = 4 and the text "4e"; days 29–31 give 5 and the
        /// last-occurrence word, matching the -1 position in CreateCalendarEvents.
        /// </summary>
        private string WeekNr
        {
            get
            {
                int weekNr = (StartDate.Day - 1) / 7 + 1;
                return weekNr == 5 ? "laatste" : weekNr + "e";
            }
        }

        /// <inheritdoc />
        public string StopWeekCycleText
        {
            get
            {
                // An empty cycle list gets its own text instead of an empty string.
                if (StopWeekCycles.Count == 0)
                {
                    return "Geen";
                }

                var sb = new StringBuilder();
                foreach (var cycle in StopWeekCycles)
                {
                    // Puts a comma and a line break between cycles, with none before the first.
                    if (sb.Length != 0) sb.Append(",\n");
                    sb.Append($"{cycle.WeeksOn} {GetWeekString(cycle.WeeksOn)} wel, " +
                    $"{cycle.WeeksOff} {GetWeekString(cycle.WeeksOff)} niet") ;
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Singular for exactly one week, plural for all other counts, zero included.
        /// </summary>
        private string GetWeekString(int weeks) => weeks == 1 ? "week" : "weken";

        /// <summary>
        /// Counts only the constant Amount, even in Variable mode, unlike SelectedMomentsCount.
        /// </summary>
        public int ActiveMomentsCount => MomentData.Count(m => m.Amount > 0.001);
        
        #region Summary properties

        /// <inheritdoc />
        public string FrequencySummary => "Inname vindt plaats " + FrequencySummaryString;

        /// <inheritdoc />
        public string FrequencySummaryExtended => $"{MedicineName} is ingesteld voor gebruik " + FrequencySummaryString + (ActiveMomentsCount > 1 ? $", {ActiveMomentsCount} keer per dag." : ".");
        /// <inheritdoc />
        public string FrequencySummaryString
        {
            // Builds the phrase for the frequency type and interval; monthly uses WeekNr plus
            // weekday, or the day number, depending on MonthSelectionType. Any other type gives an
            // empty string.
            get
            {
                switch (SelectedFrequencyType)
                {
                    case IntakeFrequencyType.Daily:
                        return Frequency != 1 ? $"elke {Frequency} dagen" : "elke dag";
                    case IntakeFrequencyType.Weekly:
                        return Frequency != 1 ? $"elke {Frequency} weken {SelectedDaysString}" : "elke week " + SelectedDaysString;
                    case IntakeFrequencyType.Monthly:
                        string day = MonthSelectionType == MonthSelectionType.WeekDay ?
                            $"{WeekNr} " + StartDate.DayOfWeek().ToLocalString() :
                            $"{StartDate.Day}e";

                        return Frequency != 1 ? $"elke {Frequency} maanden op de {day}" : "elke maand op de " + day;
                }

                return "";
            }
        }

        /// <summary>
        /// Checks in order: all days, no days, exactly Monday to Friday, exactly Saturday and
        /// Sunday. Otherwise it lists the selected days, e.g. Mon, Wed, Fri give "op" plus the
        /// three names joined by ", " and a final " en ".
        /// </summary>
        private string SelectedDaysString
        {
            get
            {
                if (SelectedDays.All(d => d))
                {
                    return "op elke dag";
                }

                if (SelectedDays.All(d => !d))
                {
                    return "op geen dag";
                }

                if (SelectedDays[0] && SelectedDays[1] && SelectedDays[2] && SelectedDays[3] && SelectedDays[4] && SelectedDays.Count(d => d) == 5)
                {
                    return "doordeweeks";
                }

                if (SelectedDays[5] && SelectedDays[6] && SelectedDays.Count(d => d) == 2)
                {
                    return "in het weekend";
                }

                var days = new List<string>();
                // Relies on the Day enum values being the Monday-0 indexes of SelectedDays.
                foreach (Day day in Enum.GetValues(typeof(Day)))
                {
                    if (SelectedDays[(int) day])
                    {
                        days.Add(day.ToLocalString());
                    }
                }

                var s = "op ";

                for (int i = 0; i < days.Count; i++)
                {
                    if (i > 0)
                    {
                        s += i == days.Count - 1 ? " en " : ", ";
                    }
                    s += days[i];
                }

                return s;
            }
        }

        #endregion

        /// <inheritdoc />
        public List<MomentData> MomentData { get; private set; }

        /// <inheritdoc />
        public void SortMoments()
        {
            // Sorts in place by time, so positions passed to SetVariableDosages and
            // CreateVariableAmountsString refer to the sorted order.
            MomentData.Sort((m1, m2) => m1.Time.CompareTo(m2.Time));
        }

        /// <inheritdoc />
        public int SelectedMomentsCount => _dosesInputType == DosesInputType.Variable ? 
            MomentData.Count(m => m.Amounts.Any(a => a > 0.001)) : 
            MomentData.Count(m => m.Amount > 0);

        /// <summary>
        /// Needs MomentData and seven amounts per moment. A selected day at zero takes the constant
        /// Amount, a deselected day is set to zero, and other values stay. Example: Amount 2,
        /// Amounts Mon = 1, Tue = 0, with Mon and Tue selected, leaves Mon at 1 and sets Tue to 2.
        /// </summary>
        private void SetMomentAmounts()
        {
            foreach (var data in MomentData)
            {
                for (int i = 0; i < 7; i++)
                {
                    if (data.Amounts[i] < 0.001 && SelectedDays[i])
                    {
                        data.Amounts[i] = data.Amount;
                    }

                    if (data.Amounts[i] > 0.001 && !SelectedDays[i])
                    {
                        data.Amounts[i] = 0;
                    }
                }
            }
        }

        public void SetVariableDosages(int position, float[] amounts)
        {
            // Stores the caller's array itself and refreshes only that row's label.
            MomentData[position].Amounts = amounts;
            CreateVariableAmountsString(position);
        }

        /// <inheritdoc />
        public void CreateVariableAmountsString()
        {
            for (int i = 0; i < MomentData.Count; i++)
            {
                CreateVariableAmountsString(i);
            }
        }
        
        /// <inheritdoc />
        public void CreateVariableAmountsString(int position)
        {
            // Outside Variable mode the label is cleared. Otherwise it is the minimum and maximum
            // of the positive amounts; min starts at 0 and is replaced by the first positive one.
            // Example: [0, 1, 2, 0.5] gives "0.5 - 2"; equal amounts give one number, and all
            // zeros give "0".
            var data = MomentData[position];
            if (_dosesInputType != DosesInputType.Variable)
            {
                data.VariableAmounts = null;
                return;
            }
            
            float min = 0, max = 0;
            foreach (var a in data.Amounts)
            {
                if (a < 0.001) continue;
                if (a < min || min < 0.0001) min = a;
                if (a > max) max = a;
            }

            data.VariableAmounts = Math.Abs(min - max) < 0.001 ? $"{min}" : $"{min} - {max}";
        }

        public void AddMoment(Moment moment, float amount = 0f)
        {
            // The amount fills all seven days whatever days are selected.
            var data = new MomentData
            {
                MomentId = moment.Id,
                Name = moment.Name,
                Time = moment.TimeOfDay.First(),
                TimeString = new MomentTimeHelper(moment.TimeOfDay).TimeString,
                Icon = moment.Icon,
                Amount = amount,
                Amounts = new[] {amount, amount, amount, amount, amount, amount, amount}
            };

            MomentData.Add(data);
            SortMoments();
            // The label is built after sorting, so the row's new index is looked up.
            CreateVariableAmountsString(MomentData.IndexOf(data));
        }

        /// <summary>
        /// Only the first recurring item's first rule is read; with no rule the schedule defaults
        /// to daily, once a day.
        /// </summary>
        private void CalculateFrequencyInfo()
        {
            StopWeekCycles.Clear();
            _selectedDays = new bool[7];
            // Before any rule is read, the start date's weekday is the only selected day.
            _selectedDays[StartDate.DayOfWeek().ToIntWithMondayAs0()] = true;

            var rec = _prescription.RecurringItems;
            // Materialised once so it can be counted and enumerated more than once.
            var recurringItems = rec as IRecurrable[] ?? rec.ToArray();
            if (recurringItems.Any() && recurringItems.First().RecurrenceRules.Any())
            {
                var recurringItem = recurringItems.First();
                var rule = recurringItem.RecurrenceRules.First();
                var frequency = rule.Frequency;
                switch (frequency)
                {
                    case FrequencyType.Daily:
                        SelectedFrequencyType = IntakeFrequencyType.Daily;
                        break;
                    case FrequencyType.Weekly:
                        SelectedFrequencyType = IntakeFrequencyType.Weekly;
                        break;
                    case FrequencyType.Monthly:
                        SelectedFrequencyType = IntakeFrequencyType.Monthly;
                        break;
                }

                Frequency = rule.Interval;

                if (frequency == FrequencyType.Weekly)
                {
                    // A weekly rule replaces the default day with its ByDay list.
                    _selectedDays = new bool[7];

                    foreach (var day in rule.ByDay)
                    {
                        _selectedDays[(int) day.DayOfWeek.WeekDayConvert()] = true;
                    }

                    // Several events mean stop-week cycles; CreateCalendarEvents writes one weekly
                    // event per on-week, each repeating every full-cycle weeks. That interval
                    // sizes groupedEvents, each event's week offset from StartDate marks an
                    // on-week, and Frequency goes back to 1.
                    if (recurringItems.Length > 1)
                    {
                        bool[] groupedEvents = new bool[Frequency];
                        Frequency = 1;
                        foreach (var _event in recurringItems)
                        {
                            // Integer division drops the up to six days CalculateEventStartDate
                            // may add to reach the first selected weekday.
                            int shift = _event.Start.Value.Date.Subtract((DateTime)StartDate).Days / 7;

                            groupedEvents[shift] = true;
                        }

                        StopWeekCycle cycle = new StopWeekCycle();
                        bool nextIsWeekOn = true;
                        // Run-length groups the weeks: on-weeks add to WeeksOn, off-weeks to
                        // WeeksOff, and an on-week after an off-week starts a new cycle. Example:
                        // [on, off, on, on, off, off] gives (1 on, 1 off) and (2 on, 2 off); 3 on
                        // and 1 off gives [on, on, on, off].
                        foreach (var eventBool in groupedEvents)
                        {
                            if (eventBool)
                            {
                                if (!nextIsWeekOn)
                                {
                                    StopWeekCycles.Add(cycle);
                                    cycle = new StopWeekCycle();
                                    nextIsWeekOn = true;
                                }
                                cycle.WeeksOn++;
                            }
                            else
                            {
                                nextIsWeekOn = false;
                                cycle.WeeksOff++;
                            }
                        }
                        StopWeekCycles.Add(cycle);
                    }
                }

                if (frequency == FrequencyType.Monthly)
                {
                    // A monthly rule with ByDay is an nth-weekday rule; one without is a
                    // numbered-day rule.
                    if (rule.ByDay != null && rule.ByDay.Count > 0)
                    {
                        MonthSelectionType = MonthSelectionType.WeekDay;
                    }
                    else
                    {
                        MonthSelectionType = MonthSelectionType.NumberedDay;
                    }
                }

                _prescription.LoadChild(PrescriptionTable.Child.Doses);
                // A null EditAmountsOnIntake counts as false; any dose record whose amounts differ
                // switches the mode to Variable.
                _dosesInputType = _prescription.EditAmountsOnIntake.GetValueOrDefault() ? DosesInputType.AtIntake : DosesInputType.Constant;
                foreach (var dose in _prescription.Dosages)
                {
                    // check if all doses are equal
                    if (!dose.HasEqualAmounts())
                    {
                        _dosesInputType = DosesInputType.Variable;
                        break;
                    }
                }
            }
            else // no schedule set
            {
                SelectedFrequencyType = IntakeFrequencyType.Daily;
                Frequency = 1;
                
            }
        }

        /// <summary>
        /// Builds one row per moment returned by Moment.GetAll, with or without a dose. Each row's
        /// Amount is its first stored amount, and its per-day amounts are the stored ones spread
        /// back over the selected days.
        /// </summary>
        private void CalculateMomentsInfo()
        {
            _prescription.LoadChild(PrescriptionTable.Child.Doses);
            var dosages = _prescription.Dosages;
            var selectedDaysAndMore = new bool[7];
            // Null-safe, so a prescription without a schedule ends up with every day selected.
            var daysInRecurringItem = _prescription.RecurringItems?.FirstOrDefault()?.RecurrenceRules?.FirstOrDefault();
            var selectedDaysArray = daysInRecurringItem != null ? daysInRecurringItem.ByDay : null;
            if (daysInRecurringItem != null &&
                daysInRecurringItem.Frequency == FrequencyType.Weekly)
            {
                foreach (var day in selectedDaysArray)
                {
                    selectedDaysAndMore[(int) day.DayOfWeek.WeekDayConvert()] = true;
                }
            }
            else
            {
                selectedDaysAndMore = _allDays;
            }


            MomentData = new List<MomentData>();

            foreach (Moment moment in Moment.GetAll())
            {
                // A moment without a dose record gets a single zero amount.
                float[] amounts = dosages?.FirstOrDefault(m => m.MomentId == moment.Id)?.Amounts ?? new float[1];

                var data = new MomentData
                {
                    MomentId = moment.Id,
                    Name = moment.Name,
                    TimeString = new MomentTimeHelper(moment.TimeOfDay).TimeString,
                    Time = moment.TimeOfDay.First(),
                    Icon = moment.Icon,
                    Amount = amounts.First(),
                    Amounts = new float[7],
                };
                if (_selectedMoments?.Contains(moment.Id) == true && data.Amount < 0.001) // add just added moment
                {
                    data.Amount = 1;
                }

                // show selectedDaysAndMore as amounts for this data
                int i = 0;
                int startWeekDay = (int) Statics.WeekDayConvert(_prescription.StartDate.DayOfWeek());
                for (int d = 0; d < selectedDaysAndMore.Length; d++)
                {
                    // Starting at the start weekday, each selected day takes the next stored
                    // amount, wrapping with modulo. Stored [2, 3] with Mon and Wed selected and a
                    // Wednesday start gives Wed = 2, Mon = 3; a single stored amount fills every
                    // selected day.
                    int day = (d + startWeekDay) % selectedDaysAndMore.Length;
                    if (selectedDaysAndMore[day])
                    {
                        data.Amounts[day] = amounts[i % amounts.Length];
                        i++;
                    }
                }

                if (amounts.Length > 1)
                {
                    // Goes through the property, so the first switch also runs SetMomentAmounts
                    // over the rows added so far; the label pass after the loop covers all rows.
                    DosesInputType = DosesInputType.Variable;
                }
                MomentData.Add(data);
            }
            SortMoments();
            CreateVariableAmountsString();
        }

        /// <summary>
        /// Returns the first message that applies, in this order: interval, weekly days,
        /// zero-length stop-week periods, at least one amount. It returns null when all pass.
        /// </summary>
        private string CheckValidInputs()
        {
            if (Frequency <= 0)
            {
                return "Stel minimaal elke dag/week/maand in.";
            }

            if (SelectedFrequencyType == IntakeFrequencyType.Weekly)
            {
                if (SelectedDays.All(d => !d))
                {
                    return "Selecteer minimaal 1 dag.";
                }
            }

            if (StopWeekCycles.Any(s => s.WeeksOn == 0 || s.WeeksOff == 0))
            {
                return "Stopweek cyclus bevat periodes met 0 weken, stel deze anders in.";
            }
            bool allDosesEqual = (!CanChooseVariableAmounts || DosesInputType != DosesInputType.Variable);
            // Uses the same choice between the constant Amount and per-day amounts as Save, so
            // passing here means Save writes at least one dose.
            if (allDosesEqual ? !MomentData.Any(m => m.Amount > 0.001) : !MomentData.Any(m => m.Amounts.Any(a => a > 0.01)))
            {
                return "Voer eenheden in bij uw momenten.";
            }

            return null;
        }




        private Date EventEndDate
        {
            get
            {
                // Moves the limit to the following day, so the 08:00 occurrence on the end date
                // still falls before it.
                return EndDate != Date.MaxValue ? _prescription.EndDate.AddDays(1) : Date.MaxValue;
            }
        }
        private List<CalendarEvent> CreateCalendarEvents()
        {
            // Every event starts at the date CalculateEventStartDate returns, which is at 08:00.
            var calDateTime = new CalDateTime(CalculateEventStartDate());

            var events = new List<CalendarEvent>();
            var frequency = SelectedFrequencyType;
            int interval = Frequency;
            var weekCycles = StopWeekCycles;

            if (frequency == IntakeFrequencyType.Daily && interval == 1 && weekCycles.Count > 0)
            {
                // if there are stopweek cycles, the event is weekly based so it's possible to skip intake
                // This causes some days iCalNet to cause some bugs. One day interval on weekly basis makes
                // the events execute every day
                frequency = IntakeFrequencyType.Weekly;
            }

            // Date.MaxValue means no UNTIL is set on any rule.
            var until = EventEndDate;

            switch (frequency)
            {
                case IntakeFrequencyType.Daily:
                    // A daily schedule is one event repeating every interval days.
                    var recurrencePattern = new RecurrencePattern(FrequencyType.Daily, interval);
                    if (until < Date.MaxValue)
                    {
                        recurrencePattern.Until = new CalDateTime(until);
                    }
                    events.Add(new CalendarEvent
                        {
                            Start = calDateTime,
                            RecurrenceRules = new List<RecurrencePattern>{recurrencePattern}
                        }
                    );
                    break;
                case IntakeFrequencyType.Weekly:
                    var weekDays = SelectedWeekDays;
                    // Without stop weeks, or with an interval above one, a single weekly event is
                    // written. With stop weeks the cycles are summed into one full cycle, and each
                    // on-week gets its own event repeating every full cycle, shifted by its week
                    // offset. Example: cycles (1 on, 1 off) and (2 on, 2 off) give a full cycle of
                    // 6 and events at weeks 0, 2 and 3.
                    if (weekCycles.Count == 0 || interval != 1)
                    {
                        AddWeeklyEvent(events, calDateTime, weekDays, interval);
                    }
                    else
                    {
                        int fullCycle = 0;
                        foreach (var item in weekCycles)
                        {
                            fullCycle += item.WeeksOn + item.WeeksOff;
                        }

                        int eventCounter = 0;
                        foreach (var cycle in weekCycles)
                        {
                            for (int i = 0; i < cycle.WeeksOn; i++)
                            {
                                AddWeeklyEvent(events, calDateTime, weekDays, fullCycle, eventCounter);
                                eventCounter++;
                            }
                            eventCounter += cycle.WeeksOff;
                        }
                    }

                    break;
                case IntakeFrequencyType.Monthly:
                    switch (MonthSelectionType)
                    {
                        case MonthSelectionType.NumberedDay:
                            // The day of the month comes from the prescription's start date, not
                            // from the adjusted event start.
                            int monthDay = _prescription.StartDate.Day;
                            var monthDays = new List<int>();
                            // if monthDay == 31 we need to add 28, 29 and 30
                            if (monthDay > 28) monthDays.Add(28);
                            if (monthDay > 29) monthDays.Add(29);
                            if (monthDay > 30) monthDays.Add(30);
                            monthDays.Add(monthDay);
                            // BySetPosition -1 keeps the last listed day that exists in each
                            // month, e.g. start day 31 gives [28, 29, 30, 31], so February without
                            // a leap day falls on the 28th and April on the 30th.
                            var mRecurrencePattern = new RecurrencePattern(FrequencyType.Monthly, interval)
                            {
                                ByMonthDay = monthDays,
                                BySetPosition = new List<int> {-1},
                            };
                            if (until < Date.MaxValue)
                            {
                                mRecurrencePattern.Until = new CalDateTime(until);
                            }
                            events.Add(new CalendarEvent
                                {
                                    Start = calDateTime,
                                    RecurrenceRules = new List<RecurrencePattern> {mRecurrencePattern}
                                }
                            );
                            break;
                        case MonthSelectionType.WeekDay:
                            // Same week number as WeekNr, so a start on the third Tuesday gives
                            // position 3 with ByDay Tuesday, the third Tuesday of each month.
                            int weekNr = (_prescription.StartDate.Day - 1) / 7 + 1;
                            if (weekNr == 5)
                            {
                                weekNr = -1; // laatste
                            }
                            var mRecurrencePattern2 = new RecurrencePattern(FrequencyType.Monthly, interval)
                            {
                                BySetPosition = new List<int> {weekNr},
                                ByDay = new List<WeekDay>
                                    {new WeekDay(calDateTime.DayOfWeek)}
                            };
                            if (until < Date.MaxValue)
                            {
                                mRecurrencePattern2.Until = new CalDateTime(until);
                            }
                            events.Add(new CalendarEvent
                                {
                                    Start = calDateTime,
                                    RecurrenceRules = new List<RecurrencePattern> {mRecurrencePattern2}
                                }
                            );
                            break;
                    }

                    break;
            }

            return events;
        }

        /// <summary>
        /// Starts at 08:00 on the start date. For weekly schedules with days selected it moves
        /// forward a day at a time to the first selected weekday, at most six steps, e.g. a
        /// Thursday start with only Monday selected moves to the next Monday.
        /// </summary>
        private DateTime CalculateEventStartDate()
        {
            DateTime startDate = ((DateTime) _prescription.StartDate).AddHours(8);
            if (SelectedFrequencyType != IntakeFrequencyType.Weekly)
            {
                return startDate;
            }

            var weekDays = SelectedWeekDays;
            if (weekDays.Count == 0)
            {
                return startDate;
            }

            while (weekDays.All(s => s.DayOfWeek != ((Date) startDate).DayOfWeek()))
            {
                startDate = startDate.AddDays(1);
            }

            return startDate;
        }

        /// <summary>
        /// FirstDayOfWeek is set to the start weekday, so week boundaries for the interval line up
        /// with the start date. weekShift moves the event's first start by whole weeks.
        /// </summary>
        private void AddWeeklyEvent(List<CalendarEvent> events, CalDateTime eventsStartDate, List<WeekDay> daysOfWeek, int frequency, int weekShift = 0)
        {
            var recurrencePattern = new RecurrencePattern(FrequencyType.Weekly, frequency)
            {
                ByDay = daysOfWeek,
                FirstDayOfWeek = _prescription.StartDate.DayOfWeek(),
            };
            if (EventEndDate < Date.MaxValue)
            {
                recurrencePattern.Until = new CalDateTime(EventEndDate);
            }

            events.Add(new CalendarEvent
                    {
                        Start = eventsStartDate.AddDays(weekShift * 7),
                        RecurrenceRules = new List<RecurrencePattern>{recurrencePattern}
                    }
            );
        }

        /// <summary>
        /// Starts true and is not changed by Reload; Save reads it to choose between writing and
        /// deleting the schedule.
        /// </summary>
        public bool HasSchedule { get; set; } = true;

        /// <summary>
        /// Cleared and rebuilt by CalculateFrequencyInfo; the caller edits it directly.
        /// CreateCalendarEvents only uses it for weekly schedules and for daily ones with an
        /// interval of one.
        /// </summary>
        public List<StopWeekCycle> StopWeekCycles = new List<StopWeekCycle>();
    }
}

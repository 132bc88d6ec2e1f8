/*
 * Converts each stored intake into a moment and rebuilds every medicine's dosing schedule as
 * prescriptions. StartMigration clears existing moments, prescriptions and moment doses, creates
 * one moment per intake while filling an intake-to-moment id map, and groups each intake's
 * medicine entries by user product. Each group is split by SplitToComparableSchedules into sets
 * with the same week-repeat pattern, and CreatePrescription feeds each set into a
 * PrescriptionSetupViewModel, using the id map to attach doses to the new moments. The key is
 * written only at the end, so an interrupted run starts over from the cleanup.
 */
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Models;
using SelmeTia.Models.Helpers;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Services;
using SelmeTia.State.App;
using SelmeTia.ViewModels.Schedule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Date = SelmeTia.ViewModels.Schedule.Date;

namespace SelmeTia.Controllers.Migrations
{
    /// <summary>
    /// Instances are created only through Migrate, so each run starts with an empty id map.
    /// </summary>
    public class IntakeToMomentMigrations
    {
        /// <summary>
        /// Any non-null value stored under this key stops the migration from running again.
        /// </summary>
        public const string IntakeToMomentKey = "201902021651211_complex intake schedules";
        /// <summary>
        /// Marks the migration as handled without touching any data.
        /// </summary>
        public static void Skip() => KeyValueStore.SetValue(IntakeToMomentKey, "newer install");

        public static async Task Migrate()
        {
            await new IntakeToMomentMigrations().StartMigration();
        }

        /// <summary>
        /// Maps an intake Id to the Id of the moment created from it; CreatePrescription reads it,
        /// so it must be filled before any prescription is built.
        /// </summary>
        private Dictionary<string, string> IntakeToMomentIds = new Dictionary<string, string>();

        private IntakeToMomentMigrations()
        {

        }

        private async Task StartMigration()
        {
            if (!MigrationHelper.ShouldMigrate(IntakeToMomentKey)) return;

            // Unless we need to migrate
            // first install should not migrate.
            if (Intake.TotalCount == 0)
            {
                // With no intakes there is nothing to convert, but the key is still set so this
                // check is not repeated.
                KeyValueStore.SetValue(IntakeToMomentKey, "not needed");
                return;
            }

            // Remove all existing moments and prescriptions.
            if (Moment.TotalCount + Prescription.TotalCount + MomentDoses.TotalCount > 0)
            {
                // Clears leftovers, such as those from an earlier run that stopped before writing
                // "done", so moments and prescriptions are not duplicated.
                Moment.DeleteAll();
                Prescription.DeleteAll();
                MomentDoses.DeleteAll();
            }

            var allSchedulesToCreate = new List<SchedulesToCreateForUserProduct>();

            // Convert already existing moments.
            var allIntakes = Intake.GetAll();

            var allNewMoments = new List<Moment>();

            foreach (var intake in allIntakes)
            {
                var newMoment = new Moment
                {
                    Name = intake.Name,
                    Icon = intake.IconType,
                    NotificationsEnabled = intake.NotificationsEnabled,
                    IsAskedForAlarms = intake.IsAskedForAlarms
                };
                newMoment.SetTimeOfDay(intake.GetHour(), intake.GetMinute());
                newMoment.Save();
                // The Id is read after Save, and this mapping is what later ties dosages to the
                // right moment.
                IntakeToMomentIds.Add(intake.Id, newMoment.Id);
                allNewMoments.Add(newMoment);
                foreach (var mlo in intake.MedicineList())
                {
                    // Entries for the same medicine from different intakes end up in one group, so
                    // one product can have several planned intakes.
                    var existingForUP = allSchedulesToCreate.FirstOrDefault(s => s.UserProduct.Id == mlo.Medicine.Id);
                    if (existingForUP == null)
                    {
                        existingForUP = new SchedulesToCreateForUserProduct(mlo.Medicine);
                        allSchedulesToCreate.Add(existingForUP);
                    }
                    existingForUP.PlannedIntakes.Add((intake, mlo));
                }
            }

            var comparableSchedules = new List<SchedulesToCreateForUserProduct>();

            foreach (var schedule in allSchedulesToCreate)
            {
                // One product can yield several prescriptions when its intakes follow different
                // week-repeat patterns.
                comparableSchedules.AddRange(schedule.SplitToComparableSchedules());
            }

            foreach (var schedule in comparableSchedules)
            {
                await CreatePrescription(schedule);
            }
            
            DashboardCardFactory.GenerateWhatsNewICalSchedule();

            // Written only after every prescription is created.
            KeyValueStore.SetValue(IntakeToMomentKey, "done");
        }

        private async Task<bool> CreatePrescription(SchedulesToCreateForUserProduct schedule)
        {
            // Every entry in a comparable group shares the repeat interval and weeks, so the first
            // entry speaks for the whole group.
            var firstPlannedIntake = schedule.PlannedIntakes.First().Item2;

            var interval = firstPlannedIntake.WeekRepeatInterval;

            DateTime startDate;

            if (interval <= 0)
            {
                var userProductStartDate = schedule.UserProduct.StartDate;
                // The year check rejects unset values such as DateTime.MinValue, and a start in
                // the future falls back to the date added, or today.
                if (userProductStartDate.Year > 1900 && schedule.UserProduct.StartDate < DateTime.Today)
                    startDate = schedule.UserProduct.StartDate;
                else
                    startDate = schedule.UserProduct.DateAdded ?? DateTime.Today;
            }
            else
            {
                startDate = firstPlannedIntake.WeekRepeatStartMonday;
            }
            var repeatWeeks = firstPlannedIntake.WeekRepeatWeeks;

            var builder = new PrescriptionSetupViewModel(ConstructorType.UserProduct, schedule.UserProduct.Id);
            await builder.Reload();

            builder.SetStartDate((Date)startDate);

            var intakeFrequencyType = SelmeTia.Services.IntakeFrequencyType.Daily;
            if (interval > 0)
            {
                intakeFrequencyType = SelmeTia.Services.IntakeFrequencyType.Weekly;

                builder.SelectFrequencyType(intakeFrequencyType);

                var stopweekCycles = new List<StopWeekCycle>();

                bool first = true;
                // One slot per week of the cycle, set to true for each week listed in
                // WeekRepeatWeeks.
                bool[] weekIsOn = new bool[interval];
                foreach (var week in repeatWeeks)
                {
                    weekIsOn[week] = true;
                }
                var stopWeekcycle = new StopWeekCycle();
                // Runs of on-weeks followed by off-weeks become one StopWeekCycle each; a new
                // cycle starts when an on-week follows an off-week. Example: interval 4 with weeks
                // {0, 2} gives [on, off, on, off], which yields two cycles of 1 on and 1 off.
                foreach (var bo in weekIsOn)
                {
                    if (bo)
                    {
                        if(!first)
                        {
                            stopweekCycles.Add(stopWeekcycle);
                            stopWeekcycle = new StopWeekCycle();
                            first = true;
                        }
                        stopWeekcycle.WeeksOn++;
                    } else
                    {
                        first = false;
                        stopWeekcycle.WeeksOff++;
                    }
                }
                // The cycle still being built is added after the loop ends.
                stopweekCycles.Add(stopWeekcycle);

                builder.SetStopWeek(stopweekCycles);
            }
            else
            {
                foreach (var planIntakes in schedule.PlannedIntakes)
                {
                    var mlo = planIntakes.Item2;
                    // Daily is kept only if every entry covers all 7 days with a constant week;
                    // otherwise the schedule is set up as weekly with chosen days.
                    if (mlo.DayCount() != 7 || !mlo.ConstantWeek())
                    {
                        intakeFrequencyType = SelmeTia.Services.IntakeFrequencyType.Weekly;
                        break;
                    }
                }
                builder.SelectFrequencyType(intakeFrequencyType);
            }

            if(intakeFrequencyType == SelmeTia.Services.IntakeFrequencyType.Weekly) 
            {
                // Loop over all mlo's that use the weekly repeater.
                // Get all chosen days.
                var selectedDays = new bool[7];
                foreach (var planIntakes in schedule.PlannedIntakes)
                {
                    var mlo = planIntakes.Item2;
                    if(mlo.DayCount() > 0)
                    {
                        foreach (var day in mlo.Days())
                        {
                            // Takes the union of days across all entries, so every moment is asked
                            // for a dose on each selected day.
                            selectedDays[(int)day] = true;
                        }
                    }
                }

                // Every one of the 7 days is set explicitly, including the unselected ones.
                for (int a = 0; a < selectedDays.Length; a++)
                {
                    builder.SelectDay((Day)a, selectedDays[a]);
                }

                var dosesPerIntake = new List<(Intake, List<float>)>();
                // A single flag for all intakes: each intake's doses are compared only with that
                // intake's own first dose. Example: morning 1, 1, 1 and evening 2, 2 still count
                // as constant.
                var constantDoses = true;

                foreach (var planIntakes in schedule.PlannedIntakes)
                {
                    var intake = planIntakes.Item1;
                    var mlo = planIntakes.Item2;
                    if (mlo.DayCount() > 0)
                    {
                        var doses = new List<float>();
                        // The value -1 means no dose has been seen yet for this intake.
                        float constantDose = -1;
                        for (int a = 0; a < selectedDays.Length; a++)
                        {
                            if (selectedDays[a])
                            {
                                var dose = mlo.GetAmount((Day)a);
                                // Is the doses different from one another?
                                if (constantDose < 0)
                                {
                                    constantDose = dose;
                                }
                                else if(Math.Abs(constantDose - dose) > 0.001)
                                {
                                    // Doses that differ by no more than 0.001 are treated as
                                    // equal.
                                    constantDoses = false;
                                }
                                doses.Add(dose);
                            }

                        }
                        dosesPerIntake.Add((intake, doses));
                    }

                }

                if (constantDoses)
                {
                    builder.SelectDosesInputType(DosesInputType.Constant);
                    foreach (var intakeDoses in dosesPerIntake)
                    {
                        var intake = intakeDoses.Item1;
                        var doses = intakeDoses.Item2;
                        if (doses.Count > 0)
                        {
                            // In constant mode each moment gets the first dose of its own intake.
                            builder.SetConstantDosages(IntakeToMomentIds[intake.Id], doses[0]);
                        }
                    }
                }
                else
                {
                    builder.SelectDosesInputType(DosesInputType.Variable);
                    foreach (var intakeDoses in dosesPerIntake)
                    {
                        var intake = intakeDoses.Item1;
                        var doses = intakeDoses.Item2;
                        if (doses.Count > 0)
                        {
                            // Variable doses are padded to a full 7-day array before they are
                            // passed on.
                            builder.SetVariableDosages(IntakeToMomentIds[intake.Id], TransformAmountsList(doses, selectedDays));
                        }
                    }
                }
            }
            // Just a constant dose every day.
            else
            {
                // We only need the first day.
                foreach (var planIntakes in schedule.PlannedIntakes)
                {
                    var intake = planIntakes.Item1;
                    var mlo = planIntakes.Item2;
                    if (mlo.DayCount() > 0)
                    {
                        // All days carry the same amount here, so the first day's amount is
                        // enough.
                        var amount = mlo.FirstDayAmount().Amount;
                        builder.SetConstantDosages(IntakeToMomentIds[intake.Id], amount);
                    }
                }
            }

            // StartMigration ignores this result.
            return await builder.Save(null);
        }

        /// <summary>
        /// Inserts 0 at every unselected day, working upward so earlier slots are already in place,
        /// and changes the passed list. Example: days [on, off, on, off, off, off, off] with
        /// amounts [1, 2] gives [1, 0, 2, 0, 0, 0, 0].
        /// </summary>
        private float[] TransformAmountsList(List<float> amounts, bool[] selectedDays)
        {
            for(int a = 0; a < selectedDays.Length; a++)
            {
                if (!selectedDays[a])
                    amounts.Insert(a, 0);
            }
            return amounts.ToArray();
        }

        private class SchedulesToCreateForUserProduct
        {
            public ILocalUserProduct UserProduct;

            public List<(Intake, MedicineListObject)> PlannedIntakes = new List<(Intake, MedicineListObject)>();

            public SchedulesToCreateForUserProduct(ILocalUserProduct userProduct)
            {
                UserProduct = userProduct;
            }

            /// <summary>
            /// Grouping is greedy: each entry joins the first group whose first entry is comparable
            /// to it, or else starts a new group for the same product.
            /// </summary>
            public List<SchedulesToCreateForUserProduct> SplitToComparableSchedules()
            {
                var ret = new List<SchedulesToCreateForUserProduct>();

                foreach (var plannedIntake in PlannedIntakes)
                {
                    bool added = false;

                    foreach (var potentialCreateSchedule in ret)
                    {
                        if (IsComparable(potentialCreateSchedule.PlannedIntakes.First().Item2, plannedIntake.Item2))
                        {
                            potentialCreateSchedule.PlannedIntakes.Add(plannedIntake);
                            added = true;
                            break;
                        }
                    }

                    if(!added)
                    {
                        var newSchedule = new SchedulesToCreateForUserProduct(UserProduct);
                        newSchedule.PlannedIntakes.Add(plannedIntake);
                        ret.Add(newSchedule);
                    }
                }

                return ret;
            }

            private static bool IsComparable(MedicineListObject mlo1, MedicineListObject mlo2)
            {
                if (mlo1.WeekRepeatInterval != mlo2.WeekRepeatInterval)
                    return false;

                // Both intervals are 0 here, so the week lists do not matter.
                if (mlo1.WeekRepeatInterval == 0)
                    return true;

                var weeksMlo1 = mlo1.WeekRepeatWeeks;
                var weeksMlo2 = mlo2.WeekRepeatWeeks;

                if (mlo1.GetCurrentWeekInCyclus() != mlo2.GetCurrentWeekInCyclus())
                {
                    // When the two entries are at different points of the cycle, mlo2's weeks are
                    // shifted onto mlo1's alignment before the comparison.
                    var diff = mlo2.GetCurrentWeekInCyclus() - mlo1.GetCurrentWeekInCyclus();
                    //already checked if interval is the same.
                    var newWeekCycles = new List<int>();
                    foreach (var cycle in weeksMlo2)
                    {
                        // The double modulo keeps the result in 0..interval-1 for negative values.
                        // Example: interval 4, diff 2, week 0 gives ((-2 % 4) + 4) % 4 = 2.
                        var newCycle = ((cycle - diff) % mlo1.WeekRepeatInterval + mlo1.WeekRepeatInterval) % mlo1.WeekRepeatInterval;
                        newWeekCycles.Add(newCycle);
                    }
                    weeksMlo2 = newWeekCycles;
                }

                // Set equality checked in both directions; duplicates and order do not matter.
                var isDifference1 = weeksMlo1.Except(weeksMlo2).Any();
                var isDifference2 = weeksMlo2.Except(weeksMlo1).Any();

                return !isDifference1 && !isDifference2;
            }
        }
    }
}

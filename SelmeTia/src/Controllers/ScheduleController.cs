/*
 * Reads intake schedules from ScheduleService.Instance to answer four questions: which moment on a
 * day is latest, which days make up a block of whole weeks anchored on Monday, which moment comes
 * next after a given time within seven days, and whether any prescription still has intakes ahead.
 * Each method does its own reads and keeps no state between calls.
 */
using SelmeTia.Models.UserDB;
using SelmeTia.ViewModels.Schedule;
using System;
using System.Collections.Generic;
using System.Linq;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Services;

namespace SelmeTia.Controllers
{
    public static class ScheduleController
    {
        public static IntakeHistoryMoment GetLastMomentOnDate(DateTime date)
        {
            var daySchedule = ScheduleService.Instance.GetScheduleDay(date);
            if (daySchedule == null)
                return null;
            
            // Sorting by hour and then by minute puts the latest moment last. A day with no
            // moments also returns null.
            return daySchedule.IntakeHistoryMoments.OrderBy(m => m.Hour).ThenBy(m => m.Minute).LastOrDefault();
        }

        public static List<IntakeHistoryDay> getSchedule(int weeks = 4)
        {
            DateTime fromDate, toDate;
            // Counts days since Monday. DayOfWeek counts Sunday as 0, so Sunday gives -1, which
            // wraps to 6; Wednesday gives 2.
            int dateDifference = (int)DateTime.Today.DayOfWeek - 1;
            if (dateDifference < 0)
                dateDifference += 7;
            
            // A positive weeks value spans forward from this Monday, so 4 gives this Monday
            // through 28 days later. Zero or a negative value ends at this Monday and reaches
            // back, and 0 gives the same date for both ends.
            if (weeks > 0)
            {
                fromDate = DateTime.Today.AddDays(-dateDifference);
                toDate = fromDate.AddDays(weeks * 7);
            }
            else
            {
                toDate = DateTime.Today.AddDays(-dateDifference);
                fromDate = toDate.AddDays(weeks * 7);
            }

            return ScheduleService.Instance.GetScheduleDays(fromDate, toDate).ToList();
        }

        public static IntakeHistoryMoment GetNextMoment(DateTime after)
        {
            IntakeHistoryMoment nextMoment = null;

            var binding = ScheduleService.Instance;
            // Only the seven days starting at the date of after are searched, so a moment further
            // out yields null.
            var startDate = DateTime.SpecifyKind(after.Date, DateTimeKind.Utc);
            var days = binding.GetScheduleDays(startDate, startDate.AddDays(7.0)).ToList();

            if(days.Any())
            {
                days = days.OrderBy(d => d.Date).ToList();
                foreach (var day in days)
                {
                    foreach (var moment in day.IntakeHistoryMoments)
                    {
                        var momentTime = day.Date;
                        momentTime = momentTime.AddHours(moment.Hour);
                        momentTime = momentTime.AddMinutes(moment.Minute);

                        // Moments before after are skipped. Of the rest, the one that
                        // IsEarlierThan ranks first is kept.
                        if (momentTime < after)
                            continue;
                        
                        if (nextMoment == null || moment.IsEarlierThan(nextMoment))
                            nextMoment = moment;
                    }
                }
            }

            return nextMoment;
        }
        
        public static bool CheckCanGenerate()
        {
            bool foundFutureIntakes = false;
            
            var records = SynchedBase<Prescription, PrescriptionTable, PrescriptionTable.Child>.GetAll();
            foreach (var prescription in records)
            {
                if (prescription.HasIntakesAfterDate(DateTime.Now))
                {
                    foundFutureIntakes = true;
                    break;
                }
            }

            return foundFutureIntakes;
        }
    }
}

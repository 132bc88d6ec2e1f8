/*
 * Serves IntakeHistoryDay entries addressed either by Date or by integer index, with GetIndex
 * turning a date into that index; GetScheduleDays fetches a date range and takes a flag to
 * generate new days.
 */
using System;
using System.Collections.Generic;
using SelmeTia.Models.UserDB;
using SelmeTia.Util;
using SelmeTia.ViewModels.Schedule;
using static SelmeTia.Services.DependencyInitializer;

namespace SelmeTia.Services
{
    public interface IScheduleService
    {
        void Reset();
        IntakeHistoryDay GetScheduleDay(Date date);
        IntakeHistoryDay GetScheduleDay(int index);
        IEnumerable<IntakeHistoryDay> GetScheduleDays(Date firstDate, Date lastDate, bool generateNew = false);
        int GetIndex(Date date);

        bool CanGenerateSchedule { get; }
        Date FirstDate { get; }
        Date LastDate { get; }
        int TodaySection { get; }
        IntakeHistoryMoment GetFirstMomentAfter(DateTime dateTime);
    }
}

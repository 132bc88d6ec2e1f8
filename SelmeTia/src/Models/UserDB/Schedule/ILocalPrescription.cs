/*
 * Describes a prescription stored locally: start and end dates, the dosed user product, per-moment
 * dosages and a read-only frequency type with interval, plus queries for one day's moment-dose
 * pairs and display strings.
 */
using Ical.Net;
using SelmeTia.Models.Intakes;
using SelmeTia.ViewModels.Schedule;
using System;
using System.Collections.Generic;

namespace SelmeTia.Models.UserDB.Schedule
{
    public interface ILocalPrescription : IPrescription, ILocalModel<PrescriptionTable.Child>
    {
        Date StartDate { get; set; }
        Date EndDate { get; set; }

        ILocalUserProduct UserProduct { get; set; }

        List<MomentDoses> Dosages { get; set; }

        FrequencyType FrequencyType { get; }
        int Interval { get; }

        bool HasIntakesAfterDate(DateTime date);
        List<(Moment Moment, float Dose)> DosesOnDay(DateTime day);
        string GetScheduleString();
        string GetAmountString();
        void DeleteWithChildren();
        string GetPrescriptionTitle();
    }
}

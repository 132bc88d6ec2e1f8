using System.Collections.Generic;
using SelmeTia.ViewModels.Schedule;

namespace SelmeTia.Models.UserDB.Schedule
{
    /// <summary>
    /// Orders prescriptions that are still running before those that have ended, then by start and end date
    /// </summary>
    public class PrescriptionComparer : IComparer<ILocalPrescription>
    {
        public int Compare(ILocalPrescription x, ILocalPrescription y)
        {
            // An entry counts as ended only when its end date is before today, so one that ends
            // today still sorts with the running ones.
            var xEnded = x.EndDate < Date.Today;
            var yEnded = y.EndDate < Date.Today;
            if (xEnded != yEnded)
                return xEnded ? 1 : -1;

            var byStart = x.StartDate.CompareTo(y.StartDate);
            // When start dates are equal, the earlier end date comes first.
            return byStart != 0 ? byStart : x.EndDate.CompareTo(y.EndDate);
        }
    }
}

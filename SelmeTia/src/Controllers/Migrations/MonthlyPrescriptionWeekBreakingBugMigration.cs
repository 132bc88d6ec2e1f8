using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using System;

namespace SelmeTia.Controllers.Migrations
{
    /// <summary>
    /// Rewrites stored calendars whose rule has BYSETPOS=0, which is not a valid BYSETPOS value in
    /// iCalendar, to BYSETPOS=1.
    /// </summary>
    public static class MonthlyPrescriptionWeekBreakingBugMigration
    {
        const string Key = "MonthlyPrescriptionWeekBreakingBugMigrationForJ";

        public static void Skip() => KeyValueStore.SetValue(Key, "newer install");

        public static void Migrate()
        {
            if (!MigrationHelper.ShouldMigrate(Key)) return;

            var prescriptions = Prescription.GetAll();

            foreach (var pre in prescriptions)
            {
                // Could also have converted using the rrule.Week object: rrule.BySetPosition.First() == old by set pos
                // but that does not result in the same schedule as it is hard to swap months and weeks.
                // At the moment, only months is recognised and a different data structure is needed to extend this functionality.
                // (Rrule is a variable in a library not designed by ourselves btw).
                if (pre._serializedCalendar.Contains("BYSETPOS=0"))
                {
                    // Only changed prescriptions are saved, and a second pass finds nothing to
                    // replace.
                    pre._serializedCalendar = pre._serializedCalendar.Replace("BYSETPOS=0", "BYSETPOS=1");
                    pre.Save();
                }
            }

            // Written only after every prescription has been checked.
            KeyValueStore.SetValue(Key, "done");
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using SelmeTia.Controllers;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Database;
using SelmeTia.Models.Dashboard;
using SelmeTia.Models.Helpers;
using SelmeTia.Models.UserDB;

namespace SelmeTia
{
    /// <summary>
    /// The app's own migrations of the local data, by database version (<see cref="LocalDefaults.DataBaseVersion"/>):
    /// StartMigration runs, in order, those above the version the database has
    /// </summary>
    public static class DatabaseMigrationController
    {
        /// <summary>
        /// Keyed by database version. It must be filled before StartMigration, which empties it
        /// after running.
        /// </summary>
        public static readonly Dictionary<int, Action> Migrations = new Dictionary<int, Action>();

        public static void StartMigration(MigrationUpdate progress)
        {
            var version = LocalDefaults.Instance.DataBaseVersion;
            // Only versions above the stored one, lowest first: stored 3 with keys 2, 4 and 5 runs
            // 4, then 5.
            var pending = Migrations.Where(m => m.Key > version).OrderBy(m => m.Key).ToList();
            for (var i = 0; i < pending.Count; i++)
            {
                pending[i].Value?.Invoke();
                // With no pending migration, progress is never reported.
                progress?.Invoke((i + 1) / (double)pending.Count);
            }
            // DataBaseVersion is not raised here; the caller must store the new version.
            Migrations.Clear();
        }

        /// <summary>
        /// Retention cards made before retention messages also came as notifications have no planned time: the
        /// card's time becomes the message's, so the message is not planned a second time and its notification is set
        /// </summary>
        public static void MigrateEventsForIntakeNotificationRetentionMessages()
        {
            foreach (var card in DashboardController.Instance.CardsWhere(c => c.CardType == DashboardCardType.Retention))
            {
                // Cards whose ObjectGuid is not a retention key are skipped, and a planned time
                // already stored is kept.
                if (Enum.TryParse<DashboardRetentionCardObjectId>(card.ObjectGuid, out var key) && !Retention.IsPlanned(key))
                    Retention.SetPlannedTime(key, card.ShowAt ?? card.Timestamp);
            }
            // Replans the other alarms so the retention notifications use the planned times just
            // set.
            NotificationController.Reschedule(ScheduleType.Other);
        }
    }
}

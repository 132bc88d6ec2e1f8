/*
 * Runs a one-time cleanup of retention dashboard cards and history events, tied to a key in
 * KeyValueStore. Skip stores "newer install" under that key. Migrate returns at once when
 * MigrationHelper.ShouldMigrate declines the key, and it writes "done" only after every step has
 * run, so a step that throws leaves the key unmarked.
 */
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Models.UserDB;
using System;
using System.Linq;
using SelmeTia.Models.Dashboard;
using SelmeTia.Models.Helpers;

namespace SelmeTia.Controllers.Migrations
{
    public class CleaningForWelcomeFlow2019
    {
        private static string MigrationKey = "20192309_new_welcome_flow";
        public static void Skip()
        {
            KeyValueStore.SetValue(MigrationKey, "newer install");
        }

        public static void Migrate()
        {

            if (!MigrationHelper.ShouldMigrate(MigrationKey))
                return;
            
            #region retentie

            // Every existing retention card is taken off the dashboard. When its Id parses as a
            // DashboardRetentionCardObjectId, that card's planned time is cleared as well.
            foreach (var card in DashboardCard.Where(c => c.CardType == DashboardCardType.Retention))
            {
                card?.RemoveFromDashboard();
                if(Enum.TryParse(card.Id, out DashboardRetentionCardObjectId retentionObject))
                    Retention.RemovePlannedTime(retentionObject);
            }
            
            // The show date is the retention start date plus each message's day, hour and minute
            // delays, for example start plus 2 days, 3 hours and 15 minutes. Only messages whose
            // date is still ahead get a new card.
            var toCreateMessages =
                from retentionMessage in Retention.InstallMessages
                let showDate = Retention.RetentionStartDate.AddDays(retentionMessage.DaysDelay).AddHours(retentionMessage.HoursDelay).AddMinutes(retentionMessage.MinutesDelay)
                where showDate > DateTime.Now select retentionMessage;
            
            
            foreach (var message in toCreateMessages)
                DashboardCardFactory.GenerateRetentionMessage(message, null);
            #endregion
            #region history
            // These events fire only when matching history already exists: any history day for the
            // first, and any product entry marked taken for the second.
            if (IntakeHistoryDay.TotalCount > 0)
            {
                SelmeTiaEvent.TriggerEvent("FirstHistoryCreated");
            }
            
            if (IntakeHistoryProduct.Where(m => m.Taken == true).Count > 0)
            {
                SelmeTiaEvent.TriggerEvent("MedicineTaken");
            }
            #endregion
            
            KeyValueStore.SetValue(MigrationKey, "done");
        }
    }
}

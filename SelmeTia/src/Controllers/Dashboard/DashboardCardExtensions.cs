using System;
using SelmeTia.Models;
using SelmeTia.Models.Dashboard;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Controllers.Dashboard
{
    /// <summary>
    /// This class is an extension of <see cref="DashboardCard"/>.
    /// It adds the methods which should be in the <see cref="DashboardCard"/> but can't
    /// since the dashboard cards need to be syncable
    ///  and it is no option to change
    /// the database structure. When the structure can be changed, 
    /// it would be better to put all methods in the <see cref="DashboardCard"/>.
    /// </summary>
    public static class DashboardCardExtensions
    {
        /// <summary>
        /// Age counts from ShowAt when set, otherwise from Timestamp, in local time. Exactly 24
        /// hours is not yet older.
        /// </summary>
        public static bool IsOlderThan24H(this DashboardCard card) => 
            (DateTime.Now.Subtract(card.ShowAt ?? card.Timestamp) > TimeSpan.FromDays(1));

        public static bool IsFromYesterday(this DashboardCard card) => (card.ShowAt ?? card.Timestamp)
            .IsYesterday();

        /// <summary>
        /// Check if an intake is filled in.
        /// Only intake cards can be filled in.
        /// </summary>
        public static bool IsCompletelyFilledIn(this DashboardCard card)
        {
            // Callers must check the card type first, because any other type throws.
            if (card.CardType != DashboardCardType.Intake)
                throw new ArgumentException("Only intake cards can be filled in");

            var history = IntakeHistoryMoment.Get(card.ObjectGuid);

            // An intake with no history moment counts as completely filled in.
            return history == null || history.AllMedicineFilledIn;
        }
    }
}

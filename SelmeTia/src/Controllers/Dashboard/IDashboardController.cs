using System;
using System.Collections.Generic;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Controllers.Dashboard
{
    public interface IDashboardController
    {
        void AddCard(DashboardCard card);

        /// <summary>
        /// Also posts a removal for a card that is not visible.
        /// </summary>
        void DeleteCard(DashboardCard card);

        void UpdateCard(DashboardCard card);

        List<DashboardCard> CardsWhere(Func<DashboardCard, bool> predicate);

        /// <summary>
        /// Removes the intake cards that need no more input, then runs <paramref name="then"/> on the dashboard thread
        /// </summary>
        void ClearIntakeCards(Action then);

        /// <summary>
        /// Removes the intake cards of a day after a short delay, then runs <paramref name="then"/> on the dashboard thread
        /// </summary>
        void DeleteIntakeCardsForDay(IntakeHistoryDay day, Action then);

        /// <summary>
        /// Cancels a pending <see cref="DeleteIntakeCardsForDay"/>, then runs <paramref name="then"/> on the dashboard thread
        /// </summary>
        void CancelDeleteIntakeCardsForDay(string historyDayId, Action then);

        /// <summary>
        /// Actions run one after another in the order they were queued. A failing action is logged
        /// and does not stop the ones after it.
        /// </summary>
        void ExecuteOnDashboardThread(Action action);

        /// <summary>
        /// Refreshes the taken state and buttons of the intake cards of the moment.
        /// </summary>
        void UpdateIntakeCardOnTakenChanged(IntakeHistoryMoment moment);
    }
}

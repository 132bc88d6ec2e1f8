/*
 * Stores dashboard cards through SynchedBase and reports changes by adding CallbackMessages to a
 * BlockingCollection that consumers can take from. A card counts as visible once its ShowAt, or
 * else its Timestamp, lies in the past. Cards and RequestNextPage hand out the visible cards
 * newest first, in pages tracked by _loadedCount. ExecuteOnDashboardThread chains actions onto one
 * task so they run one after another in call order; page requests, intake card cleanup and the
 * delayed per-day deletions all go through it. _lock guards _loadedCount, that chain and the map
 * of pending per-day deletions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelmeTia.DI;
using SelmeTia.Models.Dashboard;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Controllers.Dashboard
{
    /// <summary>
    /// Keeps the cards of the dashboard: saves and deletes them, and tells the view
    /// through <see cref="CallbackMessageQueue"/> which cards were added, removed or updated.
    /// </summary>
    public class DashboardController : IDashboardController
    {
        public enum CallbackMessageType
        {
            CardAdded,
            CardRemoved,
            CardUpdated,
            CardListUpdated
        }

        public class CallbackMessage
        {
            public CallbackMessageType Type { get; set; }
            public List<DashboardCard> Cards { get; set; }

            public CallbackMessage(CallbackMessageType type, List<DashboardCard> cards)
            {
                Type = type;
                Cards = cards;
            }
        }

        /// <summary>
        /// With _loadedCount starting at PageSize, the Cards property covers the first 10 cards
        /// before any page is requested.
        /// </summary>
        private const int PageSize = 10;
        /// <summary>
        /// This 3 second wait is the window in which CancelDeleteIntakeCardsForDay can still stop a
        /// deletion.
        /// </summary>
        private const int DeleteIntakeCardsDelayMilliseconds = 3000;

        /// <summary>
        /// The cast throws if the container resolves IDashboardController to another
        /// implementation.
        /// </summary>
        public static DashboardController Instance => (DashboardController)Container.Resolve<IDashboardController>();

        public BlockingCollection<CallbackMessage> CallbackMessageQueue { get; } = new BlockingCollection<CallbackMessage>();

        public bool IsFetchingNewPage { get; private set; }

        private readonly object _lock = new object();
        private Task _dashboardThread = Task.CompletedTask;
        private readonly Dictionary<string, CancellationTokenSource> _pendingDayDeletions = new Dictionary<string, CancellationTokenSource>();
        private int _loadedCount = PageSize;

        /// <summary>
        /// The cards shown now, newest first, as many as the pages requested so far
        /// </summary>
        public List<DashboardCard> Cards
        {
            get
            {
                lock (_lock)
                {
                    return VisibleCards().Take(_loadedCount).ToList();
                }
            }
        }

        /// <summary>
        /// ShowAt takes precedence over Timestamp, and both are compared in UTC. A card dated in
        /// the future is stored but counts as invisible until that moment.
        /// </summary>
        private static bool IsVisible(DashboardCard card) => (card.ShowAt ?? card.Timestamp).ToUniversalTime() <= DateTime.UtcNow;

        private static IEnumerable<DashboardCard> VisibleCards()
        {
            // Reads every stored card on each call, then filters out the invisible ones and sorts
            // newest first.
            return SynchedBase<DashboardCard, DashboardCardTable, DashboardCardTable.Child>.GetAll()
                .Where(IsVisible)
                .OrderByDescending(c => (c.ShowAt ?? c.Timestamp).ToUniversalTime());
        }

        private void Post(CallbackMessageType type, params DashboardCard[] cards)
        {
            CallbackMessageQueue.Add(new CallbackMessage(type, cards.ToList()));
        }

        public void RequestNextPage()
        {
            // The flag is set before the work is queued and cleared on the chain after the page is
            // posted. E.g. with _loadedCount at 10, the page is cards 11 to 20, and the count
            // becomes 20.
            IsFetchingNewPage = true;
            ExecuteOnDashboardThread(() =>
            {
                List<DashboardCard> page;
                lock (_lock)
                {
                    page = VisibleCards().Skip(_loadedCount).Take(PageSize).ToList();
                    _loadedCount += PageSize;
                }
                Post(CallbackMessageType.CardListUpdated, page.ToArray());
                IsFetchingNewPage = false;
            });
        }

        public void AddCard(DashboardCard card)
        {
            // Saves first and posts only when the card is visible, so a card with a future ShowAt
            // is stored silently.
            card.Save();
            if (IsVisible(card))
                Post(CallbackMessageType.CardAdded, card);
        }

        public void DeleteCard(DashboardCard card)
        {
            card.Delete();
            // Removal is posted whether or not the card was visible.
            Post(CallbackMessageType.CardRemoved, card);
        }

        public void UpdateCard(DashboardCard card)
        {
            card.Save();
            if (IsVisible(card))
                Post(CallbackMessageType.CardUpdated, card);
        }

        /// <summary>
        /// Deletes every card the dashboard shows now; the view has already removed them itself
        /// </summary>
        public void DeleteAllVisibleCards()
        {
            // The visible cards are collected into a list before any delete runs, and no messages
            // are posted.
            foreach (var card in VisibleCards().ToList())
                card.Delete();
        }

        /// <summary>
        /// Not limited to visible cards, so future cards also match. Runs on the caller's thread,
        /// not on the chain.
        /// </summary>
        public List<DashboardCard> CardsWhere(Func<DashboardCard, bool> predicate)
        {
            return SynchedBase<DashboardCard, DashboardCardTable, DashboardCardTable.Child>.GetAll().Where(predicate).ToList();
        }

        public void ExecuteOnDashboardThread(Action action)
        {
            lock (_lock)
            {
                // Each action continues after the previous one ends, whatever the outcome of that
                // one. An exception is logged and swallowed, so one failing action does not stop
                // the ones after it.
                _dashboardThread = _dashboardThread.ContinueWith(t =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Logger.Log(e);
                    }
                }, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Deletes intake cards that are older than 24 hours or whose day is fully filled in, then
        /// calls then on the chain after the deletes.
        /// </summary>
        public void ClearIntakeCards(Action then)
        {
            ExecuteOnDashboardThread(() =>
            {
                var intakeCards = CardsWhere(c => c.CardType == DashboardCardType.Intake);
                foreach (var card in intakeCards.Where(c => c.IsOlderThan24H() || IsOfFilledInDay(c)))
                    DeleteCard(card);
                then?.Invoke();
            });
        }

        private static bool IsOfFilledInDay(DashboardCard card)
        {
            // A card whose moment no longer exists counts as filled in, so it is deleted too.
            var moment = SynchedBase<IntakeHistoryMoment, IntakeHistoryMomentTable, IntakeHistoryMomentTable.Child>.Get(card.ObjectGuid);
            return moment == null || IntakeHistoryDay.AllMedicineOfDayFilledIn(moment.HistoryDayId);
        }

        public void DeleteIntakeCardsForDay(IntakeHistoryDay day, Action then)
        {
            // A new request for the same day cancels the pending one and restarts the wait. E.g.
            // calls at 0 s and 2 s lead to a single deletion at about 5 s.
            var cancellation = new CancellationTokenSource();
            lock (_lock)
            {
                if (_pendingDayDeletions.TryGetValue(day.Id, out var pending))
                    pending.Cancel();
                _pendingDayDeletions[day.Id] = cancellation;
            }

            Task.Delay(DeleteIntakeCardsDelayMilliseconds, cancellation.Token).ContinueWith(t =>
            {
                // A cancelled wait ends here, without deleting anything or calling then.
                if (t.IsCanceled)
                    return;
                ExecuteOnDashboardThread(() =>
                {
                    lock (_lock)
                    {
                        // Checked again under the lock, because a cancel can arrive between the
                        // end of the wait and the moment this action runs on the chain.
                        if (cancellation.IsCancellationRequested)
                            return;
                        _pendingDayDeletions.Remove(day.Id);
                    }
                    // Each intake card is matched by loading its moment and comparing that
                    // moment's HistoryDayId with the day.
                    var dayCards = CardsWhere(c => c.CardType == DashboardCardType.Intake
                        && SynchedBase<IntakeHistoryMoment, IntakeHistoryMomentTable, IntakeHistoryMomentTable.Child>.Get(c.ObjectGuid)?.HistoryDayId == day.Id);
                    foreach (var card in dayCards)
                        DeleteCard(card);
                    then?.Invoke();
                });
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Cancels and forgets a pending deletion if one exists. then is still queued on the chain
        /// either way, so it runs after any work already queued.
        /// </summary>
        public void CancelDeleteIntakeCardsForDay(string historyDayId, Action then)
        {
            lock (_lock)
            {
                if (_pendingDayDeletions.TryGetValue(historyDayId, out var pending))
                {
                    pending.Cancel();
                    _pendingDayDeletions.Remove(historyDayId);
                }
            }
            ExecuteOnDashboardThread(then);
        }

        /// <summary>
        /// Shows the new taken state of the medicines on the intake cards of the moment;
        /// the buttons hide once every medicine is filled in.
        /// </summary>
        public void UpdateIntakeCardOnTakenChanged(IntakeHistoryMoment moment)
        {
            foreach (var card in CardsWhere(c => c.CardType == DashboardCardType.Intake && c.ObjectGuid == moment.Id))
            {
                var medicines = card.Content.Where(c => c.ContentType == DashboardCardContentType.Medicine && c.Medicine != null).Select(c => c.Medicine).ToList();
                // GetAwaiter().GetResult() waits synchronously on the calling thread for each
                // medicine's state to load.
                foreach (var medicine in medicines)
                    medicine.LoadTakenStateAsync().GetAwaiter().GetResult();

                // Buttons hide once every medicine is Taken or NotTaken. A card with no medicine
                // parts also hides its buttons, since All is true for an empty list.
                card.ButtonsHidden = medicines.All(m => m.TakenState == DashboardCardContentMedicine.MedicineTakenState.Taken
                    || m.TakenState == DashboardCardContentMedicine.MedicineTakenState.NotTaken);
                // The update is posted only if the card is visible.
                UpdateCard(card);
            }
        }
    }
}

/*
 * Builds the header for a dashboard card: a state label, a time, a timestamp and counts of taken
 * and not-taken medicines. GetStateAsync loads each medicine's taken state on a background task
 * and counts the results. It stores a new TakenState through the CurrentTakenState setter, which
 * moves the prior value into PreviousTakenState, then picks the label and calls the completion
 * handler. CompletedAnimation clears PreviousTakenState, so the pair holds a before/after snapshot
 * until the caller acknowledges it. Time and Timestamp read the card again on every call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelmeTia.Models.Dashboard;

namespace SelmeTia.Models.UserDB.Dashboard
{
    public class ActionableIntakeHeader
    {
        public TakenState PreviousTakenState;
        private TakenState _currentTakenState;
        private string _state;
        public string BackgroundImage;
        private DashboardCard Card;

        public ActionableIntakeHeader(DashboardCard card)
        {
            Card = card;
        }

        public void CompletedAnimation()
        {
            PreviousTakenState = null;
        }

        public TakenState CurrentTakenState
        {
            get => _currentTakenState;
            // Shifts the old value into PreviousTakenState before storing the new one, so two sets
            // without CompletedAnimation in between lose the older snapshot.
            set
            {
                PreviousTakenState = _currentTakenState;
                _currentTakenState = value;
            }
        }
        public string State
        {
            get
            {
                // With no stored label, this falls back to the intake-moment label, so
                // non-medicine cards, which GetStateAsync skips, still show one.
                if (_state.IsNullOrEmpty())
                    return DashboardResources.IntakeMomentCaps;

                return _state;
            }
            set { _state = value; }
        }

        /// <summary>
        /// Negative seconds means the card time lies ahead of now, and then GetLocalisedTimestamp
        /// is used. For example, a card at 18:00 read at 17:00 gives -3600. A card time at or
        /// before now uses the day form.
        /// </summary>
        public string Timestamp => (DateTime.Now - Card.Timestamp.ToLocalTime()).TotalSeconds < 0
            ? Card.GetLocalisedTimestamp()
            : Card.GetLocalisedTimestampDay();

        public string Time
        {
            get
            {
                // For medicine cards, the intake history moment found by the card's ObjectGuid
                // supplies the time. If no moment is found, or the card is of another type, the
                // card's own timestamp in local time is used.
                switch (Card.CardType)
                {
                    case DashboardCardType.Medicine:
                        var intakeHistoryMoment =
                            SynchedBase<IntakeHistoryMoment, IntakeHistoryMomentTable, IntakeHistoryMomentTable.Child>.Get(Card.ObjectGuid);
                        if (intakeHistoryMoment != null)
                        {
                            return intakeHistoryMoment.Date.ToString(TimeResources.TimeFormat);
                        }

                        break;
                }

                return Card.Timestamp.ToLocalTime().ToString(TimeResources.TimeFormat);
            }
        }

        public async Task GetStateAsync(DashboardCard card, Action completionHandler)
        {
            // On this early return, CurrentTakenState, State and the handler are all left
            // untouched, so completionHandler is not invoked for non-medicine cards.
            if (card.CardType != DashboardCardType.Medicine)
                return;

            var totalMedicine = 0;
            var numTaken = 0;
            var numNotTaken = 0;

            // StartNew with an async lambda returns a Task<Task>. The double await waits for the
            // inner work as well, so the three counts are filled before they are read below.
            await await Task.Factory.StartNew(async () =>
                {
                    foreach (var content in card.Content)
                    {
                        if (content.ContentType == DashboardCardContentType.Medicine)
                            await content.Medicine.LoadTakenStateAsync().ConfigureAwait(false);
                    }

                    // Only medicines with a known state count toward the total, so Unknown items
                    // can't block the all or none result.
                    totalMedicine = card.Content.Count(c => c.ContentType == DashboardCardContentType.Medicine && c.Medicine.TakenState != DashboardCardContentMedicine.MedicineTakenState.Unknown);
                    numTaken =
                        card.Content.Count(c =>
                            c.ContentType == DashboardCardContentType.Medicine &&
                            c.Medicine.TakenState == DashboardCardContentMedicine.MedicineTakenState.Taken);
                    numNotTaken =
                        card.Content.Count(c =>
                            c.ContentType == DashboardCardContentType.Medicine &&
                            c.Medicine.TakenState == DashboardCardContentMedicine.MedicineTakenState.NotTaken);
                },
                TaskCreationOptions.PreferFairness);

            CurrentTakenState = new TakenState { TakenCount = numTaken, NotTakenCount = numNotTaken, TotalTakenStates = totalMedicine };

            // With three known medicines: all three taken gives all, and all three not taken gives
            // none. One taken gives some. No taken and two not taken falls through to the
            // intake-moment label. A total of 0 makes both all and none false.
            var all = totalMedicine > 0 && numTaken >= totalMedicine;
            var none = totalMedicine > 0 && numNotTaken >= totalMedicine;
            var some = numTaken > 0;

            State = all ? DashboardResources.AllTakenCaps : none ? DashboardResources.NoneTakenCaps : some ? DashboardResources.SomeTakenCaps : DashboardResources.IntakeMomentCaps;

            // Runs only after CurrentTakenState and State have both been updated.
            completionHandler?.Invoke();
        }

        public class TakenState
        {
            public int TotalTakenStates;
            public int TakenCount;
            public int NotTakenCount;
        }
    }
}

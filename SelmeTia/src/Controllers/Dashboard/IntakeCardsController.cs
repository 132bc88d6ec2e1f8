/*
 * Maintains the dashboard's per-moment intake cards and a single daily status card, which says
 * whether all of today's medicine has been filled in. All card adds and deletes go through the
 * dashboard controller; the repositories and SynchedBase queries are only used to find cards and
 * moments. GenerateIntakeHistoryCard builds one card per unfinished history moment.
 * UpdateCardsOnIntake reacts to a changed moment by deleting a finished day's intake cards or
 * cancelling that deletion, and then rebuilds the status card. CleanOldIntakeCards and
 * RemoveOldIntakeOfNewMoment prune stale intake cards, matched through their HistoryMoment rows.
 * GenerateAllFilledInStatusCard runs on the dashboard thread and replaces the status card only
 * when its title or body text changes.
 */
using SelmeTia.Api;
using SelmeTia.Models;
using SelmeTia.Models.Dashboard;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Services;
using SelmeTia.Util;
using SelmeTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace SelmeTia.Controllers.Dashboard
{
    public class IntakeCardsController
    {
        #region Variables
        /// <summary>
        /// Every card change made by this class goes through this controller; the card repository
        /// below is only queried.
        /// </summary>
        private IDashboardController _dashboardController;
        private IDatabaseService<Moment, MomentTable, MomentTable.Child> _momentRepo;
        private IDatabaseService<DashboardCard, DashboardCardTable, DashboardCardTable.Child> _cardRepo;
        private IDatabaseService<IntakeHistoryMoment, IntakeHistoryMomentTable, IntakeHistoryMomentTable.Child> _historyMomentRepo;
        #endregion Variables

        #region Constructors
        /// <summary>
        /// Wires the shared DashboardController instance together with the static SynchedBase
        /// repositories.
        /// </summary>
        public static IntakeCardsController Create()
        {
            return new IntakeCardsController(DashboardController.Instance);
        }

        /// <summary>
        /// Takes the repositories from SynchedBase's static Repo properties, so instances built
        /// this way all use the same stores.
        /// </summary>
        public IntakeCardsController(IDashboardController dashboardController)
        {
            _dashboardController = dashboardController;

            _momentRepo = SynchedBase<Moment, MomentTable, MomentTable.Child>.Repo;
            _cardRepo = SynchedBase<DashboardCard, DashboardCardTable, DashboardCardTable.Child>.Repo;
            _historyMomentRepo = SynchedBase<IntakeHistoryMoment, IntakeHistoryMomentTable, IntakeHistoryMomentTable.Child>.Repo;
        }

        // used for testing purposes
        public IntakeCardsController(IDashboardController dashboardController, IDatabaseService<Moment, MomentTable, MomentTable.Child> momentRepo,
            IDatabaseService<DashboardCard, DashboardCardTable, DashboardCardTable.Child> cardRepo, IDatabaseService<IntakeHistoryMoment, IntakeHistoryMomentTable, IntakeHistoryMomentTable.Child> historyMomentRepo)
        {
            // Lets the caller supply each repository, so the queries can be served without the
            // shared SynchedBase stores.
            _dashboardController = dashboardController;
            _momentRepo = momentRepo;
            _cardRepo = cardRepo;
            _historyMomentRepo = historyMomentRepo;
        }
        #endregion Constructors

        #region Card Updating
        /// <summary>
        /// Either adds a status card or removes an existing one based on whether all medicine is filled in or not
        /// </summary>
        public void CheckAllFilledInStatusCard()
        {
            // Passes the status-card rebuild to ClearIntakeCards as a callback; when today has no
            // IntakeHistoryDay, the callback returns without touching the status card.
            _dashboardController.ClearIntakeCards(new Action(() =>
            {
                IntakeHistoryDay day = IntakeHistoryDay.GetHistoryDayForToday();

                if (day == null)
                {
                    return;
                }

                // Uses the day's own flags. UpdateCardsOnIntake instead forces both flags to false
                // when the changed moment is not filled in.
                GenerateAllFilledInStatusCard(day, day.AllMedicineFilledIn, day.AllMedicineTaken);
            }));
        }

        /// <summary>
        /// Delete old intake cards based on moments, removes duplicates
        /// </summary>
        public Task CleanOldIntakeCards()
        {
            // Runs on a thread-pool thread, so the DeleteCard calls happen off the caller's
            // thread; the returned Task completes once every moment id has been processed.
            return Task.Run(() =>
            {
                // find intake cards with moment ids
                List<string> ids = _momentRepo.GetAllIDs().ToList();

                // delete cards from past
                foreach (string id in ids)
                {
                    // Finds intake cards whose ObjectGuid is a HistoryMoment of this moment with a
                    // Timestamp more than 15 minutes in the past. The card type is concatenated
                    // into the SQL, while the id and the cutoff are bound parameters.
                    List<DashboardCard> cards = _cardRepo.Query(
                    "select * from DashboardCard where CardType = '"
                        + DashboardCardType.Intake.ToString()
                        + "' and ObjectGuid in (select id from HistoryMoment where MomentId = ? and Timestamp < ?)",
                        id, DateTime.UtcNow.AddMinutes(-15).SecondsSince1970()); // 15 minutes before current time

                    if (cards.Count == 0)
                    {
                        continue;
                    }

                    // Orders the cards by ShowAt, falling back to Timestamp, so the last entry is
                    // the one shown most recently.
                    cards.Sort((DashboardCard c1, DashboardCard c2) => (c1.ShowAt ?? c1.Timestamp).CompareTo(c2.ShowAt ?? c2.Timestamp));

                    DashboardCard last = cards.Last();

                    // Because && binds tighter than ||, this reads: older than 24 hours, or both
                    // from yesterday and completely filled in.
                    bool deleteLastCard = last.IsOlderThan24H() || (last.IsFromYesterday()) && last.IsCompletelyFilledIn();

                    // remove last card if it doesn't need to stay
                    if (cards.Count == 1 && !deleteLastCard)
                    {
                        continue;
                    }

                    // When deleteLastCard is true the whole list is deleted; otherwise all but the
                    // newest card. For example, with three cards and the last one kept,
                    // GetRange(0, 2) deletes the first two. A lone card that should stay was
                    // already skipped above.
                    int amMinusOne = deleteLastCard ? 0 : 1;
                    foreach (DashboardCard card in cards.GetRange(0, cards.Count - amMinusOne))
                    {
                        _dashboardController.DeleteCard(card);
                    }
                }
            });
        }

        /// <summary>
        /// Remove all intake cards of a history moment older than the current date
        /// </summary>
        /// <param name="historyMomentId">The id of the history moment which created a new card and therefore deletes old ones</param>
        public void RemoveOldIntakeOfNewMoment(string historyMomentId)
        {
            // The result is dereferenced below without a null check, so historyMomentId must name
            // a stored history moment.
            IntakeHistoryMoment newMoment = SynchedBase<IntakeHistoryMoment, IntakeHistoryMomentTable, IntakeHistoryMomentTable.Child>.Get(historyMomentId);
            // This is local midnight today in seconds since 1970, so only history moments
            // timestamped before today match the query.
            double today = ViewModels.Schedule.Date.Today.ToDateTime().SecondsSince1970();
            foreach (DashboardCard card in SynchedBase<DashboardCard, DashboardCardTable, DashboardCardTable.Child>.Query(
                    "select * from DashboardCard where CardType = '"
                    + DashboardCardType.Intake.ToString()
                    + "' and ObjectGuid in (select id from HistoryMoment where MomentId = ? and Timestamp < ?)",
                    newMoment.MomentId, today).ToList().Where(delegate (DashboardCard card)
                        {
                            // Filters a second time on the card's own Timestamp, so a card linked
                            // to an earlier history moment but stamped today is kept.
                            return !card.Timestamp.IsToday();
                        })
                    )
            {
                _dashboardController.DeleteCard(card);
            }
        }

        /// <summary>
        /// Update and either delete or generate cards based on updated IntakeHistoryMoment
        /// </summary>
        /// <param name="moment">The Intake History Moment to update cards based on</param>
        public void UpdateCardsOnIntake(IntakeHistoryMoment moment)
        {
            string historyDayId = moment.HistoryDayId;
            // The moment's own intake card is updated first; the day-level cards are adjusted
            // afterwards.
            _dashboardController.UpdateIntakeCardOnTakenChanged(moment);

            IntakeHistoryDay day = SynchedBase<IntakeHistoryDay, IntakeHistoryDayTable, IntakeHistoryDayTable.Child>.Get(historyDayId);
            // Without a stored day the status card is left alone, although the intake card update
            // above has already been applied.
            if (day == null)
            {
                return;
            }

            if (moment.AllMedicineFilledIn)
            {
                // One filled-in moment is not enough: every moment of the day must be filled in
                // before the day's intake cards are deleted and the status card is rebuilt in the
                // callback.
                if (IntakeHistoryDay.AllMedicineOfDayFilledIn(historyDayId))
                {
                    _dashboardController.DeleteIntakeCardsForDay(day, new Action(() =>
                    {
                        GenerateAllFilledInStatusCard(day, day.AllMedicineFilledIn, day.AllMedicineTaken);
                    }));
                }
            }
            else
            {
                // Cancels any pending deletion of the day's cards and builds the status card as
                // not filled in, whatever the day's stored flags say.
                _dashboardController.CancelDeleteIntakeCardsForDay(historyDayId, new Action(() =>
                {
                    GenerateAllFilledInStatusCard(day, false, false);
                }));
            }
        }

        /// <summary>
        /// Generates cards on seeing a new or updated history moment
        /// </summary>
        /// <param name="historyMoment">The history moment that is used to generate the cards</param>
        public void GenerateIntakeHistoryCard(IntakeHistoryMoment historyMoment)
        {
            // A filled-in moment never gets an intake card.
            if (historyMoment.AllMedicineFilledIn)
            {
                return;
            }

            //delete all cards with same intake moment Id, only keep newest 1
            List<DashboardCard> oldCards = _dashboardController.CardsWhere(c => c.CardType == DashboardCardType.Intake && c.ObjectGuid == historyMoment.Id);
            // Deletes from the end until one card remains. That survivor is replaced only if its
            // ShowAt lies in the future; otherwise it stays and no new card is built. A missing
            // ShowAt becomes DateTime.MinValue, which is never in the future, so such a card is
            // kept.
            if (oldCards.Count > 0)
            {
                while (oldCards.Count > 1)
                {
                    _dashboardController.DeleteCard(oldCards.Last());
                    oldCards.Remove(oldCards.Last());
                }
                DashboardCard card = oldCards[0];
                if ((card.ShowAt ?? default).ToUniversalTime() > DateTime.UtcNow)
                {
                    _dashboardController.DeleteCard(card);
                }
                else
                {
                    return;
                }
            }

            // Loads the day so its Date can be combined with the moment's Hour and Minute.
            historyMoment.LoadIntakeHistoryDay();

            // For example, Hour 8 and Minute 30 give 08:30 local time on the day's date.
            DateTime timeOfMoment = DateTime.SpecifyKind(historyMoment.IntakeHistoryDay.Date.Date.AddHours(historyMoment.Hour).AddMinutes(historyMoment.Minute), DateTimeKind.Local);

            // only generate this card if the moment was yesterday at the latest
            if (timeOfMoment < DateTime.Now.AddDays(-1))
            {
                return;
            }

            // The card is stamped at the moment's time and shown from 15 minutes earlier. Its
            // ObjectGuid links it to the history moment, which both the cleanup queries and the
            // button paths rely on.
            DashboardCard dashboardCard = DashboardCardFactory.NewCard(
                DashboardCardType.Intake,
                historyMoment.Name,
                AppResources.MedicationAlarm,
                timeOfMoment,
                60);
            dashboardCard.ShowAt = dashboardCard.Timestamp.AddMinutes(-15);
            dashboardCard.ObjectGuid = historyMoment.Id;

            dashboardCard.Add(DashboardCardFactory.NewHeaderContent());

            dashboardCard.Icon = historyMoment.Icon.ToString();

            historyMoment.LoadIntakeHistoryMedicines();

            List<DashboardCardContent> medicineContents = new List<DashboardCardContent>();
            foreach (IntakeHistoryProduct medicineDose in historyMoment.IntakeHistoryMedicines)
            {
                medicineContents.Add(DashboardCardFactory.NewMedicineContent(medicineDose));
            }
            // Medicine rows are sorted by medicine title, so their order on the card does not
            // depend on load order.
            dashboardCard.AddRange(medicineContents.OrderBy<DashboardCardContent, string>(delegate (DashboardCardContent m) { return m.Medicine.Title; }));

            // Both buttons carry the history moment id in their path, so each one acts on the
            // whole moment: skip marks everything as not taken, and take marks everything as
            // taken.
            dashboardCard.Buttons.Add(new DashboardCardButton(DashboardResources.IntakeCardSkipButtonTitle, AppUri.EnumToPath(PathOptions.SetAllNotTakenOfHistoryMoment) + "/" + dashboardCard.ObjectGuid));
            dashboardCard.Buttons.Add(new DashboardCardButton(DashboardResources.IntakeCardTakeButtonTitle, AppUri.EnumToPath(PathOptions.SetAllTakenOfHistoryMoment) + "/" + dashboardCard.ObjectGuid));

            _dashboardController.AddCard(dashboardCard);
        }
        #endregion Card Updating

        #region Specific Card Generation
        /// <summary>
        /// Generates the card that states whether everything has been filled in for a day
        /// </summary>
        /// <param name="day">The IntakeHistoryDay for which to generate it</param>
        /// <param name="allFilledIn">if this day is completely filled in</param>
        /// <param name="allTaken">whether all intake in this day has been taken</param>
        private void GenerateAllFilledInStatusCard(IntakeHistoryDay day, bool allFilledIn, bool allTaken)
        {
            // All status-card work runs through ExecuteOnDashboardThread. Only the first existing
            // AllFilledInStatus card is kept for the comparison below; any others are deleted.
            _dashboardController.ExecuteOnDashboardThread(new Action(() =>
            {
                List<DashboardCard> allFilledCards = _dashboardController.CardsWhere(c => c.CardType == DashboardCardType.AllFilledInStatus);
                DashboardCard allFilledCard = allFilledCards.FirstOrDefault();

                for (int i = 1; i < allFilledCards.Count; i++)
                {
                    _dashboardController.DeleteCard(allFilledCards[i]);
                }

                bool warningBodyIncludesNextDay = false;
                DashboardCard newDayCard = null;
                // Only today's day can produce or replace a card. For any other day, the method
                // does nothing beyond removing duplicate status cards.
                if (DateTime.SpecifyKind(day.Date, DateTimeKind.Local).Date == DateTime.Today)
                {

                    if (!allFilledIn)
                    {
                        // Fetches the day's latest moment, ordered by minutes since midnight. The
                        // not-filled-in card is built only once that moment is more than an hour
                        // past. For example, with a last moment at 21:00 there is no card at
                        // 21:45, but one is built at 22:30. A day without moments gets no card.
                        IntakeHistoryMoment latestMoment = SynchedBase<IntakeHistoryMoment, IntakeHistoryMomentTable, IntakeHistoryMomentTable.Child>.Query("select * from HistoryMoment where HistoryDayId = ? order by (Hour * 60 + Minute) desc limit 1", day.Id).FirstOrDefault();
                        DateTime latestMomentTime = DateTime.SpecifyKind(day.Date, DateTimeKind.Local).AddHours(latestMoment?.Hour ?? 0).AddMinutes(latestMoment?.Minute ?? 0);
                        if (latestMoment == null || (DateTime.Now - latestMomentTime).TotalHours <= 1)
                        {
                            newDayCard = null;
                        }
                        else
                        {
                            // The last argument is the whole number of minutes from now until the
                            // next midnight; at 22:30 that is 90.
                            newDayCard = DashboardCardFactory.NewCard(
                                DashboardCardType.AllFilledInStatus,
                                DashboardResources.FilledInStatusCardNotAllFilledInTitle,
                                "SelmeTia",
                                null,
                                (int)(DateTime.Today.AddDays(1) - DateTime.Now).TotalMinutes);

                            newDayCard.ObjectGuid = day.Id;
                            // Carries the seen state over when the existing status card belongs to
                            // the same day.
                            if (allFilledCard?.ObjectGuid == newDayCard.ObjectGuid)
                            {
                                newDayCard.Seen = true;
                            }
                            
                            newDayCard.Add(DashboardCardFactory.NewTextContent(DashboardResources.FilledInStatusCardNotAllFilledInTitle, new SelmeTiaTextStyle
                            {
                                Type = SelmeTiaTextStyle.StyleType.Header2,
                                Weight = SelmeTiaTextStyle.FontWeight.Medium,
                                Alignment = SelmeTiaTextStyle.TextAlignment.Center,
                                Color = SelmeTiaColor.OffBlack
                            }));

                            newDayCard.Add(DashboardCardFactory.NewTextContent(DashboardResources.FilledInStatusCardNotAllFilledInBody, new SelmeTiaTextStyle
                            {
                                Alignment = SelmeTiaTextStyle.TextAlignment.Center
                            }));

                            newDayCard.Add(new DashboardCardButton(DashboardResources.FilledInStatusCardNotAllFilledInButtonTitle, AppUri.EnumToPath(PathOptions.IntakeHistoryWeekSchedule)));
                        }
                    }
                    else
                    {

                        // A filled-in day without any history gets no status card.
                        if (day.AnyHistory)
                        {
                            newDayCard = DashboardCardFactory.NewCard(
                            DashboardCardType.AllFilledInStatus,
                            allTaken ? DashboardResources.FilledInStatusCardAllTakenTitle : DashboardResources.FilledInStatusCardAllFilledInTitle,
                            "SelmeTia",
                            null,
                            0);

                            newDayCard.ObjectGuid = day.Id;
                            if (allFilledCard?.ObjectGuid == newDayCard.ObjectGuid)
                            {
                                newDayCard.Seen = true;
                            }

                            if (allTaken)
                            {
                                newDayCard.Add(DashboardCardFactory.NewImageContent("DashboardLargeImageCheckmarkGreen"));

                                newDayCard.Add(DashboardCardFactory.NewTextContent(
                                    DashboardResources.FilledInStatusCardAllTakenTitle,
                                    new SelmeTiaTextStyle
                                    {
                                        Type = SelmeTiaTextStyle.StyleType.Header2,
                                        Weight = SelmeTiaTextStyle.FontWeight.Medium,
                                        Alignment = SelmeTiaTextStyle.TextAlignment.Center,
                                        Color = SelmeTiaColor.OffBlack
                                    }));

                                newDayCard.Add(DashboardCardFactory.NewTextContent(DashboardResources.FilledInStatusCardAllTakenBody, new SelmeTiaTextStyle
                                {
                                    Alignment = SelmeTiaTextStyle.TextAlignment.Center
                                }));
                            }
                            else
                            {
                                // Flags that content index 2 holds the taken/not-taken body, which
                                // the comparison below checks for changes.
                                warningBodyIncludesNextDay = true;
                                newDayCard.Add(DashboardCardFactory.NewImageContent("DashboardLargeImageDoubleCheckmarkTeal"));

                                newDayCard.Add(DashboardCardFactory.NewTextContent(
                                    DashboardResources.FilledInStatusCardAllFilledInTitle,
                                    new SelmeTiaTextStyle
                                    {
                                        Type = SelmeTiaTextStyle.StyleType.Header2,
                                        Weight = SelmeTiaTextStyle.FontWeight.Medium,
                                        Alignment = SelmeTiaTextStyle.TextAlignment.Center,
                                        Color = SelmeTiaColor.OffBlack
                                    }));

                                // get correct text based on number of medicine taken and not taken
                                int numTaken = day.NumMedicineTaken;
                                int numNotTaken = day.NumMedicineNotTaken;

                                string bodyText;
                                int? firstCount = null;
                                int? secondCount = null;

                                // Picks one of four templates by singular or plural. For example,
                                // 2 taken and 4 not taken fill {0}=2 and {1}=4, while 1 and 1 pass
                                // no counts. A count of 0 is treated as plural.
                                if (numTaken == 1)
                                {
                                    if (numNotTaken == 1)
                                    {
                                        bodyText = DashboardResources.FilledInStatusCardAllFilledInBodySingleSingle;
                                    }
                                    else
                                    {
                                        bodyText = DashboardResources.FilledInStatusCardAllFilledInBodySingleMultiple;
                                        firstCount = numNotTaken;
                                    }
                                }
                                else
                                {
                                    if (numNotTaken == 1)
                                    {
                                        bodyText = DashboardResources.FilledInStatusCardAllFilledInBodyMultipleSingle;
                                        firstCount = numTaken;
                                    }
                                    else
                                    {
                                        bodyText = DashboardResources.FilledInStatusCardAllFilledInBodyMultipleMultiple;
                                        firstCount = numTaken;
                                        secondCount = numNotTaken;
                                    }
                                }

                                // A null count formats as empty text, so each template only needs
                                // placeholders for the counts it receives.
                                newDayCard.Add(DashboardCardFactory.NewTextContent(string.Format(bodyText, firstCount, secondCount), new SelmeTiaTextStyle
                                {
                                    Alignment = SelmeTiaTextStyle.TextAlignment.Center
                                }));
                            }
                        }
                        else
                        {
                            newDayCard = null;
                        }

                        if (newDayCard != null)
                        {
                            // Repeats the latest-moment query. The schedule service then returns
                            // the first moment after it, and that moment's day and time fill a
                            // footer line.
                            IntakeHistoryMoment lastMoment = SynchedBase<IntakeHistoryMoment, IntakeHistoryMomentTable, IntakeHistoryMomentTable.Child>.Query("select * from HistoryMoment where HistoryDayId = ? order by (Hour * 60 + Minute) desc limit 1", day.Id).FirstOrDefault();
                            if (lastMoment != null)
                            {
                                IntakeHistoryMoment firstMoment = ScheduleService.Instance.GetFirstMomentAfter(lastMoment.Date);
                                if (firstMoment != null)
                                {
                                    // Compares against tomorrow's midnight, so this matches only
                                    // when the stored Date has no time part. A moment tomorrow
                                    // says "tomorrow"; any other day is named by its weekday.
                                    bool firstMomentTomorrow = DateTime.SpecifyKind(firstMoment.IntakeHistoryDay.Date, DateTimeKind.Local) == DateTime.Today.AddDays(1);
                                    DateTime time = firstMoment.IntakeHistoryDay.Date;
                                    // For example, Hour 7 and Minute 15 add 435 minutes to the
                                    // day's midnight, which prints as 07:15.
                                    time = time.AddMinutes(firstMoment.Hour * 60 + firstMoment.Minute);
                                    string timeString = time.ToString("HH:mm");
                                    newDayCard.Add(DashboardCardFactory.NewTextContent(
                                        firstMomentTomorrow
                                            ? string.Format(DashboardResources.FilledInStatusCardNextMomentTextTomorrow, timeString)
                                            : string.Format(DashboardResources.FilledInStatusCardNextMomentTextWithDay, firstMoment.IntakeHistoryDay.Date.ToString("dddd"), timeString)
                                        , new SelmeTiaTextStyle
                                        {
                                            Alignment = SelmeTiaTextStyle.TextAlignment.Center,
                                            Type = SelmeTiaTextStyle.StyleType.Footer,
                                            Color = SelmeTiaColor.LightGrey
                                        }));
                                }
                            }
                        }
                    }
                   
                    // if contents are not the same, add the new all filled in card
                    if (allFilledCard == null || (newDayCard?.Title != allFilledCard.Title || // if card is added/removed or title has changed
                        allFilledCard.Content.Count < 3 || (warningBodyIncludesNextDay && newDayCard.Content[2].Text != allFilledCard.Content[2].Text)  // if body text has changed
                    )
                    )
                    {
                        // remove existing card if exists, only if we are replacing it with a new card
                        if (allFilledCard != null)
                        {
                            // This is reached when there is no existing card, when the title
                            // differs, when the existing card has fewer than three contents, or
                            // when the index-2 body changed on a filled-in but not fully taken
                            // card. A null new card counts as a different title, so the existing
                            // card is removed. In every other case the existing card is left
                            // untouched.
                            _dashboardController.DeleteCard(allFilledCard);
                        }

                        // add new card, if created
                        if (newDayCard != null)
                        {
                            _dashboardController.AddCard(newDayCard);
                        }
                    }
                }
            }));
        }
        #endregion Specific Card Generation
    }
}

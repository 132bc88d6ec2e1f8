/*
 * Builds dashboard cards from small content parts and hands each finished card to the dashboard
 * controller, whose AddCard saves it and tells listeners when it is already visible. NewCard fixes
 * a card's time and relevance window. The New…Content helpers make the header, image, text,
 * medicine and actionable parts. The generator methods put these parts together, usually in the
 * order header, image, text, then buttons, which is the order they are added to the card. Many
 * generators set ObjectGuid to tie a card to a message, product, order or fixed enum key. The
 * retention, stock and expiration generators first delete earlier cards for the same key, so a new
 * card replaces the old one instead of adding a second one. UpdateNotificationCards is the only
 * asynchronous method: it keeps its place in the message center through LastNotificationGuid in
 * SyncedDefaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelmeTia.Api;
using SelmeTia.Models.Dashboard;
using SelmeTia.Models.Helpers;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Order;
using SelmeTia.Util;
using SelmeTia.ViewModels;

namespace SelmeTia.Controllers.Dashboard
{
    /// <summary>
    /// Builds the dashboard cards and their contents, and adds them to the dashboard.
    /// </summary>
    public static class DashboardCardFactory
    {
        /// <summary>
        /// Fallback origin for cards whose caller gives no origin.
        /// </summary>
        private const string Origin = "SelmeTia";

        /// <summary>
        /// Resolved on every use through DashboardController.Instance, so all generators talk to
        /// whatever controller the container holds at that moment.
        /// </summary>
        private static IDashboardController Dashboard => DashboardController.Instance;

        #region Contents

        /// <summary>
        /// A null timestamp becomes the current local time. RelevantUntil is that timestamp plus
        /// relevantMinutes, e.g. 10:00 with 30 gives 10:30. Every caller in this class passes 0, so
        /// RelevantUntil equals Timestamp. ShowAt is left unset here, and the controller then falls
        /// back to Timestamp to decide visibility.
        /// </summary>
        public static DashboardCard NewCard(DashboardCardType type, string title, string origin, DateTime? timestamp, int relevantMinutes)
        {
            var card = new DashboardCard
            {
                CardType = type,
                Title = title,
                Origin = origin,
                Timestamp = timestamp ?? DateTime.Now
            };
            // Uses card.Timestamp rather than the parameter, so the null case is already resolved
            // to now.
            card.RelevantUntil = card.Timestamp.AddMinutes(relevantMinutes);
            return card;
        }

        public static DashboardCardContent NewHeaderContent()
        {
            return new DashboardCardContent { ContentType = DashboardCardContentType.HeaderNotification };
        }

        public static DashboardCardContent NewImageContent(string image)
        {
            return new DashboardCardContent { ContentType = DashboardCardContentType.Image, Image = image };
        }

        public static DashboardCardContent NewTextContent(string text, SelmeTiaTextStyle style = null)
        {
            return new DashboardCardContent { ContentType = DashboardCardContentType.TitleAndText, Text = text, TextStyle = style };
        }

        /// <summary>
        /// The subtitle joins amount and unit type with a space. For the taken state, Taken takes
        /// precedence over NotTaken, and when neither flag is set the state is Default. A null
        /// medicineDose throws here.
        /// </summary>
        public static DashboardCardContent NewMedicineContent(IntakeHistoryProduct medicineDose)
        {
            return new DashboardCardContent
            {
                ContentType = DashboardCardContentType.Medicine,
                Medicine = new DashboardCardContentMedicine
                {
                    IntakeHistoryProduct = medicineDose,
                    Title = medicineDose.Name,
                    Subtitle = medicineDose.Amount + " " + medicineDose.UnitType,
                    Color = medicineDose.Color,
                    TakenState = medicineDose.Taken ? DashboardCardContentMedicine.MedicineTakenState.Taken
                        : medicineDose.NotTaken ? DashboardCardContentMedicine.MedicineTakenState.NotTaken
                        : DashboardCardContentMedicine.MedicineTakenState.Default
                }
            };
        }

        /// <summary>
        /// CompletedRequirement holds one of the SelmeTiaEvent values passed in
        /// GenerateFirstInstallCards, stored next to the step's button.
        /// </summary>
        private static DashboardCardContent NewActionableContent(string title, string text, string completedRequirement, DashboardCardButton button)
        {
            return new DashboardCardContent
            {
                ContentType = DashboardCardContentType.ActionableContent,
                Title = title,
                Text = text,
                CompletedRequirement = completedRequirement,
                Button = button
            };
        }

        #endregion Contents

        #region Generic cards

        /// <summary>
        /// Timestamp and ShowAt are both moved delayInMinutes into the future, so a delay of 60
        /// keeps the card hidden for an hour. Because AddCard posts only visible cards, a delayed
        /// card produces no CardAdded message when it is created.
        /// </summary>
        public static DashboardCard GenerateBasicCard(DashboardCardType type, string title, string origin, string message, string icon, string image, int delayInMinutes, params DashboardCardButton[] buttons)
        {
            var card = NewCard(type, title, origin ?? Origin, DateTime.Now.AddMinutes(delayInMinutes), 0);
            card.ShowAt = card.Timestamp;
            card.Icon = icon;
            card.Add(NewHeaderContent());
            if (!string.IsNullOrEmpty(image))
                card.Add(NewImageContent(image));
            if (!string.IsNullOrEmpty(message))
                card.Add(NewTextContent(message));
            // Null buttons are dropped, which lets callers such as GeneratePrefillCard pass a
            // button they do not have.
            card.AddRange(buttons.Where(b => b != null));
            Dashboard.AddCard(card);
            return card;
        }

        /// <summary>
        /// Either button may be null; GenerateBasicCard filters out the null ones.
        /// </summary>
        public static DashboardCard GeneratePrefillCard(DashboardCardType type, string title, string origin, string message, string iconUrl, string imageUrl, int delayInMinutes, DashboardCardButton button1, DashboardCardButton button2)
        {
            return GenerateBasicCard(type, title, origin, message, iconUrl, imageUrl, delayInMinutes, button1, button2);
        }

        /// <summary>
        /// The card of a Firebase message: its image, video (a YouTube code), text, attachment (shown in a web view) and button
        /// </summary>
        public static DashboardCard GenerateFireBaseDefaultCard(string title, string message, string origin, string buttonTitle, string buttonAction, string imageUrl, string videoCode, string attachmentUrl)
        {
            // Shown at once: ShowAt equals the creation time, and the type is always SelmetiaPush,
            // whatever the message.
            var card = NewCard(DashboardCardType.SelmetiaPush, title, origin ?? Origin, DateTime.Now, 0);
            card.ShowAt = card.Timestamp;
            card.Add(NewHeaderContent());
            if (!string.IsNullOrEmpty(imageUrl))
                card.Add(NewImageContent(imageUrl));
            if (!string.IsNullOrEmpty(videoCode))
                card.Add(new DashboardCardContent { ContentType = DashboardCardContentType.Youtube, Text = videoCode });
            if (!string.IsNullOrEmpty(message))
                card.Add(NewTextContent(message));
            if (!string.IsNullOrEmpty(attachmentUrl))
                card.Add(new DashboardCardContent { ContentType = DashboardCardContentType.Webview, Text = attachmentUrl });
            // Adds a button only when both a title and an action are present; with just one of
            // them there is no button.
            if (!string.IsNullOrEmpty(buttonTitle) && !string.IsNullOrEmpty(buttonAction))
                card.Add(new DashboardCardButton(buttonTitle, buttonAction));
            Dashboard.AddCard(card);
            return card;
        }

        /// <summary>
        /// Adds a card for each message of the message center that is new since the last one shown (a SelmetiaPush card
        /// whose ObjectGuid is the message's, which a link to the message scrolls to), and removes the cards of the
        /// messages deleted there. Only for a logged in user.
        /// </summary>
        public static async Task UpdateNotificationCards()
        {
            // Without a valid email as username, nothing is fetched and neither the notification
            // pointer nor any card changes.
            if (!MedApi.Username.IsValidEmail())
                return;

            var defaults = SyncedDefaults.Instance;
            // Asks only for messages after the stored LastNotificationGuid, so messages already
            // turned into cards are not fetched again.
            var messages = await MedApi.Instance().GetNewNotifications(defaults.LastNotificationGuid);
            foreach (var message in messages)
            {
                // Copied into a local so the lookup lambda compares against this message's order
                // guid.
                var orderGuid = message.OrderGuid;
                // Looks the order up in the local order history by Guid. If the order is not
                // found, the card gets no order button.
                var order = message.HasOrder ? OrderHistoryItem.Where(o => o.Guid == orderGuid).FirstOrDefault() : null;
                // Timestamp is the message's creation date and ShowAt stays null, so the card's
                // place in the newest-first list follows that date.
                var card = NewCard(DashboardCardType.SelmetiaPush, message.Title, message.Originator ?? Origin, message.CreatedDate, 0);
                card.ObjectGuid = message.Guid;
                card.Icon = message.IconUrl;
                card.Add(NewHeaderContent());
                card.Add(NewTextContent(message.Content));
                if (!string.IsNullOrEmpty(message.Url))
                    card.Add(new DashboardCardButton(message.UrlButtonTitle ?? DashboardResources.DashboardButtonView, message.Url));
                // The order link is the pharmacy order path plus "/" and the local order ID, not
                // its Guid.
                if (order != null)
                    card.Add(new DashboardCardButton(DashboardResources.DashboardButtonView, AppUri.EnumToPath(PathOptions.PharmacyOrder) + "/" + order.ID));
                Dashboard.AddCard(card);
            }
            // The pointer moves to the Guid of the last message in the returned list and is saved
            // only when something arrived, so an empty fetch keeps the old pointer.
            if (messages.Count > 0)
            {
                defaults.LastNotificationGuid = messages.Last().Guid;
                defaults.Save();
            }

            // Runs even when no new messages came in. Any card whose non-null ObjectGuid is in the
            // deleted set is removed, whatever its type.
            var deleted = await MedApi.Instance().GetDeletedNotificationGuids();
            foreach (var card in Dashboard.CardsWhere(c => c.ObjectGuid != null && deleted.Contains(c.ObjectGuid)))
                Dashboard.DeleteCard(card);
        }

        #endregion Generic cards

        #region Getting started

        public static void GenerateFirstInstallCards(Platform platform)
        {
            // Its timestamp is set one minute earlier than the steps card's, so in the
            // newest-first dashboard the steps card appears above the welcome card.
            var welcome = NewCard(DashboardCardType.GettingStarted, DashboardResources.GettingStartedCardTimelineWelcomeTitle, Origin, DateTime.Now.AddMinutes(-1), 0);
            welcome.Add(NewHeaderContent());
            // Android users get their own welcome text; every other platform gets the general one.
            welcome.Add(NewTextContent(platform == Platform.Android ? DashboardResources.GettingStartedCardTimelineWelcomeBodyAndroid : DashboardResources.GettingStartedCardTimelineWelcomeBody));
            Dashboard.AddCard(welcome);

            var steps = NewCard(DashboardCardType.GettingStarted, DashboardResources.OnboardingStepsTitle, Origin, DateTime.Now, 0);
            steps.Add(NewHeaderContent());
            steps.Add(NewTextContent(DashboardResources.OnboardingStepsLetsStart));
            // The list order is the step order: the first entry is the one marked active, and the
            // count of entries, six here, feeds the counter.
            var actions = new List<DashboardCardContent>
            {
                NewActionableContent(DashboardResources.OnboardingStepsFirstMedicineTitle, DashboardResources.OnboardingStepsFirstMedicineBody, SelmeTiaEvent.AddedFirstMedicineToMoment,
                    new DashboardCardButton(DashboardResources.OnboardingStepsFirstMedicineButton, AppUri.EnumToPath(PathOptions.MedicineSearch))),
                NewActionableContent(DashboardResources.OnboardingStepsTestReminderTitle, DashboardResources.OnboardingStepsTestReminderBody, SelmeTiaEvent.TestNotificationTriggered,
                    new DashboardCardButton(DashboardResources.OnboardingStepsTestReminderButton, AppUri.EnumToPath(PathOptions.ExampleNotification))),
                NewActionableContent(DashboardResources.OnboardingStepsCompleteOverviewTitle, DashboardResources.OnboardingStepsCompleteOverviewBody, SelmeTiaEvent.MedicineTaken,
                    new DashboardCardButton(DashboardResources.OnboardingStepsCompleteOverviewButton, AppUri.EnumToPath(PathOptions.IntakeHistoryWeekSchedule))),
                NewActionableContent(DashboardResources.OnboardingStepsEnterStockTitle, DashboardResources.OnboardingStepsEnterStockBody, SelmeTiaEvent.RemovedGettingStartedStockCard,
                    new DashboardCardButton(DashboardResources.OnboardingStepsEnterStockButton, AppUri.EnumToPath(PathOptions.MedicineOverview))),
                NewActionableContent(DashboardResources.OnboardingStepsPharmacyTitle, DashboardResources.OnboardingStepsPharmacyBody, SelmeTiaEvent.RemovedGettingPharmacyCard,
                    new DashboardCardButton(DashboardResources.OnboardingStepsPharmacyButton, AppUri.EnumToPath(PathOptions.PharmacyHome))),
                NewActionableContent(DashboardResources.OnboardingStepsAccountTitle, DashboardResources.OnboardingStepsAccountBody, SelmeTiaEvent.BackupSet,
                    new DashboardCardButton(DashboardResources.OnboardingStepsAccountButton, AppUri.EnumToPath(PathOptions.AccountRegisterOrLogin)))
            };
            // Only the first step starts active.
            actions[0].Active = true;
            // The counter is formatted with 0 completed steps out of actions.Count, i.e. the
            // arguments 0 and 6. It is added before the steps, so it sits above them.
            steps.Add(new DashboardCardContent
            {
                ContentType = DashboardCardContentType.ActionableContentCounter,
                Text = string.Format(DashboardResources.ActionableContentCountStepsCompleted, 0, actions.Count)
            });
            steps.AddRange(actions);
            Dashboard.AddCard(steps);
        }

        /// <summary>
        /// Removes every GettingStarted card: the welcome card, the steps card and the finished
        /// card alike. The Information tip card is not affected.
        /// </summary>
        public static void ClearGettingStartedCards()
        {
            foreach (var card in Dashboard.CardsWhere(c => c.CardType == DashboardCardType.GettingStarted))
                Dashboard.DeleteCard(card);
        }

        /// <summary>
        /// Replaces the getting started card whose steps are all done by a card that says so
        /// </summary>
        public static void GenerateOnboardingFinishedCard(DashboardCard gettingStartedCard)
        {
            // Only the card passed in is deleted; other GettingStarted cards, such as the welcome
            // card, stay.
            Dashboard.DeleteCard(gettingStartedCard);

            var card = NewCard(DashboardCardType.GettingStarted, DashboardResources.OnboardingFinishedTitle, Origin, DateTime.Now, 0);
            card.Add(NewHeaderContent());
            // The image is given by name, not by URL.
            card.Add(NewImageContent("DashboardLargeImageCheckmarkGreen"));
            // Only the first "did you know" text gets medium weight; the three texts after it use
            // the default style.
            card.Add(NewTextContent(DashboardResources.OnboardingFinishedDidYouKnow, new SelmeTiaTextStyle { Weight = SelmeTiaTextStyle.FontWeight.Medium }));
            card.Add(NewTextContent(DashboardResources.OnboardingFinishedDidYouKnowRecord));
            card.Add(NewTextContent(DashboardResources.OnboardingFinishedDidYouKnowPharmacy));
            card.Add(NewTextContent(DashboardResources.OnboardingFinishedDidYouKnowInsights));
            Dashboard.AddCard(card);
        }

        /// <summary>
        /// The tip that follows the first medicine taken: how to reach the next intake
        /// </summary>
        public static void CreateTipsCard()
        {
            // A fixed ObjectGuid derived from the enum value serves as the dedupe key. While such
            // a card exists, further calls do nothing; after the card is deleted, the next call
            // creates it again.
            var objectId = DashboardRetentionCardObjectId.NextMedicineHelp.ToString();
            if (Dashboard.CardsWhere(c => c.CardType == DashboardCardType.Information && c.ObjectGuid == objectId).Any())
                return;

            var card = NewCard(DashboardCardType.Information, DashboardResources.NextMedicineHelpCardTitle, Origin, DateTime.Now, 0);
            card.ObjectGuid = objectId;
            card.Add(NewHeaderContent());
            card.Add(NewTextContent(DashboardResources.NextMedicineHelpCardBody));
            Dashboard.AddCard(card);
        }

        #endregion Getting started

        #region Retention

        /// <summary>
        /// Replaces any earlier retention card with the same key. With ShowAt equal to showAt, the
        /// new card stays hidden until that time.
        /// </summary>
        public static void GenerateRetentionCard(DashboardRetentionCardObjectId objectId, string icon, string title, DateTime showAt, string message, params DashboardCardButton[] buttons)
        {
            foreach (var old in Dashboard.CardsWhere(c => c.CardType == DashboardCardType.Retention && c.ObjectGuid == objectId.ToString()))
                Dashboard.DeleteCard(old);

            var card = NewCard(DashboardCardType.Retention, title, Origin, showAt, 0);
            card.ShowAt = showAt;
            card.Icon = icon;
            card.ObjectGuid = objectId.ToString();
            // Retention cards use their own header type instead of the notification header used by
            // the other generators.
            card.Add(new DashboardCardContent { ContentType = DashboardCardContentType.HeaderRetention });
            card.Add(NewTextContent(message));
            card.AddRange(buttons);
            Dashboard.AddCard(card);
        }

        /// <summary>
        /// Plans the card of a retention message; without a time, at its delay after the retention start date
        /// </summary>
        public static void GenerateRetentionMessage(RetentionMessage message, DateTime? showTime)
        {
            // An explicit showTime wins. Otherwise the delays are added to the retention start
            // date, e.g. start day D at 00:00 with 2 days, 9 hours and 30 minutes gives D+2 at
            // 09:30.
            var time = showTime ?? Retention.RetentionStartDate.AddDays(message.DaysDelay).AddHours(message.HoursDelay).AddMinutes(message.MinutesDelay);
            // A message without buttons yields an empty array, so the card gets no buttons.
            var buttons = (message.Buttons ?? new RetentionButton[0]).Select(b => new DashboardCardButton(b.Title, b.URI)).ToArray();
            GenerateRetentionCard(message.Key, message.Icon, message.Title, time, message.Message, buttons);
        }

        #endregion Retention

        #region Medicines and orders

        /// <summary>
        /// Earlier stock cards of the product are removed first, so a product shows at most the
        /// card made by the latest call. The card has two buttons: one starts a new pharmacy order,
        /// the other opens this product's stock page.
        /// </summary>
        public static void GenerateStockCard(UserProduct userProduct, string title, string message)
        {
            foreach (var old in SelmeTiaEvent.StockCardsForProduct(userProduct))
                Dashboard.DeleteCard(old);

            var card = NewCard(DashboardCardType.Stock, title, Origin, DateTime.Now, 0);
            card.ObjectGuid = userProduct.Id;
            card.Add(NewHeaderContent());
            card.Add(NewTextContent(message));
            card.Add(new DashboardCardButton(DashboardResources.OrderNow, AppUri.EnumToPath(PathOptions.PharmacyNewOrder)));
            card.Add(new DashboardCardButton(DashboardResources.DashboardButtonView, AppUri.EnumToPath(PathOptions.MedicineStock) + "/" + userProduct.Id));
            Dashboard.AddCard(card);
        }

        /// <summary>
        /// Plans the warning that a medicine is about to expire; an earlier warning of the medicine is replaced
        /// </summary>
        public static void UpdateExpirationDateCard(UserProduct userProduct)
        {
            // The old warning is deleted even when no new warning date exists, so a product
            // without a warning date ends up with no warning card.
            foreach (var old in Dashboard.CardsWhere(c => c.CardType == DashboardCardType.Warning && c.ObjectGuid == userProduct.Id))
                Dashboard.DeleteCard(old);

            var warningDate = userProduct.ExpirationWarningDate;
            if (warningDate == null)
                return;

            // Timestamp and ShowAt are both the warning date, so the card becomes visible on that
            // date and sorts by it.
            var card = NewCard(DashboardCardType.Warning, string.Format(MedicineResources.ExpirationReminderTitle, userProduct.NicknameAdaptedTitle), Origin, warningDate, 0);
            card.ShowAt = warningDate;
            card.ObjectGuid = userProduct.Id;
            card.Add(NewHeaderContent());
            card.Add(NewTextContent(string.Format(MedicineResources.ExpirationReminderMessageNotification, userProduct.NicknameAdaptedTitle)));
            card.Add(new DashboardCardButton(DashboardResources.DashboardButtonView, AppUri.EnumToPath(PathOptions.MedicineDetail) + "/" + userProduct.Id));
            Dashboard.AddCard(card);
        }

        public static void GenerateOrderCard(OrderHistoryItem order)
        {
            // The pharmacy's name serves as origin, with the app's own origin as fallback.
            var card = NewCard(DashboardCardType.OrderStatus, DashboardResources.OrderCardTitle, order.PharmacyName ?? Origin, DateTime.Now, 0);
            card.ObjectGuid = order.Guid;
            card.Add(NewHeaderContent());
            // Photo orders get their own body text; every other order type gets the general one.
            card.Add(NewTextContent(order.TypeOfOrder == Models.OrderType.Photo ? DashboardResources.OrderCardPhotoBody : DashboardResources.OrderCardGeneralBody));
            card.Add(new DashboardCardButton(DashboardResources.DashboardButtonView, AppUri.EnumToPath(PathOptions.PharmacyOrder) + "/" + order.ID));
            Dashboard.AddCard(card);
        }

        /// <summary>
        /// Tells the user, once, that the intake moments became schedules per medicine
        /// </summary>
        public static void GenerateWhatsNewICalSchedule()
        {
            // Title and text are fixed Dutch strings rather than resources.
            var card = NewCard(DashboardCardType.Changelog, "Nieuw: een schema per medicijn", Origin, DateTime.Now, 0);
            card.Add(NewHeaderContent());
            card.Add(NewTextContent("U kunt nu voor elk medicijn een eigen schema instellen, bijvoorbeeld om de dag, eens per week of eens per maand. Uw bestaande innamemomenten zijn omgezet naar schema's."));
            card.Add(new DashboardCardButton(DashboardResources.DashboardButtonView, AppUri.EnumToPath(PathOptions.MedicineOverview)));
            Dashboard.AddCard(card);
        }

        #endregion Medicines and orders

        #region What's new

        /// <summary>
        /// Changelog card with no delay, icon or image, built through GenerateBasicCard, so null
        /// buttons are dropped.
        /// </summary>
        public static DashboardCard GenerateWhatsNewCard(string title, string message, params DashboardCardButton[] buttons)
        {
            return GenerateBasicCard(DashboardCardType.Changelog, title, Origin, message, null, null, 0, buttons);
        }

        public static void GenerateWhatsNewExtendedAlarm()
        {
            GenerateWhatsNewCard("Nieuw: uitgebreid alarm", "Vergeet u weleens een herinnering? Met het uitgebreid alarm gaat uw telefoon af als een wekker, " +
                "tot u de inname invult of het alarm uitzet. Zet het aan bij de instellingen van uw meldingen.",
                new DashboardCardButton("Instellingen", AppUri.EnumToPath(PathOptions.Settings)));
        }

        public static void GenerateWhatsNewProfilePage()
        {
            GenerateWhatsNewCard("Nieuw: uw profiel", "Uw persoonlijke gegevens, uw medisch dossier en uw account staan nu samen op uw profielpagina.",
                new DashboardCardButton(DashboardResources.DashboardButtonView, AppUri.EnumToPath(PathOptions.Profile)));
        }

        #endregion What's new
    }
}

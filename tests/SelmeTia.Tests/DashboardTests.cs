/*
 * Exercises the dashboard on the anonymous user database that the collection shares. That database
 * is static, so moments, products and cards saved by one test stay there for the others. Each test
 * first changes the data through the app's own services: a prescription setup, an intake and a
 * retention message. It then reads the cards back from DashboardController. Work queued for the
 * dashboard thread is awaited through DashboardThreadDone before the new cards are checked.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Controllers;
using SelmeTia.Database;
using SelmeTia.DI;
using SelmeTia.Models.Dashboard;
using SelmeTia.Models.Helpers;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Services;
using SelmeTia.State.Database;
using SelmeTia.Util;
using Xunit;

namespace SelmeTia.Tests
{
    [Collection(AnonymousUserDatabaseCollection.Name)]
    public class DashboardTests
    {
        [Fact]
        public void AnonymousFirstStartConnectsTheDatabaseWithTheDefaultMomentsAndGettingStartedCards()
        {
            Assert.IsType<DataPulledOfflineState>(DatabaseManager.State);

            var defaults = new[] { AppResources.WakingUp, AppResources.Breakfast, AppResources.Lunch, AppResources.Dinner, AppResources.BeforeBed };
            // Filtering by the default names keeps moments added by other tests, such as "Nu", out
            // of the comparison.
            var moments = Moment.GetAll().Where(m => defaults.Contains(m.Name)).OrderBy(m => m.TimeOfDay[0]).ToList();
            Assert.Equal(defaults, moments.Select(m => m.Name));
            // TimeOfDay[0] is in minutes since midnight, so 7 * 60 = 420 is 7:00 and 22 * 60 =
            // 1320 is 22:00.
            Assert.Equal(new[] { 7 * 60, 8 * 60, 12 * 60, 18 * 60, 22 * 60 }, moments.Select(m => m.TimeOfDay[0]));

            Assert.Contains(DashboardController.Instance.Cards, c => c.CardType == DashboardCardType.GettingStarted
                && c.Content.Count(content => content.ContentType == DashboardCardContentType.ActionableContent) == 6);
        }

        [Fact]
        public async Task TodaysDueMomentShowsAnIntakeCardAndItsTakeButtonUpdatesTheCard()
        {
            var now = DateTime.Now;
            // Setting the moment to the current minute makes it due now, so the dashboard gives it
            // an intake card; at 14:37 the time is 14 * 60 + 37 = 877.
            var moment = Moment.GenericMoment("Nu", now.Hour * 60 + now.Minute);
            moment.Save();
            var product = UserProduct.AddOwn(null, "Paracetamol", "500 mg", "Huismerk", "20", MedicineFormUnitType.OldFormToNewType("tabletten"));

            var setup = Container.Resolve<IPrescriptionSetupService>();
            setup.Reload(ConstructorType.UserProduct, product.Id);
            // The moment is added to the product's schedule with an amount of 2; the test expects
            // Save to return null.
            setup.AddMoment(moment, 2f);
            Assert.Null(await setup.Save());
            // The cards are read only after the dashboard thread has run an action queued after
            // the save.
            await DashboardThreadDone();

            var card = DashboardController.Instance.Cards.Single(c => c.CardType == DashboardCardType.Intake && c.Title == "Nu");
            var medicine = card.Content.Single(c => c.ContentType == DashboardCardContentType.Medicine).Medicine;
            Assert.Equal("Paracetamol", medicine.Title);
            Assert.False(card.ButtonsHidden);

            // The take button is found by what its ClickURI maps to, and the text after the URI's
            // last '/' is handed to IntakeHistoryMoment.Get.
            var take = card.Buttons.Single(b => AppUri.UriToEnum(b.ClickURI) == PathOptions.SetAllTakenOfHistoryMoment);
            var historyMoment = IntakeHistoryMoment.Get(take.ClickURI.Substring(take.ClickURI.LastIndexOf('/') + 1));
            await historyMoment.TakeAllMedicine(null, null, null, null);

            // The card is read again by its Id so the checks see the stored card after
            // TakeAllMedicine, not the copy taken before it.
            var updated = DashboardCard.Get(card.Id);
            Assert.True(updated.ButtonsHidden);
            Assert.Equal(DashboardCardContentMedicine.MedicineTakenState.Taken,
                updated.Content.Single(c => c.ContentType == DashboardCardContentType.Medicine).Medicine.TakenState);
        }

        [Fact]
        public void AnsweringTheSatisfactionQuestionReplacesItsPlannedCardByTheReviewCard()
        {
            // Only the AskSatisfaction install message is triggered, so no other retention card is
            // planned.
            Retention.TriggerMessages(Retention.InstallMessages.Where(m => m.Key == DashboardRetentionCardObjectId.AskSatisfaction).ToList());

            // CardsWhere finds the planned card even though Cards, checked next, does not list it.
            var asked = DashboardController.Instance.CardsWhere(c => c.CardType == DashboardCardType.Retention
                && c.ObjectGuid == nameof(DashboardRetentionCardObjectId.AskSatisfaction)).Single();
            Assert.DoesNotContain(DashboardController.Instance.Cards, c => c.Id == asked.Id);

            var yes = new Uri(asked.Buttons[0].ClickURI);
            Assert.Equal(PathOptions.DashboardRetentionAction, AppUri.UriToEnum(yes.ToString()));
            // The last segment of the first button's URI is the argument that
            // HandleRetentionAction receives for the "yes" answer.
            Retention.HandleRetentionAction(new[] { yes.Segments.Last() });

            Assert.Empty(DashboardController.Instance.CardsWhere(c => c.ObjectGuid == nameof(DashboardRetentionCardObjectId.AskSatisfaction)));
            var review = DashboardController.Instance.Cards.Single(c => c.ObjectGuid == nameof(DashboardRetentionCardObjectId.AskReview));
            // The review card's single button leads to the app store.
            Assert.Equal(AppUri.RetentionPtadToURI(RetentionPtad.AppStore), review.Buttons.Single().ClickURI);
        }

        private static Task DashboardThreadDone()
        {
            // The task completes only when the dashboard thread runs the action, so awaiting it
            // waits for the work queued before it.
            var done = new TaskCompletionSource<bool>();
            DashboardController.Instance.ExecuteOnDashboardThread(() => done.SetResult(true));
            return done.Task;
        }
    }
}

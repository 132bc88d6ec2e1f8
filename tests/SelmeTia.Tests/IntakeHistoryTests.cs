/*
 * Tests the intake history and schedule in-process, with no phone involved. All tests share one
 * database through the AnonymousUserDatabaseCollection fixture. The helpers save an own product
 * and generic moments, load them into a PrescriptionSetupService, and save it, asserting that Save
 * returns null. Each test then reads today's history day or tomorrow's schedule day and keeps only
 * the moments whose medicines include its product. Every test makes a new product, so filtering by
 * its Id keeps the tests apart even though the database is shared.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Models.Dashboard;
using SelmeTia.Models.MedicineDB;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Services;
using SelmeTia.ViewModels.Schedule;
using Xunit;

namespace SelmeTia.Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one after another and gives them one shared fixture.
    /// </summary>
    [Collection(AnonymousUserDatabaseCollection.Name)]
    public class IntakeHistoryTests
    {
        /// <summary>
        /// The stock starts at 10, so taking one unit can be checked as 9.
        /// </summary>
        private static UserProduct NewProduct(string name)
        {
            var product = new UserProduct { Type = UserProductType.Own, OwnName = name, Stock = 10 };
            product.Save();
            return product;
        }

        /// <summary>
        /// The moment is given as minutes since midnight; for example, 19:45 becomes 19 * 60 + 45 =
        /// 1185.
        /// </summary>
        private static Moment NewMoment(string name, int hour, int minute)
        {
            var moment = Moment.GenericMoment(name, hour * 60 + minute);
            moment.Save();
            return moment;
        }

        /// <summary>
        /// Reload gets the moments' Ids in argument order. The service is returned unsaved, so a
        /// test can change the frequency or the end date first.
        /// </summary>
        private static PrescriptionSetupService SetUp(UserProduct product, params Moment[] moments)
        {
            var service = new PrescriptionSetupService();
            service.Reload(ConstructorType.UserProduct, product.Id, moments.Select(m => m.Id).ToArray());
            return service;
        }

        /// <summary>
        /// Save returning null is treated as success.
        /// </summary>
        private static async Task<PrescriptionSetupService> Prescribe(UserProduct product, params Moment[] moments)
        {
            var service = SetUp(product, moments);
            Assert.Null(await service.Save());
            return service;
        }

        // The moments of a day (saved, or planned by the schedule) that hold the product.
        private static IntakeHistoryMoment[] MomentsOf(UserProduct product, IntakeHistoryDay day)
        {
            // A null day gives an empty array instead of throwing, so a day with nothing planned
            // can be asserted empty.
            return day == null ? new IntakeHistoryMoment[0] : day.IntakeHistoryMoments
                .Where(m => m.IntakeHistoryMedicines.Any(medicine => medicine.UserMedicineId == product.Id))
                .ToArray();
        }

        private static IntakeHistoryMoment[] TodaysMomentsOf(UserProduct product) => MomentsOf(product, IntakeHistoryDay.GetHistoryDayForToday());

        /// <summary>
        /// Tomorrow is read from ScheduleService's schedule day, whereas today comes from the
        /// history day.
        /// </summary>
        private static IntakeHistoryMoment[] TomorrowsMomentsOf(UserProduct product) => MomentsOf(product, ScheduleService.Instance.GetScheduleDay(Date.Tomorrow));

        [Fact]
        public async Task APrescriptionPutsItsMomentsInTodaysHistory()
        {
            var product = NewProduct("Metformine");
            var morning = NewMoment("Ochtend", 7, 30);
            var evening = NewMoment("Avond", 19, 45);

            // Evening is passed first, yet the history must list morning before evening, by time
            // of day.
            await Prescribe(product, evening, morning);

            var history = TodaysMomentsOf(product);
            Assert.Equal(new[] { (morning.Id, 7, 30), (evening.Id, 19, 45) }, history.Select(m => (m.MomentId, m.Hour, m.Minute)));
            // Each moment holds the product exactly once, with an amount of 1.
            Assert.All(history, m => Assert.Equal(1f, m.IntakeHistoryMedicines.Single().Amount));
            Assert.All(history, m => Assert.Equal("Metformine", m.IntakeHistoryMedicines.Single().Name));
        }

        [Fact]
        public async Task TakingAllMedicineOfAMomentMarksItTakenAndRaisesTheDaysPercentage()
        {
            var product = NewProduct("Omeprazol");
            await Prescribe(product, NewMoment("Vroeg", 0, 0), NewMoment("Laat", 0, 1));
            // The first of today's moments for the product is the 00:00 one.
            var moment = TodaysMomentsOf(product).First();
            var before = IntakeHistoryDay.GetHistoryDayForToday().PercentageMedicineTaken;

            // Every argument is null; the next test shows the first one being called with the
            // stock warning.
            await moment.TakeAllMedicine(null, null, null, null);

            // The caches are cleared so that Get reads the moment back from the database rather
            // than returning the object just changed.
            IntakeHistoryMoment.ClearCache();
            IntakeHistoryProduct.ClearCache();
            var saved = IntakeHistoryMoment.Get(moment.Id);
            Assert.True(saved.AllMedicineTaken());
            // Only the chosen moment is taken, so the 00:01 moment has nothing taken.
            Assert.False(TodaysMomentsOf(product).Last().AnyMedicineTaken);
            Assert.True(IntakeHistoryDay.GetHistoryDayForToday().PercentageMedicineTaken > before);
            // One unit was taken from the starting stock of 10.
            Assert.Equal(9f, product.Stock);
        }

        [Fact]
        public async Task TakingTheStockDownToTheWarningsDaysWarnsWithTheDaysLeft()
        {
            var product = NewProduct("Levothyroxine");
            // Stock 3 with a two-day warning: after one unit is taken, 2 remain, which at one
            // intake a day is 2 days, the number the expected message names.
            product.Stock = 3;
            product.StockNotificationDays = 2;
            product.Save();
            await Prescribe(product, NewMoment("Nuchter", 0, 0));
            string warning = null;

            // The callback keeps only the message and ignores the product and the title.
            await TodaysMomentsOf(product).Single().TakeAllMedicine((p, title, message) => warning = message, null, null, null);

            Assert.Equal("U heeft nog Levothyroxine voor 2 dagen.", warning);
        }

        [Fact]
        public async Task AChangedScheduleRenewsTheMomentsStillAheadAndKeepsThePast()
        {
            var product = NewProduct("Simvastatine");
            // 00:00 is already past on every run, while 23:59 is still ahead unless the test runs
            // in the day's last minute.
            var service = await Prescribe(product, NewMoment("Nacht", 0, 0), NewMoment("Middernacht", 23, 59));

            // Only moments with an amount above zero are doubled before saving again.
            service.MomentData.Where(m => m.Amount > 0).ToList().ForEach(m => m.Amount = 2);
            Assert.Null(await service.Save());

            var history = TodaysMomentsOf(product);
            // The past 00:00 moment keeps amount 1, while the 23:59 moment still ahead is renewed
            // with amount 2.
            Assert.Equal(new[] { (0, 1f), (23, 2f) }, history.Select(m => (m.Hour, m.IntakeHistoryMedicines.Single().Amount)));
            // There must be exactly one intake card for that moment, and its ObjectGuid must point
            // at the renewed history moment.
            var card = Assert.Single(DashboardController.Instance.CardsWhere(c => c.CardType == DashboardCardType.Intake && c.Title == "Middernacht"));
            Assert.Equal(history.Last().Id, card.ObjectGuid);
        }

        [Fact]
        public async Task AWeeklyPrescriptionLeavesTheOtherDaysEmpty()
        {
            var product = NewProduct("Methotrexaat");
            var service = SetUp(product, NewMoment("Wekelijks", 9, 0));
            service.SelectedFrequencyType = IntakeFrequencyType.Weekly;
            var tomorrow = new bool[7];
            // The weekday index counts Monday as 0, so a run on a Sunday sets index 0, for Monday.
            tomorrow[DateTime.Today.AddDays(1).DayOfWeek.ToIntWithMondayAs0()] = true;
            service.SelectedDays = tomorrow;

            Assert.Null(await service.Save());

            Assert.Empty(TodaysMomentsOf(product));
            Assert.NotEmpty(TomorrowsMomentsOf(product));
        }

        [Fact]
        public async Task APrescriptionEndingTodayPlansNothingTomorrow()
        {
            var product = NewProduct("Amoxicilline");
            var service = SetUp(product, NewMoment("Kuur", 0, 2));
            // The end date is today, so the 00:02 moment is planned today but nothing is planned
            // tomorrow.
            service.EndDate = Date.Today;

            Assert.Null(await service.Save());

            Assert.Single(TodaysMomentsOf(product));
            Assert.Empty(TomorrowsMomentsOf(product));
        }
    }
}

using System;
using SelmeTia.Models.UserDB;
using SelmeTia.ViewModels.Schedule;
using Xunit;

namespace SelmeTia.Tests
{
    // A made history 20 to 14 days ago (away from today's history of the other tests) and the day after it, 13 days ago, with a medicine not taken and filled in later.
    [Collection(AnonymousUserDatabaseCollection.Name)]
    public class HistoryStatsTests
    {
        /// <summary>
        /// A static constructor saves the days once for all tests of the class in the shared
        /// database.
        /// </summary>
        static HistoryStatsTests()
        {
            for (var daysAgo = 20; daysAgo >= 14; daysAgo--)
                SaveDay(daysAgo, 0.5, daysAgo == 17 ? new[] { ("Metformine", true), ("Ibuprofen", true), ("Ibuprofen", false) } : new[] { ("Metformine", true) });
            SaveDay(13, 1.5, ("Omeprazol", false));
        }

        // A day with one moment at 8:00 whose medicines were filled in the given hours late, saved as IntakeHistoryController and SetTaken save them (the day as its date, FilledInDate in local time).
        private static void SaveDay(int daysAgo, double hoursLate, params (string name, bool taken)[] medicines)
        {
            var day = new IntakeHistoryDay { Date = Date.Today.AddDays(-daysAgo), ElementCount = 2 };
            day.Save();
            var moment = new IntakeHistoryMoment { HistoryDayId = day.Id, Name = "Ontbijt", Hour = 8, Minute = 0, ElementCount = 1 + medicines.Length };
            moment.Save();
            foreach (var (name, taken) in medicines)
                new IntakeHistoryProduct { HistoryMomentId = moment.Id, Name = name, Amount = 1, Taken = taken, NotTaken = !taken, FilledInDate = DateTime.Today.AddDays(-daysAgo).AddHours(8 + hoursLate) }.Save();
        }

        [Fact]
        public void AdherenceIsTheShareOfTakenMedicinesOnTheDaysOfTheWindow()
        {
            // Seven days of one medicine, with day 17 holding three: 6 + 3 = 9 given, and 8 taken
            // because one Ibuprofen was not.
            Assert.Equal(9, HistoryStats.TotalCount(20, 14));
            Assert.Equal(8, HistoryStats.TotalTakenCount(20, 14));
            Assert.Equal(8 / 9.0, HistoryStats.PercentageTaken(20, 14));
            // Days 16 to 14 hold only taken medicines, so the share is 1.
            Assert.Equal(1.0, HistoryStats.PercentageTaken(16, 14));
        }

        [Fact]
        public void TheLeastTakenMedicineAndDayOfTheWeekAreNamed()
        {
            Assert.Equal("Ibuprofen", HistoryStats.GetMinMedicineTaken(20, 14).Name);

            var day = HistoryStats.GetMinTakenDayOfWeek(20, 14);
            Assert.Equal(DateTime.Today.AddDays(-17).DayOfWeek, day.Day);
            // Each day of the seven-day window falls on a different weekday; day 17's weekday has
            // 2 of 3 taken, and every other weekday has 1 of 1.
            Assert.Equal((2, 3, 2 / 3.0), (day.Taken, day.Total, day.Percentage));
        }

        [Fact]
        public void TheIntakeDelayIsTheTimeFromTheMomentToFillingIn()
        {
            // Every medicine was filled in half an hour after 8:00, 1800 s each, so there is no
            // spread; day 13's 1.5 h lies outside the window.
            Assert.Equal(30 * 60, HistoryStats.AverageIntakeDelay(20, 14));
            Assert.Equal(0, HistoryStats.StdDevIntakeDelay(20, 14));
        }
    }
}

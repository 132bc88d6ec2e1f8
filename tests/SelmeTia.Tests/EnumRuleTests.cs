/*
 * Reads a moment's hour and minute through both the DayOfWeek and the Day overloads, which must
 * agree; Sunday's 13 * 60 + 45 = 825 gives hour 13.
 */
using System;
using SelmeTia.Models;
using SelmeTia.Models.UserDB;
using SelmeTia.Util;
using Xunit;

namespace SelmeTia.Tests
{
    public class EnumRuleTests
    {
        [Fact]
        public void AMomentsTimeOnADayIsTheOneStoredForThatDayMondayFirst()
        {
            // minutes of the day, Monday first
            var helper = new MomentTimeHelper(new[] { 7 * 60, 8 * 60, 9 * 60, 10 * 60, 11 * 60, 12 * 60, 13 * 60 + 45 });

            Assert.Equal(7, helper.GetHour(DayOfWeek.Monday));
            Assert.Equal(13, helper.GetHour(Day.Sunday));
            Assert.Equal(helper.GetMinute(Day.Sunday), helper.GetMinute(DayOfWeek.Sunday));
        }
    }
}

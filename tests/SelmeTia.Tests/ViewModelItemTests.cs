using System;
using System.Collections.Generic;
using SelmeTia.ViewModels.ViewModelItems;
using Xunit;

namespace SelmeTia.Tests
{
    public class ViewModelItemTests
    {
        [Fact]
        public void TimePickerReportsOnlyARealChange()
        {
            var seen = new List<DateTime>();
            var start = new DateTime(2026, 12, 10, 8, 0, 0);
            var picker = new TimePicker(start, seen.Add);

            picker.Date = start;
            picker.Date = start.AddMinutes(30);

            Assert.Equal(new[] { start.AddMinutes(30) }, seen);
        }
    }
}

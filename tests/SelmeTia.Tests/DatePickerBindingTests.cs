using Dramero.SpinnerDatePicker;
using Xunit;

namespace SelmeTia.Tests
{
    // The SpinnerDatePicker binding (004) asks the library, through JNI, in which order a date pattern shows its
    // day, month and year fields: the order of the picker's spinners.
    public class DatePickerBindingTests
    {
        [Fact]
        public void GetDateFormatOrderAnswersTheFieldOrderOfThePattern()
        {
            // Uppercase M is the month field in these patterns; the answer holds one letter per
            // field, in the order the pattern shows them.
            Assert.Equal(new[] { 'd', 'M', 'y' }, ICU.GetDateFormatOrder("dd-MM-yyyy"));
            Assert.Equal(new[] { 'y', 'M', 'd' }, ICU.GetDateFormatOrder("yyyy/MM/dd"));
        }
    }
}

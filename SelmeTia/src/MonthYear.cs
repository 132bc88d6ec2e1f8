using System;
using System.Globalization;

namespace SelmeTia
{
    // The month of a group of pharmacy orders; Invalid stands for no month.
    public readonly record struct MonthYear(int Year, int Month)
    {
        public static readonly MonthYear Invalid = new MonthYear(0, 0);

        // The month's name in the app's language, with the year unless it is left out.
        public string ToString(bool withoutYear)
        {
            // DateTime needs month 1 to 12 and year 1 or more, so Invalid (0, 0) throws here and
            // must be checked first.
            return new DateTime(Year, Month, 1).ToString(withoutYear ? "MMMM" : "MMMM yyyy", new CultureInfo(AppResources.LaunguageCode));
        }
    }
}

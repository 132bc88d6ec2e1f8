using Android.Content;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// Names of the days of the week as the app shows them (Dutch).
    /// </summary>
    public class CalendarHelper
    {
        /// <summary>
        /// Monday comes first: (int)day indexes this array, so Day must run from 0 for Monday to 6
        /// for Sunday. Any other value throws IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] LongNames = { "maandag", "dinsdag", "woensdag", "donderdag", "vrijdag", "zaterdag", "zondag" };

        private readonly Context _context;

        public CalendarHelper(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// The full name of the day: "maandag" … "zondag"
        /// </summary>
        public string LongString(Day day)
        {
            return LongNames[(int)day];
        }
    }
}

/*
 * A date-only value type holding a year, month and day, with equality, ordering, hashing and text
 * forms. DateTime is used at the edges. Implicit conversions from DateTime or an (int, int, int)
 * tuple keep only the three fields. The conversion back to DateTime builds midnight UTC, and
 * AddDays, DayOfWeek, DaysAfter and the readable strings all go through that conversion.
 */
using System.Diagnostics.CodeAnalysis;

// ReSharper disable once CheckNamespace
namespace SelmeTia.ViewModels.Schedule
{
    /// <summary>
    ///     Struct used for representing dates.
    ///     Note that creating an instance will create an in memory copy of the values passed.
    /// </summary>
    [SuppressMessage("ReSharper", "CheckNamespace")]
    public struct Date : System.IComparable
    {
        /// <summary>
        /// The fields are public and mutable, and nothing checks them when set. A value such as
        /// month 13 is stored as is and only throws ArgumentOutOfRangeException once it is
        /// converted to DateTime.
        /// </summary>
        public int Year;
        public int Month;
        public int Day;

        /// <summary>
        /// The local DateTime.Today is only relabelled as Utc, not shifted, and the implicit
        /// conversion then keeps just year, month and day.
        /// </summary>
        public static Date Yesterday => System.DateTime.SpecifyKind(System.DateTime.Today.AddDays(-1), System.DateTimeKind.Utc);

        public static Date Today => System.DateTime.SpecifyKind(System.DateTime.Today, System.DateTimeKind.Utc);

        public static Date Tomorrow => System.DateTime.SpecifyKind(System.DateTime.Today.AddDays(1), System.DateTimeKind.Utc);

        // constructors

        public Date(int year, int month, int day)
        {
            Year = year;
            Month = month;
            Day = day;
        }

        /// <summary>
        /// Parsing uses the invariant culture, any time of day in the string is dropped, and text
        /// that cannot be parsed throws FormatException from DateTime.Parse.
        /// </summary>
        public Date(string dateString)
        {
            var date = System.DateTime.Parse(dateString, System.Globalization.CultureInfo.InvariantCulture);
            Year = date.Year;
            Month = date.Month;
            Day = date.Day;
        }

        // Equality Members

        public override bool Equals(object obj)
        {
            if (obj is Date dateStamp)
            {
                return (Year == dateStamp.Year) && (Month == dateStamp.Month) && (Day == dateStamp.Day);
            }

            return false;
        }

        public static bool operator !=(Date lhs, Date rhs)
        {
            return !lhs.Equals(rhs);
        }

        public static bool operator ==(Date lhs, Date rhs)
        {
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Compares year first, then month, then day, so (1, 12, 31) &lt; (2, 1, 1) is decided at
        /// the year step. Equal dates reach the final return and give false.
        /// </summary>
        public static bool operator <(Date lhs, Date rhs)
        {
            if (lhs.Year < rhs.Year)
            {
                return true;
            }

            if (lhs.Year > rhs.Year)
            {
                return false;
            }

            if (lhs.Month < rhs.Month)
            {
                return true;
            }

            if (lhs.Month > rhs.Month)
            {
                return false;
            }

            if (lhs.Day < rhs.Day)
            {
                return true;
            }

            return false;
        }

        public static bool operator <=(Date lhs, Date rhs)
        {
            return lhs == rhs || lhs < rhs;
        }

        public static bool operator >=(Date lhs, Date rhs)
        {
            return lhs == rhs || lhs > rhs;
        }

        /// <summary>
        /// Defined as the negation of &lt;=, so exactly one of &lt;, == and &gt; holds for any two
        /// values.
        /// </summary>
        public static bool operator >(Date lhs, Date rhs)
        {
            return !(lhs <= rhs);
        }

        public static implicit operator Date (System.DateTime date)
        {
            return new Date
            {
                Year = date.Year,
                Month = date.Month,
                Day = date.Day
            };
        }

        /// <summary>
        /// The tuple is read as (year, month, day), with no validation.
        /// </summary>
        public static implicit operator Date ((int, int, int) date)
        {
            return new Date
            {
                Year = date.Item1,
                Month = date.Item2,
                Day = date.Item3
            };
        }

        /// <summary>
        /// Fields are not zero padded, so (2, 3, 4) prints "2-3-4"; these strings do not sort in
        /// date order.
        /// </summary>
        public override string ToString()
        {
            return $"{Year}-{Month}-{Day}";
        }

        public Date AddDays(int days)
        {
            return ((System.DateTime)this).AddDays(days);
        }

        /// <summary>
        /// Gives whole days between the two dates, truncated toward zero and clamped at -1. If this
        /// is day 10 and date is day 7 of the same month the result is 3; swapped, -3 becomes -1,
        /// so every earlier-than case reads as -1.
        /// </summary>
        public int DaysAfter(Date date)
        {
            return System.Math.Max(-1, (int)(ToDateTime() - date.ToDateTime()).TotalDays);
        }

        /// <summary>
        /// The time-of-day part of DateTime.MaxValue is discarded, leaving only its calendar date.
        /// </summary>
        public static Date MinValue => System.DateTime.MinValue;

        public static Date MaxValue => System.DateTime.MaxValue;

        public System.DayOfWeek DayOfWeek()
        {
            return ((System.DateTime) this).DayOfWeek;
        }

        public string ToReadableString()
        {
            return ((System.DateTime)this).ToReadableString();
        }

        public string ToReadableLongString()
        {
            return ((System.DateTime)this).ToReadableLongString();
        }

        /// <summary>
        /// Invalid field combinations throw here. Every DateTime-based member of this struct
        /// depends on this conversion.
        /// </summary>
        public static implicit operator System.DateTime(Date date)
        {
            return new System.DateTime(date.Year, date.Month, date.Day, 0, 0, 0, System.DateTimeKind.Utc);
        }

        public System.DateTime ToDateTime()
        {
            return this;
        }

        /// <summary>
        /// Combines the same three fields that Equals compares, so equal dates always hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 592158470;
            hashCode = hashCode * -1521134295 + Year.GetHashCode();
            hashCode = hashCode * -1521134295 + Month.GetHashCode();
            hashCode = hashCode * -1521134295 + Day.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Any argument that is not a Date, including null, throws ArgumentException instead of
        /// being ordered.
        /// </summary>
        public int CompareTo(object obj)
        {
            Date other;
            if (obj is Date date)
            {
                other = date;
            }
            else
            {
                throw new System.ArgumentException("Can only compare dates to other dates");
            }

            if (this < other)
                return -1;
            else if (this == other)
                return 0;
            else
                return 1;
        }
    }
}

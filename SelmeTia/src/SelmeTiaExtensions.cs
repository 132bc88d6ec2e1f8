/*
 * Collects helpers used across the app: string checks and Unicode-aware substrings, a check of the
 * Dutch citizen service number, conversions between DateTime and Unix time, Dutch day and month
 * names with relative names for nearby days, colour hex codes and task continuations on the
 * caller's context. The readable date methods build on RelativeDayName and the name tables, and
 * the day methods map between DayOfWeek's Sunday-first numbering and the tables' Monday-first
 * order.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelmeTia.Models.UserDB;
using SelmeTia.ViewModels;
using SmartFormat;

namespace SelmeTia
{
    public static class SelmeTiaExtensions
    {
        /// <summary>
        /// UTC, so subtracting a ToUniversalTime value gives the time since the Unix epoch.
        /// </summary>
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Monday first; ToIntWithMondayAs0 maps DayOfWeek, which starts at Sunday, onto this
        /// order.
        /// </summary>
        private static readonly string[] DayNames = { "maandag", "dinsdag", "woensdag", "donderdag", "vrijdag", "zaterdag", "zondag" };
        /// <summary>
        /// Indexed by month minus 1.
        /// </summary>
        private static readonly string[] MonthNames = { "januari", "februari", "maart", "april", "mei", "juni", "juli", "augustus", "september", "oktober", "november", "december" };

        // In the order of SelmeTiaColor
        private static readonly string[] ColorHex =
        {
            "#9E9E9E", "#212121", "#00897B", "#E0E0E0", "#FFFFFF",
            "#00695C", "#80CBC4", "#7E57C2", "#FF7F6E", "#FFCCBC",
            "#FFB2A8", "#000000", "#616161", "#FF5252", "#69F0AE",
            "#FFD740", "#F5F5F5", "#EFEFF4", "#FFEB3B",
            "#E9967A", "#FAFAFA", "#283593"
        };

        // string

        public static bool IsNullOrEmpty(this string text) => string.IsNullOrEmpty(text);

        public static bool IsNullOrWhiteSpace(this string text) => string.IsNullOrWhiteSpace(text);

        public static bool IsValidEmail(this string email) => Statics.IsValidEmail(email);

        /// <summary>
        /// Null for null or empty text; otherwise the first UTF-16 unit, which can be half of a
        /// surrogate pair.
        /// </summary>
        public static char? FirstCharacter(this string text) => string.IsNullOrEmpty(text) ? (char?)null : text[0];

        public static string CapitalizeFirstCharacter(this string text) => Statics.UppercaseFirst(text);

        /// <summary>
        ///     The first character as the reader sees it: a surrogate pair or a combined character stays whole.
        /// </summary>
        public static string UnicodeSafeFirstCharacter(this string text) => string.IsNullOrEmpty(text) ? null : text.UnicodeSafeSubstring(0, 1);

        /// <summary>
        ///     Substring counted in characters as the reader sees them (text elements), so an emoji is never cut in half.
        /// </summary>
        public static string UnicodeSafeSubstring(this string text, int startIndex, int length) => new StringInfo(text).SubstringByTextElements(startIndex, length);

        /// <summary>
        /// Uses SmartFormat, so named and conditional placeholders work as well as numbered ones.
        /// </summary>
        public static string Fill(this string format, params object[] args) => Smart.Format(format, args);

        /// <summary>
        /// Null and empty text come back unchanged.
        /// </summary>
        public static string AddLinebreakIfNotEmpty(string text) => string.IsNullOrEmpty(text) ? text : text + "\n";

        /// <summary>
        ///     The Dutch citizen service number: 8 or 9 digits that pass the 11-proof.
        /// </summary>
        public static bool IsValidBSN(string bsn)
        {
            // Only 8 or 9 digits pass; signs, spaces and other characters are rejected.
            if (bsn == null || bsn.Length < 8 || bsn.Length > 9 || !bsn.All(char.IsDigit))
                return false;

            // An 8-digit number gets a leading zero, which adds nothing since its weight
            // multiplies 0.
            var digits = bsn.PadLeft(9, '0');
            var sum = 0;
            // Weights 9 down to 2 for the first eight digits, with the last digit subtracted:
            // "111222333" gives 24 + 30 + 15 = 69, minus 3 is 66, a multiple of 11, so it passes.
            for (var i = 0; i < 8; i++)
            {
                sum += (9 - i) * (digits[i] - '0');
            }
            sum -= digits[8] - '0';
            // sum > 0 rejects all zeros, which would otherwise pass as 0 % 11.
            return sum > 0 && sum % 11 == 0;
        }

        // DateTime

        public static double SecondsSince1970(this DateTime dateTime) => Math.Round((dateTime.ToUniversalTime() - Epoch).TotalSeconds, 3);

        /// <summary>
        /// Truncates to whole milliseconds toward zero, while SecondsSince1970 rounds to three
        /// decimals.
        /// </summary>
        public static long MillisecondsSince1970(this DateTime dateTime) => (long)(dateTime.ToUniversalTime() - Epoch).TotalMilliseconds;

        /// <summary>
        /// Compares the date parts only; the Kind of either value is not taken into account.
        /// </summary>
        public static bool IsSameDayAs(this DateTime dateTime, DateTime other) => dateTime.Date == other.Date;

        public static bool IsToday(this DateTime dateTime) => dateTime.IsSameDayAs(DateTime.Today);

        public static bool IsYesterday(this DateTime dateTime) => dateTime.IsSameDayAs(DateTime.Today.AddDays(-1));

        /// <summary>
        ///     "Vandaag", "Gisteren", "Morgen" or the date, e.g. "3 maart 2019".
        /// </summary>
        public static string ToReadableString(this DateTime dateTime)
        {
            // Falls back to day, Dutch month name and year when the date is not today, yesterday
            // or tomorrow.
            return RelativeDayName(dateTime) ?? $"{dateTime.Day} {MonthNames[dateTime.Month - 1]} {dateTime.Year}";
        }

        /// <summary>
        ///     "Vandaag", "Gisteren", "Morgen" or the date with its weekday, e.g. "Zondag 3 maart 2019".
        /// </summary>
        public static string ToReadableLongString(this DateTime dateTime)
        {
            // The weekday from DayNames is lower case; UppercaseFirst capitalizes the start of the
            // combined text, which here is the weekday.
            return RelativeDayName(dateTime) ?? Statics.UppercaseFirst($"{dateTime.DayOfWeek.ToLocalString()} {dateTime.ToReadableString()}");
        }

        /// <summary>
        /// Null for any other day, so the callers fall back to the full date; tomorrow is a fixed
        /// Dutch word while today and yesterday come from TimeResources.
        /// </summary>
        private static string RelativeDayName(DateTime dateTime)
        {
            if (dateTime.IsToday())
                return TimeResources.Today;
            if (dateTime.IsYesterday())
                return TimeResources.Yesterday;
            if (dateTime.IsSameDayAs(DateTime.Today.AddDays(1)))
                return "Morgen";
            return null;
        }

        // DayOfWeek and Day

        public static int ToIntWithMondayAs0(this DayOfWeek dayOfWeek) => ((int)dayOfWeek + 6) % 7;

        /// <summary>
        /// Sunday is 0 in DayOfWeek, so (0 + 6) % 7 = 6 picks "zondag", and Monday 1 becomes 0.
        /// </summary>
        public static string ToLocalString(this DayOfWeek dayOfWeek) => DayNames[dayOfWeek.ToIntWithMondayAs0()];

        /// <summary>
        /// Day value 6 gives (6 + 1) % 7 = 0, DayOfWeek.Sunday, and value 0 gives 1, Monday, the
        /// same Monday-first order used to index DayNames.
        /// </summary>
        public static DayOfWeek WeekDayConvert(this Day day) => (DayOfWeek)(((int)day + 1) % 7);

        public static string ToLocalString(this Day day) => DayNames[(int)day];

        // SelmeTiaColor

        /// <summary>
        ///     The colour as "#RRGGBB".
        /// </summary>
        public static string ToHex(this SelmeTiaColor color) => ColorHex[(int)color];

        // Task

        /// <summary>
        ///     Continues on the synchronization context of the caller (the UI thread when called from it).
        /// </summary>
        public static Task ContinueOnSameThread(this Task task, Action<Task> continuation) => task.ContinueWith(continuation, CallersScheduler);

        /// <summary>
        /// Same as the Task overload, for a task with a result.
        /// </summary>
        public static Task ContinueOnSameThread<T>(this Task<T> task, Action<Task<T>> continuation) => task.ContinueWith(continuation, CallersScheduler);

        /// <summary>
        /// ContinueWith here returns a Task&lt;Task&gt;; Unwrap makes the returned task finish only
        /// when the task returned by the continuation does.
        /// </summary>
        public static Task ContinueOnSameThread<T>(this Task<T> task, Func<Task<T>, Task> continuation) => task.ContinueWith(continuation, CallersScheduler).Unwrap();

        /// <summary>
        /// Read when the extension is called, so the caller's synchronization context is captured;
        /// without one the current scheduler is used.
        /// </summary>
        private static TaskScheduler CallersScheduler => SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current;
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using SelmeTia.Models.UserDB;

namespace SelmeTia
{
    public static class Statics
    {
        /// <summary>
        ///     Set by the platform: returns the methods on the current call stack (used to find the API call of a request).
        /// </summary>
        public static Func<List<MethodBase>> _stackTraceGetter;

        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        ///     The first moment at or after startTime that falls on the given weekday at hour:minute.
        /// </summary>
        public static DateTime GetNextOccurrence(DayOfWeek dayOfWeek, int hour, int minute, DateTime startTime)
        {
            // Adding 7 keeps the value non-negative before the modulo. Example: start on Friday
            // (5), target Monday (1): (1 - 5 + 7) % 7 = 3 days ahead.
            var daysAhead = ((int)dayOfWeek - (int)startTime.DayOfWeek + 7) % 7;
            var day = startTime.Date.AddDays(daysAhead);
            // Keeps startTime.Kind so the comparison below is between times of the same kind.
            var occurrence = new DateTime(day.Year, day.Month, day.Day, hour, minute, 0, startTime.Kind);
            // On the same weekday, a time earlier than startTime moves one week on; an equal time
            // counts as this occurrence.
            return occurrence < startTime ? occurrence.AddDays(7) : occurrence;
        }

        public static void LogTimeStamp(string message)
        {
            Logger.Log($"{DateTime.Now:HH:mm:ss.fff} {message}");
        }

        public static Day WeekDayConvert(this DayOfWeek dayOfWeek)
        {
            // Relies on Day being numbered from Monday = 0.
            return (Day)dayOfWeek.ToIntWithMondayAs0();
        }

        public static bool IsValidEmail(string email)
        {
            // Null gives false instead of throwing.
            return email != null && EmailRegex.IsMatch(email);
        }

        public static string UppercaseFirst(string text)
        {
            // Null and empty strings come back unchanged.
            return string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);
        }
    }
}

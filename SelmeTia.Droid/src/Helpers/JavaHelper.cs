using System;
using Java.Util;

namespace SelmeTia.Droid.Helpers
{
	public static class JavaHelper
	{
		/// <summary>
		/// Builds a Calendar from the DateTime's wall-clock fields in the device's default time
		/// zone. Its Kind is ignored. Year plus DayOfYear fix the date, so Month need not be set.
		/// Seconds are always 0, so 08:30:45 becomes 08:30:00.
		/// </summary>
		public static Calendar DateTimeToCal(this DateTime datetime)
		{
			Calendar cal = Calendar.Instance;
			cal.Set(CalendarField.Year, datetime.Year);
			cal.Set(CalendarField.DayOfYear, datetime.DayOfYear);
			cal.Set(CalendarField.HourOfDay, datetime.Hour);
			cal.Set(CalendarField.Minute, datetime.Minute);
			cal.Set(CalendarField.Second, 0);
			return cal;
		}


		/// <summary>
		/// Konvertiert die Millisekunden, die die JAVA-Funktion Tick() liefert in
		/// ein entsprechendes DateTime Objekt, das in Lokalzeit dargestellt wird.
		/// </summary>
		/// <remarks>Das Ergebnis ist kein UTC, die Zeitzonen werden in C#-DateTime-Objekten ignoriert</remarks>
		public static DateTime JavaMillisToDateTime(long millis, DateTimeKind dateTimeKind = DateTimeKind.Local)
		{
			// Calendar.Instance uses the device's default time zone, so the fields read here are
			// local wall-clock values whatever Kind is passed. Java months are 0-based: January
			// comes back as 0 and becomes month 1.
			var calendar = Calendar.Instance;
			calendar.TimeInMillis = millis;
			var day = calendar.Get(CalendarField.DayOfMonth);
			var month = calendar.Get(CalendarField.Month) + 1;
			var year = calendar.Get(CalendarField.Year);
			var hour = calendar.Get(CalendarField.HourOfDay);
			var minute = calendar.Get(CalendarField.Minute);
			var second = calendar.Get(CalendarField.Second);
			var millisecond = calendar.Get(CalendarField.Millisecond);
			return new DateTime(year, month, day, hour, minute, second, millisecond, dateTimeKind);
		}
	}
}

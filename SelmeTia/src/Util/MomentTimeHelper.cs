/*
 * Holds one time per weekday as minutes since midnight, indexed with Monday as 0, and derives
 * hours, minutes, the most common time and a display string from that array.
 */
using System;
using System.Linq;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Util
{
	public class MomentTimeHelper
	{
		public readonly int[] TimeOfDay;

		public MomentTimeHelper(int timeOfDay)
		{
			TimeOfDay = new[]
			{
				timeOfDay, timeOfDay, timeOfDay, timeOfDay, timeOfDay, timeOfDay, timeOfDay
			};
		}

		/// <summary>
		/// Without copyValues the caller's array is kept, so later changes to it show through here.
		/// </summary>
		public MomentTimeHelper(int[] timeOfDay, bool copyValues = false)
		{
			if (copyValues)
			{
				TimeOfDay = new int[timeOfDay.Length];
				timeOfDay.CopyTo(TimeOfDay, 0);
			}
			else
			{
				TimeOfDay = timeOfDay;
			}
		}

		public bool HasConstantTime => TimeOfDay.All(t => t.Equals(TimeOfDay[0]));

		public int GetFirstMinute => TimeOfDay.Min() % 60;

		public int GetLastMinute => TimeOfDay.Max() % 60;

		public int GetFirstHour => TimeOfDay.Min() / 60;

		public int GetLastHour => TimeOfDay.Max() / 60;

		/// <summary>
		/// On a tie the first-appearing value wins, because GroupBy keeps order and
		/// OrderByDescending is stable.
		/// </summary>
		public int UsualTime => TimeOfDay.GroupBy(value => value)
			.OrderByDescending(group => group.Count()).First().First();

		/// <summary>
		/// For [480, 480, 480, 480, 480, 600, 1230] this gives "08:00 - 20:30", using the earliest
		/// and latest times rather than each part's own minimum.
		/// </summary>
		public string TimeString => !HasConstantTime
			? $"{GetFirstHour:00}:{GetFirstMinute:00} - {GetLastHour:00}:{GetLastMinute:00}"
			: $"{GetHour():00}:{GetMinute():00}";

		public int GetHour(DayOfWeek dayOfWeek) => GetHour((Day) dayOfWeek.ToIntWithMondayAs0());

		public int GetHour(Day day = Day.Monday) => TimeOfDay[(int) day % TimeOfDay.Length] / 60;

		public int GetMinute(DayOfWeek dayOfWeek) => GetMinute((Day) dayOfWeek.ToIntWithMondayAs0());

		public int GetMinute(Day day = Day.Monday) => TimeOfDay[(int) day % TimeOfDay.Length] % 60;
	}
}

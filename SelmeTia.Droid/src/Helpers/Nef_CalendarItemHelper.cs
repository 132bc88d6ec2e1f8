using Android.Support.V4.View;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Widget;
using SelmeTia.Models.UserDB;
using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.Support.V4.Content;
using Android.Graphics;


namespace SelmeTia.Droid.Helpers
{
	/// <summary>
	/// Pairs one calendar day with its timeline entries. The empty constructor leaves Items null
	/// and Date at DateTime.MinValue.
	/// </summary>
	public class Nef_CalendarItemHelper
	{
		public Nef_CalendarItemHelper(DateTime date, List<TimeLineEntry> items)
		{
			Date = date;
			Items = items;
		}

		public Nef_CalendarItemHelper() { }

		//Use this to set the Datetime of a calendar Item
		public DateTime Date { get; set; }

		//use this to set Items Associated with the calendarday
		public List<TimeLineEntry> Items { get; set; }
	}
}

/*
 * Titles a day header of the intake schedule relative to today, or else with its Dutch weekday and
 * date.
 */
using System;
using System.Globalization;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace SelmeTia.Droid.Components.Intake.ViewHolders
{
    /// <summary>
    /// The day above the moments of the intake schedule.
    /// </summary>
    public class DayViewHolder : RecyclerView.ViewHolder
    {
        private static readonly CultureInfo Dutch = new CultureInfo("nl-NL");

        private readonly TextView _txtTitle;

        public DayViewHolder(View itemView) : base(itemView)
        {
            _txtTitle = itemView.FindViewById<TextView>(Resource.Id.txtTitle);
        }

        public void OnBind(DateTime date)
        {
            _txtTitle.Text = DayTitle(date);
        }

        public static string DayTitle(DateTime date)
        {
            // Only calendar days count, so the time of day never changes the title. Other days are
            // written as weekday, day number and month name in nl-NL, whose names start in lower
            // case, hence the capital first letter.
            var days = (date.Date - DateTime.Today).Days;
            switch (days)
            {
                case -1:
                    return "Gisteren";
                case 0:
                    return "Vandaag";
                case 1:
                    return "Morgen";
                default:
                    var title = date.ToString("dddd d MMMM", Dutch);
                    return char.ToUpper(title[0]) + title.Substring(1);
            }
        }
    }
}

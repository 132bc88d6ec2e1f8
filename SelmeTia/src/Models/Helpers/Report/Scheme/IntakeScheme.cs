/*
 * Report section that lists scheduled intake days over a number of weeks. Weeks is set first, then
 * Fill asks ScheduleController for that many weeks and wraps each returned day in a ReportDay.
 * Only IntakeDays is meant to reach the JSON output.
 */
using SelmeTia.Controllers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelmeTia.Models.Helpers.Report.Scheme
{
    public class IntakeScheme : ReportObject
    {
        public override string Title => AppResources.IntakeSchemeTitle;

        public override string SubTitle
        {
            get
            {
                // The plural word is used only above one, so Weeks 4 gives "4 " plus the plural
                // text, while 1 and 0 both use the singular.
                if (Weeks > 1)
                {
                    return Weeks.ToString() + " " + AppResources.weeks;
                }
                else
                {
                    return Weeks.ToString() + " " + AppResources.week;
                }
            }
        }

        [JsonIgnore]
        public int Weeks { private get; set; }

        public List<ReportDay> IntakeDays { get; set; }

        public void Fill()
        {
            var schedule = ScheduleController.getSchedule(Weeks);
            // Each Fill starts a new list, so calling it twice replaces the days instead of adding
            // to them.
            IntakeDays = new List<ReportDay>();
            foreach (var day in schedule)
            {
                IntakeDays.Add(new ReportDay(day));
            }
        }
    }
}

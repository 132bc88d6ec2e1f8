/*
 * Assembles an adherence report from report objects and then fills it. AddObject keeps only an
 * IntakeScheme, and Fill then asks that scheme to load its days. GenerateAdherenceReport sets the
 * scheme to four weeks before filling.
 */
using SelmeTia.Models.Helpers.Report.History;
using SelmeTia.Models.Helpers.Report.Scheme;
using Newtonsoft.Json;

namespace SelmeTia.Models.Helpers.Report
{
    public class Report
    {
        [JsonIgnore]
        private IntakeScheme IntakeScheme;

        public void AddObject(ReportObject reportObject)
        {
            // Only an IntakeScheme is stored; any other ReportObject passed in is dropped, and a
            // later scheme replaces an earlier one.
            if (reportObject is IntakeScheme intakeScheme)
            {
                this.IntakeScheme = intakeScheme;
            }
        }

        public void Fill()
        {
            IntakeScheme?.Fill();
        }

        public static Report GenerateAdherenceReport()
        {
            var report = new Report();

            var historyObject = new HistoryObject();
            report.AddObject(historyObject);
            var intakescheme = new IntakeScheme();
            // Weeks has to be set before Fill runs, because Fill passes it to the schedule lookup.
            intakescheme.Weeks = 4;
            report.AddObject(intakescheme);

            report.Fill();
            return report;
        }
    }
}

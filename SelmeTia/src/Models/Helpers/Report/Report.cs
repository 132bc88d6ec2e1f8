/*
 * Builds a report holding at most one intake scheme and one history object, then has each fill
 * itself. AddObject sorts objects by runtime type, so a later object replaces an earlier one of
 * the same kind. GenerateAdherenceReport adds a history object and a four-week scheme, then fills.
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
        [JsonIgnore]
        private HistoryObject HistoryObject;

        public void AddObject(ReportObject reportObject)
        {
            // Objects that are neither kind are dropped without error.
            if (reportObject is IntakeScheme intakeScheme)
            {
                this.IntakeScheme = intakeScheme;
            }
            else if (reportObject is HistoryObject historyObject)
            {
                this.HistoryObject = historyObject;
            }
        }

        public void Fill()
        {
            // A part that was never added is null and is skipped.
            IntakeScheme?.Fill();
            HistoryObject?.Fill();
        }

        public static Report GenerateAdherenceReport()
        {
            var report = new Report();

            var historyObject = new HistoryObject();
            report.AddObject(historyObject);
            var intakescheme = new IntakeScheme();
            intakescheme.Weeks = 4;
            report.AddObject(intakescheme);

            // Fill runs after both parts are added, so each gets filled.
            report.Fill();
            return report;
        }
    }
}

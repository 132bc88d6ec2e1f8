/*
 * Report section that lists every medicine with history rows from 28 days ago up to two days
 * ahead, each filled with its moments and intakes. DISTINCT in the query applies to name, brand,
 * own flag, amount and unit together, so one name can come back in several rows; Fill keeps only
 * the first row per name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Models.Helpers.Report.History
{
    public class HistoryObject : ReportObject
    {
        [JsonProperty(PropertyName = "medicines")]
        private List<HistoryMedicine> Medicines { get; set; }

        public override string SubTitle => "";

        public override string Title => AppResources.HistoryObjectTitle;

        private static string query =
            "SELECT DISTINCT p.Name AS Name, Brand, p.IsOwnProduct AS Own, Amount, p.UnitType AS Unit " +
            "FROM (HistoryMedicine p " +
            "INNER JOIN HistoryMoment m " +
            "ON p.HistoryMomentId = m.ID) " +
            "INNER JOIN HistoryDay d " +
            "ON m.HistoryDayId = d.ID " +
                "WHERE d.Date >= ? AND (d.Date + m.Hour * 3600 + m.Minute * 60) <= ? ";

        public void Fill()
        {
            var start = System.DateTime.Today.AddDays(-28);

            var result = IntakeHistoryProduct.Query<HistoryMedicine>(query, start.SecondsSince1970(), System.DateTime.Today.AddDays(2).SecondsSince1970());

            var dictionary = new Dictionary<string, HistoryMedicine>();

            foreach (var medicine in result)
            {
                // Fill runs only for the first row of each name, so later rows with the same name
                // but a different amount or unit are dropped.
                if (!dictionary.ContainsKey(medicine.Name))
                {
                    dictionary.Add(medicine.Name, medicine);
                    medicine.Fill();
                }
            }

            // The list is rebuilt on each Fill, so repeated calls replace it rather than append to
            // it.
            Medicines = new List<HistoryMedicine>();

            foreach (var o in dictionary)
            {
                Medicines.Add(o.Value);
            }
        }
    }
}

/*
 * Builds a JSON report tree from intake history: each ReportDay wraps its moments, and each
 * ReportMoment wraps the medicines taken at that time. Every constructor copies the fields it
 * needs and builds its child objects at once. Newtonsoft serializes the protected properties
 * because they carry JsonProperty.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using SelmeTia.Models.UserDB;

namespace SelmeTia
{
    public class ReportDay
    {
        [JsonProperty(PropertyName = "date")]
        protected DateTime Date { get; set; }

        [JsonProperty(PropertyName = "moments")]
        protected List<ReportMoment> Moments { get; set; }

        /// <summary>
        /// Copies the date, then wraps each history moment in order, giving one ReportMoment per
        /// moment.
        /// </summary>
        public ReportDay(IntakeHistoryDay historyDay)
        {
            Date = historyDay.Date;
            Moments = new List<ReportMoment> { };
            foreach (IntakeHistoryMoment moment in historyDay.IntakeHistoryMoments)
            {
                Moments.Add(new ReportMoment(moment));
            }
        }
    }

    public class ReportMedicine
    {
        [JsonProperty(PropertyName = "name")]
        protected string Name { get; set; }
        [JsonProperty(PropertyName = "brand")]
        protected string Brand { get; set; }
        [JsonProperty(PropertyName = "own")]
        protected bool Own { get; set; }
        /// <summary>
        /// Written under the key "quantity" even though the property is named Amount.
        /// </summary>
        [JsonProperty(PropertyName = "quantity")]
        protected float Amount { get; set; }
        [JsonProperty(PropertyName = "unit")]
        protected string Unit { get; set; }
        [JsonProperty(PropertyName = "strength")]
        protected string Strength { get; set; }
        [JsonProperty(PropertyName = "productGuid")]
        public string ProductGuid { get; set; }
        [JsonProperty(PropertyName = "articleGuid")]
        public string ArticleGuid { get; set; }


        public ReportMedicine(IntakeHistoryProduct historyMedicine)
        {
            Name = historyMedicine.Name;
            Brand = historyMedicine.Brand;
            Own = historyMedicine.IsOwnProduct;
            Amount = historyMedicine.Amount;
            Unit = historyMedicine.UnitType;
            Strength = historyMedicine.Strength;
            // LoadChildren is called before Product is checked. When Product is still null, both
            // guids stay null and serialize as null.
            historyMedicine.LoadChildren();
            if (historyMedicine.Product != null)
            {
                ProductGuid = historyMedicine.Product.productGuid;
                ArticleGuid = historyMedicine.Product.articleGuid;
            }
        }
    }

    public class ReportMoment
    {
        [JsonProperty(PropertyName = "name")]
        protected string Name { get; set; }
        [JsonProperty(PropertyName = "hour")]
        protected int Hour { get; set; }
        [JsonProperty(PropertyName = "minute")]
        protected int Minute { get; set; }
        [JsonProperty(PropertyName = "medicines")]
        protected List<ReportMedicine> Medicines { get; set; }

        /// <summary>
        /// Copies the moment's name and time, then wraps each medicine in order. Each
        /// ReportMedicine calls LoadChildren on its product.
        /// </summary>
        public ReportMoment(IntakeHistoryMoment historyMoment)
        {
            Name = historyMoment.Name;
            Hour = historyMoment.Hour;
            Minute = historyMoment.Minute;
            Medicines = new List<ReportMedicine> { };
            foreach (IntakeHistoryProduct medicine in historyMoment.IntakeHistoryMedicines)
            {
                Medicines.Add(new ReportMedicine(medicine));
            }
        }
    }
}

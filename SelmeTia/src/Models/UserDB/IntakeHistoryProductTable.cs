/*
 * Declares the stored columns of a history product row in the HistoryMedicine table. The subclass
 * adds loading and behaviour, and its raw queries use this table name and HistoryMomentId.
 */
using System;
using SelmeTia.Controllers;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace SelmeTia.Models.UserDB
{
    [JsonObject(Title = "HistoryMedicine")]
    public class IntakeHistoryProductTable : SynchedBase<IntakeHistoryProduct, IntakeHistoryProductTable, IntakeHistoryProductTable.Child>
    {
        static IntakeHistoryProductTable()
        {
            TableName = "HistoryMedicine";
        }
        /// <summary>
        /// Links the row to its history moment. UserMedicineId links to the user product without a
        /// declared foreign key.
        /// </summary>
        [ForeignKey(typeof(IntakeHistoryMoment))]
        public string HistoryMomentId { get; set; }
        public string UserMedicineId { get; set; }
        public float Amount { get; set; }
        public bool Taken { get; set; }
        public bool NotTaken { get; set; }
        public DateTime FilledInDate { get; set; }
        public DateTime FilledInRegistrationDate { get; set; }
        public string Name { get; set; }
        public string Brand { get; set; }
        public string Color { get; set; }
        public string UnitType { get; set; }
        public string Strength { get; set; }
        public bool IsOwnProduct { get; set; }
        public bool? EditAmountsOnIntake { get; set; }

        /// <summary>
        /// Left empty here; the subclass override does the loading.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
        }


        public enum Child
        {
            IntakeHistoryMoment,
            UserProduct
        }
    }
}

/*
 * Declares the stored columns of a prescription and the Child kinds that Prescription can load;
 * the class name serves as both table name and JSON title.
 */
using SelmeTia.ViewModels.Schedule;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using SelmeTia.Models.Intakes;

namespace SelmeTia.Models.UserDB.Schedule
{
    [JsonObject(Title = Title)]
    public class PrescriptionTable : SynchedBase<Prescription, PrescriptionTable, PrescriptionTable.Child>, IPrescription
    {
        const string Title = nameof(Prescription);

        static PrescriptionTable()
        {
            TableName = Title;
        }


        public string UserProductId { get; set; }

        /// <summary>
        /// Start and end dates are held as milliseconds since the epoch; Prescription turns them
        /// into Date values.
        /// </summary>
        public long _startDateMillis { get; set; }

        public long _endDateMillis { get; set; }

        /// <summary>
        /// iCalendar text that Prescription.Calendar parses.
        /// </summary>
        public string _serializedCalendar { get; set; }

        public long _cachedOccurrenceCountMillis { get; set; }

        public int _cachedOccurrenceCount { get; set; }

        /// <summary>
        /// If true, the amounts can be changed at intake
        /// </summary>
        public bool? EditAmountsOnIntake { get; set; }

        public enum Child
        {
            UserProduct,
            Doses
        };

        /// <summary>
        /// Loads nothing here; Prescription overrides it to load the user product and the doses.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
        }
    }

}

/*
 * Persisted intake record, storing its name, icon, notification and alarm flags, creation time and
 * saved medicine count. It is registered under the table name Intake, which the joins in
 * HistoryStats use.
 */
using Newtonsoft.Json;
using SQLite;
using SelmeTia.Models.Intakes;
using System;

namespace SelmeTia.Models.UserDB
{
    [JsonObject(Title = "Intake")]
    public class IntakeTable : SynchedBase<Intake, IntakeTable, IntakeTable.Child>
    {
        /// <summary>
        /// Assigns TableName once, before the type's first use.
        /// </summary>
        static IntakeTable()
        {
            TableName = "Intake";
        }

        public string Name { get; set; }

        public IconType IconType { get; set; }

        public bool NotificationsEnabled { get; set; }

        public DateTime CreatedAt { get; set; }

        public bool IsAskedForAlarms { get; set; }

        public int? SavedMedicineCount { get; set; }

        public enum Child
        {
            IntakeMoments
        }

        protected override void LoadChild(Child child, bool selfIsSaved)
        {
        }
    }
}

/*
 * Declares the stored columns of an intake moment in the IntakeMoment table: its parent intake,
 * its weekday, and its hour and minute.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SelmeTia.Models.UserDB
{
    [JsonObject(Title = "IntakeMoment")]
    public class IntakeMomentTable : SynchedBase<IntakeMoment, IntakeMomentTable, IntakeMomentTable.Child>
    {
        [ForeignKey(typeof(Intake)), Indexed]
        public string IntakeId { get; set; }
        public Day Day { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }

        static IntakeMomentTable()
        {
            TableName = "IntakeMoment";
        }

        protected override void LoadChild(Child child, bool selfIsSaved)
        {
        }

        /// <summary>
        /// Names the relations that IntakeMoment loads in its LoadChild override.
        /// </summary>
        public enum Child
        {
            MedicineAmounts,
            IntakeHistoryMoments,
            Intake
        }

    }
}

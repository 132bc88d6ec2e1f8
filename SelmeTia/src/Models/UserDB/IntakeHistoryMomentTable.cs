/*
 * Declares the stored columns of the synced HistoryMoment table and the Child values for the day,
 * products and moment; the static constructor sets TableName, and LoadChild here loads nothing, so
 * IntakeHistoryMoment's override does the loading.
 */
using SelmeTia.Models.Intakes;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace SelmeTia.Models.UserDB
{
    [JsonObject(Title = "HistoryMoment")]
    public class IntakeHistoryMomentTable : SynchedBase<IntakeHistoryMoment, IntakeHistoryMomentTable, IntakeHistoryMomentTable.Child>
    {
        static IntakeHistoryMomentTable()
        {
            TableName = "HistoryMoment";
        }

        /// <summary>
        /// IntakeHistoryMoment.Save fills this from its day before saving.
        /// </summary>
        [ForeignKey(typeof(IntakeHistoryDay))]
        public string HistoryDayId { get; set; }
        public string Name { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }
        public IconType Icon { get; set; }
        public int ElementCount { get; set; }
        public string IntakeMomentId { get; set; }
        public string MomentId { get; set; }

        protected override void LoadChild(Child child, bool selfIsSaved)
        {
        }

        public enum Child
        {
            IntakeHistoryDay,
            IntakeHistoryProducts,
            Moment
        }
    }
}

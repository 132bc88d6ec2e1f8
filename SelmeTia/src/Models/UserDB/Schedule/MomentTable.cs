/*
 * Defines a persisted moment record with a name, an icon, a serialized time-of-day string and two
 * notification flags. The static constructor sets the table name to the same title used for JSON,
 * so both use one name.
 */
using SelmeTia.Controllers;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.ViewModels.Schedule;
using SelmeTia.Util;
using Newtonsoft.Json;
using SQLite;

namespace SelmeTia.Models.UserDB.Schedule
{
    [JsonObject(Title = Title)]
    public class MomentTable : SynchedBase<Moment, MomentTable, MomentTable.Child>, IMoment
    {
        private const string Title = "Moment";
        public string Name { get; set; }
        public string _serializedTimeOfDayInMinutes { get; set; }
        public IconType Icon { get; set; }
        public bool NotificationsEnabled { get; set; }
        public bool IsAskedForAlarms { get; set; }

        static MomentTable()
        {
            TableName = Title;
        }

        public enum Child
        {
            MomentDoses
        }

        /// <summary>
        /// MomentDoses is the only declared child kind, but this override loads nothing for it or
        /// for any other value.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
        }
    }
}

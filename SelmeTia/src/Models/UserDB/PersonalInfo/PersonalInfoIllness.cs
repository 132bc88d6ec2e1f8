/*
 * Defines one illness entry, made up of a description and a PersonalInfoId link. It is persisted
 * through SynchedBase. The PersonalInfo reference is left out of JSON. LoadChild fills that
 * reference from the shared PersonalInfo.Instance, so every illness points at the same in-memory
 * user record whatever PersonalInfoId holds.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SelmeTia.Models.UserDB.PersonalInfo;

namespace SelmeTia.Models.UserDB.PersonalInfo
{
    public class PersonalInfoIllness : SynchedBase<PersonalInfoIllness, PersonalInfoIllness, PersonalInfoIllness.Child>
    {
        #region API values

        #region Local db fields

        public string PersonalInfoId { get; set; }

        #endregion

        public string Description { get; set; }

        #endregion
        #region Local objects

        [JsonIgnore]
        public PersonalInfo PersonalInfo { get; set; }


        public enum Child { PersonalInfo }

        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            switch (child)
            {
                case Child.PersonalInfo:
                    this.PersonalInfo = PersonalInfo.Instance;
                    break;
                default:
                    break;
            }
        }

        #endregion
    }
}

/*
 * Stores an emergency contact's name and phone number, linked to the user by PersonalInfoId. It is
 * persisted through Base. The PersonalInfo reference is excluded from both SQLite and JSON.
 * LoadChild(Child), a public method and not an override, sets that reference to the shared
 * PersonalInfo.Instance.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SelmeTia.Models.UserDB.PersonalInfo
{
    public class PersonalInfoEmergencyContact : Base<PersonalInfoEmergencyContact>
    {
        public enum Child { PersonalInfo }

        public void LoadChild(Child child)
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


        #region Local objects
        [JsonIgnore]
        [Ignore]
        public PersonalInfo PersonalInfo { get; set; }
        
        #endregion

        public string PersonalInfoId { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
    }
}

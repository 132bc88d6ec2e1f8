/*
 * Declares the stored columns of the synced PersonalInfo table: names, address, insurance, body
 * data, notes, tags and several values kept as serialized strings. The static constructor sets
 * TableName once for the type, and Child names the related lists (practitioners, allergies,
 * illnesses, emergency contacts and lab results). LoadChild here loads nothing for any Child
 * value.
 */
using System;
using Newtonsoft.Json;

namespace SelmeTia.Models.UserDB.PersonalInfo
{
    [JsonObject(Title = "PersonalInfo")]
    public class PersonalInfoTable : SynchedBase<PersonalInfo, PersonalInfoTable, PersonalInfoTable.Child>
    {
        static PersonalInfoTable()
        {
            TableName = "PersonalInfo";
        }

        public PersonalInfoTable()
        {
        }

        /// <summary>
        /// Does nothing for every Child value.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
        }

        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public Gender Gender { get; set; }
        public DateTime BirthDate { get; set; }
        public string Email { get; set; }
        public string Street { get; set; }
        /// <summary>
        /// Nullable, so an unknown house number stays null instead of 0.
        /// </summary>
        public int? HouseNumber { get; set; }
        public string HouseNumberAddition { get; set; }
        public string Zipcode { get; set; }
        public string City { get; set; }
        public string InsuranceName { get; set; }
        public string InsuranceNumber { get; set; }
        public string SentianceId { get; set; }
        public string SentianceUserToken { get; set; }
        public string BloodType { get; set; }
        /// <summary>
        /// Nullable like HouseNumber, so a missing length or weight is told apart from 0.
        /// </summary>
        public int? Length { get; set; }
        public double? Weight { get; set; }
        public bool Pregnant { get; set; }
        /// <summary>
        /// Kept as raw text in one column; this class does not parse it.
        /// </summary>
        public string _serializedNEF_Attack_UserTypes { get; set; }
        public string Notes { get; set; }
        public string _userTags { get; set; }

        /// <summary>
        /// These columns hold serialized text; this class stores and returns the strings unchanged.
        /// </summary>
        public string _serializedSelectedPharmacy { get; set; }
        public string _serializedPharmacyServicesEnabled { get; set; }
        public string _serializedConfigurationOptionsSettings { get; set; }
        public string _serializedPharmacyServicesNotSeenYet { get; set; }
        public string _serializedPharmacySelectedDates { get; set; }

        public enum Child
        {
            Practitioners,
            Allergies,
            Illnesses,
            EmergencyContacts,
            LabResults
        }
    }
}

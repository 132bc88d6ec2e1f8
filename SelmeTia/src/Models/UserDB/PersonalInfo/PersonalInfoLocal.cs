using System;

namespace SelmeTia.Models.UserDB.PersonalInfo
{
    /// <summary>
    /// The personal info as it was kept in the local database before it moved to <see cref="PersonalInfo"/>;
    /// only read by the migration that moves it over.
    /// </summary>
    public class PersonalInfoLocal : Base<PersonalInfoLocal>
    {
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Not nullable, so a missing birth date reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime BirthDate { get; set; }
        public string Email { get; set; }
        public string Street { get; set; }
        /// <summary>
        /// Nullable so an unknown house number stays null instead of reading as 0.
        /// </summary>
        public int? HouseNumber { get; set; }
        public string HouseNumberAddition { get; set; }
        public string Zipcode { get; set; }
        public string City { get; set; }
        public string InsuranceNumber { get; set; }
    }
}

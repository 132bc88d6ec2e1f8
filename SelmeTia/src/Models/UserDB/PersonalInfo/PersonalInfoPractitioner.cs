/*
 * Stores one practitioner entry linked to the user's personal info, synchronised through the same
 * synced base class as lab results. LoadChild attaches the shared personal info instance.
 * FromHealthcareProvider copies a provider's name, type (as Specialism), city and AgbCode, and
 * leaves organisation, email and phone number null.
 */
using System;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace SelmeTia.Models.UserDB.PersonalInfo
{
	public class PersonalInfoPractitioner : SynchedBase<PersonalInfoPractitioner, PersonalInfoPractitioner, PersonalInfoPractitioner.Child>, IPersonalInfoPractitioner
	{
		public enum Child
		{
			PersonalInfo
		}

		public PersonalInfoPractitioner() {}

		protected override void LoadChild(Child child, bool selfIsSaved)
		{
            switch (child)
            {
                case Child.PersonalInfo:
                    PersonalInfo = PersonalInfo.Instance;
                    break;
            }
		}

		[JsonIgnore]
		public PersonalInfo PersonalInfo { get; set; }

		public string PersonalInfoId { get; set; }

        public string Name { get; set; }

        public string Specialism { get; set; }

        public string Organisation { get; set; }

        public string City { get; set; }

        public string Email { get; set; }

        public string Phonenumber { get; set; }

        public string AgbCode { get; set; }

		/// <summary>
		/// The new entry is not saved and has neither PersonalInfoId nor PersonalInfo set.
		/// </summary>
		public static PersonalInfoPractitioner FromHealthcareProvider(Api.HealthcareProvider provider)
		{
			return new PersonalInfoPractitioner
			{
				Name = provider.Name,
				Specialism = provider.Type,
				City = provider.City,
				AgbCode = provider.AgbCode
			};
		}


	}
}

/*
 * Holds the patient data sent with an Order or returned as OrderInfo.UserInfo, serialized by
 * Json.NET under camelCase keys. Gender is kept as an enum and reaches JSON only through the
 * string property _genderString, which converts between the enum and the texts "Male" and
 * "Female".
 */
using Newtonsoft.Json;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public class Patient
        {
            [JsonProperty(PropertyName = "name")]
            public string Name { get; set; }

            [JsonProperty(PropertyName = "firstName")]
            public string FirstName { get; set; }

            [JsonProperty(PropertyName = "middleName")]
            public string MiddleName { get; set; }

            [JsonProperty(PropertyName = "lastName")]
            public string LastName { get; set; }

            /// <summary>
            /// Kept as text. Order fills it as day-month-year, or as an empty string when no birth
            /// date is known.
            /// </summary>
            [JsonProperty(PropertyName = "dateOfBirth")]
            public string DateOfBirth { get; set; }

            [JsonProperty(PropertyName = "BSN")]
            public string BSN { get; set; }

            [JsonProperty(PropertyName = "patientNumber")]
            public string PatientNumber { get; set; }

            [JsonProperty(PropertyName = "email")]
            public string Email { get; set; }

            [JsonProperty(PropertyName = "patientReceivesOrder")]
            public bool SendCopy { get; set; }

            [JsonProperty(PropertyName = "streetName")]
            public string StreetName { get; set; }

            /// <summary>
            /// Nullable, so a missing house number is sent as null rather than 0.
            /// </summary>
            [JsonProperty(PropertyName = "houseNumber")]
            public int? HouseNumber { get; set; }

            [JsonProperty(PropertyName = "houseNumberAddition")]
            public string HouseNumberAddition { get; set; }

            [JsonProperty(PropertyName = "zipCode")]
            public string ZipCode { get; set; }

            [JsonProperty(PropertyName = "cityName")]
            public string CityName { get; set; }

            /// <summary>
            /// Unknown is written as null, Male as "Male" and every other value as "Female".
            /// Reading accepts only the exact, case-sensitive "Male" and "Female", and maps
            /// anything else, including null, to Unknown.
            /// </summary>
            [JsonProperty(PropertyName = "gender")]
            public string _genderString
            {
                get
                {
                    if (this.Gender == Gender.Unknown)
                    {
                        return null;
                    }

                    if (this.Gender != Gender.Male)
                    {
                        return "Female";
                    }

                    return "Male";
                }
                set
                {
                    switch (value)
                    {
                        case "Male":
                            Gender = Gender.Male;
                            break;
                        case "Female":
                            Gender = Gender.Female;
                            break;
                        default:
                            Gender = Gender.Unknown;
                            break;
                    }
                }
            }

            [JsonIgnore]
            public Gender Gender { get; set; }
        }
    }
}

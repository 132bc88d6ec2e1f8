/*
 * Carries a photo-based order with patient details for JSON. The birth date is stored as a
 * day-month-year string and exposed as a nullable DateTime. PhotoFileName and PharmacyGuid are
 * kept out of the JSON.
 */
using System;
using Newtonsoft.Json;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public class PhotoOrder
        {
            [JsonProperty(PropertyName = "photo")]
            public string Photo { get; set; }

            [JsonIgnore]
            public string PhotoFileName { get; set; }

            [JsonProperty(PropertyName = "patientName")]
            public string PatientName { get; set; }

            /// <summary>
            /// JsonProperty lets Json.NET fill this when reading despite the private setter. Code
            /// sets it through PatientBirthDate.
            /// </summary>
            [JsonProperty(PropertyName = "patientDateOfBirth")]
            public string PatientBirthDateString { get; private set; }

            /// <summary>
            /// Splits on '-' and reads the first three parts as day, month and year, so
            /// "07-11-1985" gives 7 November 1985. Fewer than three parts give null, while
            /// non-numeric parts or an impossible date throw.
            /// </summary>
            [JsonIgnore]
            public DateTime? PatientBirthDate
            {
                get
                {
                    if (PatientBirthDateString == null)
                    {
                        return null;
                    }

                    var dateParts = PatientBirthDateString.Split('-');
                    if (dateParts.Length < 3)
                    {
                        return null;
                    }

                    return new DateTime(int.Parse(dateParts[2]), int.Parse(dateParts[1]), int.Parse(dateParts[0]));
                }
                set
                {
                    PatientBirthDateString = value?.ToString("dd-MM-yyyy");
                }
            }

            [JsonProperty(PropertyName = "patientEmail")]
            public string PatientEmail { get; set; }

            [JsonProperty(PropertyName = "patientReceivesOrder")]
            public bool SendCopy { get; set; }

            [JsonProperty(PropertyName = "comment")]
            public string Comment { get; set; }

            [JsonIgnore]
            public string PharmacyGuid { get; set; }
        }
    }
}

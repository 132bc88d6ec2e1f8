/*
 * Patient section of the adverse-effect report; the birth date is kept as a DateTime for code and
 * as a yyyyMMdd string for JSON, and SetBirthDate keeps the two in step.
 */
using System;
using Newtonsoft.Json;

namespace SelmeTia.Models.AdverseEffect
{
    public class Patient
    {
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
        [JsonProperty(PropertyName = "telephone")]
        public string Telephone { get; set; }

        [JsonProperty(PropertyName = "birthdate")]
        public string BirthDate { get; set; }
        [JsonIgnore]
        public DateTime BirthDateTime;
        [JsonProperty(PropertyName = "sex")]
        public Sex Sex { get; set; }
        [JsonProperty(PropertyName = "comment")]
        public string Comment { get; set; }
        [JsonProperty(PropertyName = "weight")]
        public int Weight { get; set; }
        /// <summary>
        /// Length is written under the JSON key height.
        /// </summary>
        [JsonProperty(PropertyName = "height")]
        public int Length { get; set; }

        public void SetBirthDate(DateTime date)
        {
            BirthDateTime = date;
            BirthDate = date.ToString("yyyyMMdd");
        }

        /// <summary>
        /// Only Male maps to PatientMale; every other Sex value yields the PatientFemale label.
        /// </summary>
        public string GetSexString()
        {
            if (Sex == Sex.Male)
            {
                return AppResources.PatientMale;
            }
            else
            {
                return AppResources.PatientFemale;
            }
        }
    }
}

/*
 * Reads the id returned for a newly posted medication into NewPKBGuid.
 */
using Newtonsoft.Json;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public class PKBApiMedicationPostResponse
        {
            [JsonProperty(PropertyName = "id")]
            public string NewPKBGuid { get; set; }
        }
    }
}

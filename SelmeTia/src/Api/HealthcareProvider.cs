/*
 * Json.NET binds these four string properties to the JSON keys name, city, agbcode and type, both
 * when reading and writing.
 */
using Newtonsoft.Json;

namespace SelmeTia.Api
{
    public class HealthcareProvider
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "city")]
        public string City { get; set; }

        [JsonProperty(PropertyName = "agbcode")]
        public string AgbCode { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
    }
}

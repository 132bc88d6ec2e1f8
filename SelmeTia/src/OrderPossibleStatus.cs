/*
 * Value-type JSON pair of an id and a status string, both null by default.
 */
using Newtonsoft.Json;


namespace SelmeTia
{
    public struct OrderPossibleStatus
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }
    }
}

/*
 * Serializes the strings in Modules under the "modules" key.
 */
using Newtonsoft.Json;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public struct RequestModules
        {
            [JsonProperty(PropertyName = "modules")]
            public string[] Modules { get; set; }
        }
    }
}

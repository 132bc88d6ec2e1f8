/*
 * Device registration payload for the API, serialized by Json.NET under snake_case names such as
 * "os_version", "device_token" and "user_guid" instead of the C# property names.
 */
using Newtonsoft.Json;

namespace SelmeTia.Api
{
    public class DeviceRegistration
    {
        [JsonProperty(PropertyName = "os")]
        public string OS { get; set; }
        [JsonProperty(PropertyName = "os_version")]
        public string OsVersion { get; set; }
        [JsonProperty(PropertyName = "app_version")]
        public string AppVersion { get; set; }
        [JsonProperty(PropertyName = "device_token")]
        public string DeviceToken { get; set; }
        [JsonProperty(PropertyName = "user_guid")]
        public string UserGuid { get; set; }
    }
}

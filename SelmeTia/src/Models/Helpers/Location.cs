/*
 * Holds a latitude/longitude pair that Json.NET maps to the keys "latitude" and "longitude".
 * ToString formats both numbers with the current culture.
 */
using Newtonsoft.Json;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public struct Location
        {
            [JsonProperty(PropertyName = "latitude")]
            public double Latitude;

            [JsonProperty(PropertyName = "longitude")]
            public double Longitude;

            public override string ToString()
            {
                return string.Format("lat: {0} lon: {1}", Latitude, Longitude);
            }
        }
    }
}

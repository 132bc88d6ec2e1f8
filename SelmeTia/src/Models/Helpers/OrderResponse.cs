/*
 * Reads the new order's id from the "_id" key.
 */
using Newtonsoft.Json;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public class OrderResponse
        {
            [JsonProperty(PropertyName = "_id")]
            public string OrderId;
        }
    }
}

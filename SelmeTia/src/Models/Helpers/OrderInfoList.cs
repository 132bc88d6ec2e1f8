/*
 * Wraps a user's id and the OrderInfo entries read from the "orders" key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public class OrderInfoList
        {
            [JsonProperty(PropertyName = "id")]
            public string userId;

            [JsonProperty(PropertyName = "orders")]
            public List<OrderInfo> OrderInfo;
        }
    }
}

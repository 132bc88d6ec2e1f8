/*
 * One entry of an order's status history, with its text, state and creation time. The separate
 * "_id" and "id" keys map to Guid and StatusId respectively.
 */
using Newtonsoft.Json;
using System;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public class OrderStatusResponse
        {
            [JsonProperty(PropertyName = "_id")]
            public string Guid { get; set; }

            [JsonProperty(PropertyName = "id")]
            public string StatusId { get; set; }

            [JsonProperty(PropertyName = "status")]
            public string Status { get; set; }

            [JsonProperty(PropertyName = "state")]
            public string State { get; set; }

            [JsonProperty(PropertyName = "created_at")]
            public DateTime Date { get; set; }
        }
    }
}

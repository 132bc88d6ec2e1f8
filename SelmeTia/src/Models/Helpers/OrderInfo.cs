/*
 * One order as returned in an order list: its id, its status history, a list of possible statuses,
 * the pharmacy GUID and name, the patient data and the ordered products. Json.NET reads each from
 * the key shown.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public class OrderInfo
        {
            [JsonProperty(PropertyName = "_id")]
            public string OrderGuid;

            /// <summary>
            /// Each entry carries its own status text, state and creation time.
            /// </summary>
            [JsonProperty(PropertyName = "statuses")]
            public List<OrderStatusResponse> Statuses;

            [JsonProperty(PropertyName = "possible_statuses")]
            public List<OrderPossibleStatus> PossibleStatuses;

            [JsonProperty(PropertyName = "pharmacy_guid")]
            public string PharmacyGuid { get; set; }

            [JsonProperty(PropertyName = "pharmacyName")]
            public string PharmacyName { get; set; }

            [JsonProperty(PropertyName = "userInfo")]
            public Patient UserInfo { get; set; }

            [JsonProperty(PropertyName = "created_at")]
            public DateTime CreatedAt { get; set; }

            [JsonProperty(PropertyName = "products")]
            public List<OrderInfoProduct> Products { get; set; }
        }
    }
}

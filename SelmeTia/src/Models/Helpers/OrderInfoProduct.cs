/*
 * One ordered product inside an OrderInfo. It links the product name to both its product GUID and
 * the user's product GUID.
 */
using Newtonsoft.Json;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public class OrderInfoProduct
        {
            [JsonProperty(PropertyName = "name")]
            public string Name { get; set; }

            [JsonProperty(PropertyName = "product_guid")]
            public string ProductGuid { get; set; }

            [JsonProperty(PropertyName = "user_product_guid")]
            public string UserProductGuid { get; set; }
        }
    }
}

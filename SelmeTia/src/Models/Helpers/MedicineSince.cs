/*
 * Groups four string lists that Json.NET maps to the keys medicines, products, articles and media.
 * The constructor creates each list empty, so a key missing from the JSON leaves an empty list
 * rather than null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public class MedicineSince
        {
            public MedicineSince()
            {
                Medicines = new List<string>();
                Products = new List<string>();
                Articles = new List<string>();
                Media = new List<string>();
            }

            [JsonProperty(PropertyName = "medicines")]
            public List<string> Medicines { get; set; }

            [JsonProperty(PropertyName = "products")]
            public List<string> Products { get; set; }

            [JsonProperty(PropertyName = "articles")]
            public List<string> Articles { get; set; }

            [JsonProperty(PropertyName = "media")]
            public List<string> Media { get; set; }
        }
    }
}

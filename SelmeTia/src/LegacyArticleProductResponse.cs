/*
 * Reads a JSON response that may carry an article, a product and a medicine, plus a boolean flag.
 */
using Newtonsoft.Json;
using SelmeTia.Models.MedicineDB;


namespace SelmeTia
{
    public class LegacyArticleProductResponse
    {
        /// <summary>
        /// The JSON key "update_available" fills FromNewDataSet, so search by the key when tracing
        /// this flag.
        /// </summary>
        [JsonProperty(PropertyName = "update_available")]
        public bool FromNewDataSet { get; set; }

        [JsonProperty(PropertyName = "article")]
        public Article Article { get; set; }

        [JsonProperty(PropertyName = "product")]
        public Product Product { get; set; }

        [JsonProperty(PropertyName = "medicine")]
        public Medicine Medicine { get; set; }
    }
}

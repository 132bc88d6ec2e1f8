/*
 * Media items link to a medicine, product or article by guid. Only those three links are stored
 * columns; label, content, source, type and sub-items are marked Ignore and exist only in JSON,
 * such as the mediaJson strings that Article and Medicine parse.
 */
using Newtonsoft.Json;
using SQLite;

namespace SelmeTia.Models.MedicineDB
{
    public class Media : Base<Media>
    {
        [Indexed]
        [JsonProperty(PropertyName = "medicine_id")]
        public string medicineGuid { get; set; }

        [Indexed]
        [JsonProperty(PropertyName = "product_id")]
        public string productGuid { get; set; }

        [Indexed]
        [JsonProperty(PropertyName = "article_id")]
        public string articleGuid { get; set; }

        [Ignore]
        [JsonProperty(PropertyName = "label")]
        public string Label { get; set; }

        [Ignore]
        [JsonProperty(PropertyName = "sublabel")]
        public string SubLabel { get; set; }

        [Ignore]
        [JsonProperty(PropertyName = "content")]
        public string Content { get; set; }

        [Ignore]
        [JsonProperty(PropertyName = "source")]
        public string Source { get; set; }

        [Ignore]
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [Ignore]
        [JsonProperty(PropertyName = "subitems")]
        public Media[] SubItems { get; set; }

        /// <summary>
        /// Each access queries the database again; nothing is cached, unlike the lookups in
        /// Article.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public Medicine Medicine => Medicine.Get(medicineGuid);

        [Ignore]
        [JsonIgnore]
        public Product Product => Product.Get(productGuid);

        [Ignore]
        [JsonIgnore]
        public Article Article => Article.Get(articleGuid);

        /// <summary>
        /// Compares Label and SubLabel ignoring case; two null labels count as equal, a null and a
        /// non-null don't. Example: "Dose"/"ADULT" equals "dose"/"adult". otherMedia itself must
        /// not be null.
        /// </summary>
        public bool HasEqualLabels(Media otherMedia)
        {
            return string.Equals(Label?.ToLower(), otherMedia.Label?.ToLower()) && string.Equals(SubLabel?.ToLower(), otherMedia.SubLabel?.ToLower());

        }
    }
}

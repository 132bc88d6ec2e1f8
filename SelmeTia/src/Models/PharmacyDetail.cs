/*
 * Plain JSON shape for one piece of pharmacy detail content, tied to its pharmacy by PharmacyId;
 * it carries no SQLite attributes.
 */
using Newtonsoft.Json;

using SQLite;

using System;

namespace SelmeTia.Models
{
    public class PharmacyDetail
    {
        public PharmacyDetail() { }

        /// <summary>
        /// Read from the JSON "_id" field, the same key name the database models use for their
        /// guid.
        /// </summary>
        [JsonProperty(PropertyName = "_id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "content")]
        public string Content { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "label")]
        public string Label { get; set; }

        [JsonProperty(PropertyName = "source")]
        public string Source { get; set; }

        [JsonProperty(PropertyName = "pharmacy_id")]
        public string PharmacyId { get; set; }

    }
}

using Newtonsoft.Json;
using SQLite;

namespace SelmeTia.Models
{
    /// <summary>
    /// Question as exchanged in JSON. Each key is fixed by its attribute, so C# names can change
    /// without affecting parsing.
    /// </summary>
    public class AdherenceQuestion
    {
        public AdherenceQuestion()
        { }


        /// <summary>
        /// Omgekeerd, indien true dan is bij ja het antwoord negatief
        /// </summary>
        /// <value>The is reverse.</value>
        [JsonProperty(PropertyName = "isReverse")]
        public bool IsReverse { get; set; }

        /// <summary>
        /// Naam van de vraag
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Omschrijving van de vraag
        /// </summary>
        /// <value>The description.</value>
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "result")]
        public bool Result { get; set; }

        [JsonProperty(PropertyName = "advice")]
        public string Advice { get; set; }

        /// <summary>
        /// The JSON key "difficulty" is bound by the attribute, not by the lower-case member name.
        /// </summary>
        [JsonProperty(PropertyName = "difficulty")]
        public string difficulty { get; set; }
    }
}

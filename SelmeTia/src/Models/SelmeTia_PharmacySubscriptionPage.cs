/*
 * Holds the texts for a pharmacy subscription page and a flag read from the "BSNManditory" key.
 */
using Newtonsoft.Json;

namespace SelmeTia.Models
{
    public class SelmeTiaPharmacySubscriptionPage
    {
        [JsonProperty(PropertyName = "headerText")]
        public string headerText;

        [JsonProperty(PropertyName = "confirmationText")]
        public string confirmationText;

        [JsonProperty(PropertyName = "secondaryButtonTitle")]
        public string SecondaryButtonTitle;

        /// <summary>
        /// Defaults to false when the key is absent from the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "BSNManditory")]
        public bool BSNManditory;

        public SelmeTiaPharmacySubscriptionPage()
        {
        }
    }
}

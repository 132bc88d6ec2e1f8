/*
 * Describes the JSON for a pharmacy ordering page: header texts for two contexts, three fixed USP
 * blocks and a primary and a secondary action. The nested classes hold each USP's icon, title and
 * body and each action's text, target URI and visibility flag. All fields are public and filled
 * directly by Newtonsoft.
 */
using Newtonsoft.Json;

namespace SelmeTia.Models
{
    public class SelmeTiaPharmacyOrderUSPPage
    {
        [JsonProperty(PropertyName = "headerText")]
        public string headerText;

        [JsonProperty(PropertyName = "headerSubText")]
        public string headerSubText;

        [JsonProperty(PropertyName = "headerTextForOrdersPage")]
        public string headerTextForOrdersPage;

        [JsonProperty(PropertyName = "headerSubTextForOrdersPage")]
        public string headerSubTextForOrdersPage;

        [JsonProperty(PropertyName = "usp1")]
        public PharmacySingleUSP usp1;

        [JsonProperty(PropertyName = "usp2")]
        public PharmacySingleUSP usp2;

        [JsonProperty(PropertyName = "usp3")]
        public PharmacySingleUSP usp3;

        /// <summary>
        /// Action here is the nested class below, not System.Action.
        /// </summary>
        [JsonProperty(PropertyName = "primaryAction")]
        public Action primaryAction;

        [JsonProperty(PropertyName = "secondaryAction")]
        public Action secondayAction;

        public SelmeTiaPharmacyOrderUSPPage()
        {
        }

        public class Action
        {
            /// <summary>
            /// The JSON keys of an action are capitalised, unlike the other keys in this file, and
            /// map to lowercase fields.
            /// </summary>
            [JsonProperty(PropertyName = "Text")]
            public string title;

            [JsonProperty(PropertyName = "URI")]
            public string uri;

            [JsonProperty(PropertyName = "Visibility")]
            public bool visibility;
        }

        public class PharmacySingleUSP
        {
            [JsonProperty(PropertyName = "icon")]
            public string icon;

            [JsonProperty(PropertyName = "title")]
            public string title;

            [JsonProperty(PropertyName = "body")]
            public string body;
        }
    }
}

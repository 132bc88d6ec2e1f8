using Newtonsoft.Json;

namespace SelmeTia.Api
{
    /// <summary>
    /// Remote represents structure received from the API.
    /// In future it will be used to deserialize recommendation and options sent from the remote API.
    /// It will also represent the structure of result, passed to the backend during the upload of
    /// recommendation result.
    /// </summary>
    public class RemoteContextualCard
    {
        [JsonProperty(PropertyName = "id")] public string Id;
        [JsonProperty(PropertyName = "type")] public string TypeFromApi;
        [JsonProperty(PropertyName = "title")] public string Title;
        [JsonProperty(PropertyName = "message")] public string Message;
        [JsonProperty(PropertyName = "priority_parameters")] public PriorityParameters Priority;
        [JsonProperty(PropertyName = "action")] public string Action;
        [JsonProperty(PropertyName = "icon")] public int Icon;
        [JsonProperty(PropertyName = "active")] public int Active;
        [JsonProperty(PropertyName = "custom_object")] public ExtraParameters Extra;

        /// <summary>
        /// Recomputed on every read from TypeFromApi and never serialized. Unknown or missing type
        /// strings give Unknown instead of failing deserialization.
        /// </summary>
        [JsonIgnore] public Type CardType => StringToType(TypeFromApi);

        public enum Type
        {
            QuestionBoolean,
            Alert,
            Unknown
        }

        protected static Type StringToType(string type)
        {
            // Matching is exact and case-sensitive, so "Alert" maps to Unknown. A null string
            // falls to the default branch.
            switch (type)
            {
                case "question_boolean":
                    return Type.QuestionBoolean;
                case "alert":
                    return Type.Alert;
                default:
                    return Type.Unknown;
            }
        }

        public class PriorityParameters
        {
            /// <summary>
            /// When the key is absent this stays 0.
            /// </summary>
            [JsonProperty(PropertyName = "constant")]
            public int ConstantPriority;
        }

        public class ExtraParameters
        {
            [JsonProperty(PropertyName = "button_true")]
            public string ButtonTrue;
            [JsonProperty(PropertyName = "button_false")]
            public string ButtonFalse;
            [JsonProperty(PropertyName = "question_id")]
            public string QuestionId;
        }
    }
}

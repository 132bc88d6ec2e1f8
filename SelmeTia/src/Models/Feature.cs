/*
 * Holds the deserialized feature list: a Features object carries a status block and a list of
 * Feature entries, each mapped from JSON fields that include a raw type string. Feature.Type turns
 * that string into a FeatureType on each read, and Features builds name lookups from its list.
 * Both constructors start their lists empty, so a fresh object has non-null collections before any
 * JSON fills them.
 */
using Newtonsoft.Json;

using SQLite;

using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeTia.Models
{
    public class Feature
    {
        [JsonProperty(PropertyName = "name")]
        public string Name;

        [JsonProperty(PropertyName = "title")]
        public string Title;

        [JsonProperty(PropertyName = "text")]
        public string Text;

        [JsonProperty(PropertyName = "textAndroid")]
        public string TextAndroid;

        [JsonProperty(PropertyName = "textIOS")]
        public string TextIOS;

        [JsonProperty(PropertyName = "logo")]
        public string Logo;

        [JsonProperty(PropertyName = "default")]
        public bool OnByDefault;

        [JsonProperty(PropertyName = "links")]
        public List<ModuleLink> Links;

        [JsonProperty(PropertyName = "type")]
        public string TypeFromApi { get; set; }

        /// <summary>
        /// Computed on every read from TypeFromApi and ignored by JSON, so it always follows the
        /// raw string; changing TypeFromApi is the only way to change it.
        /// </summary>
        [JsonIgnore]
        public FeatureType Type { get => StringToType(TypeFromApi) ; }

        [JsonProperty(PropertyName = "acknowledgement")]
        public string Acknowledgement;

        //Privacy
        [JsonProperty(PropertyName = "privacy_statement")]
        public string PrivacyStatement;

        [JsonProperty(PropertyName = "privacy_anchor")]
        public string PrivacyAnchor;

        [JsonProperty(PropertyName = "activationGuids")]
        public List<string> ActivationGuids;

        /// <summary>
        /// Matches exactly and case-sensitively: "module" gives Module, while "Module", null or any
        /// other string gives Unknown.
        /// </summary>
        protected static FeatureType StringToType(string type)
        {
            if (type == "module")
            {
                return FeatureType.Module;
            }

            return FeatureType.Unknown;
        }

        public Feature()
        {
            Links = new List<ModuleLink>();
        }
    }

    public class FeatureStatus
    {
        [JsonProperty(PropertyName = "status")]
        public string Status;

        [JsonProperty(PropertyName = "message")]
        public string Message;

        [JsonProperty(PropertyName = "deprecatedSince")]
        public string DeprecatedSince;

        [JsonProperty(PropertyName = "expectedEndDate")]
        public string ExpectedEndDate;


    }

    public class Features
    {
        [JsonProperty(PropertyName = "status")]
        public FeatureStatus Status;

        [JsonProperty(PropertyName = "features")]
        public List<Feature> AllFeatures;

        [JsonProperty(PropertyName = "name")]
        public string Name;

        public Features()
        {
            AllFeatures = new List<Feature>();
        }

        /// <summary>
        /// Builds a new list on each access, in AllFeatures order, keeping duplicate and null names
        /// as they are.
        /// </summary>
        public List<string> AllFeatureNames
        {
            get
            {
                var names = new List<string>();

                foreach (Feature feature in AllFeatures)
                    names.Add(feature.Name);

                return names;
            }
        }

        /// <summary>
        /// True when any feature has the exact name "lareb"; the name list is rebuilt on every
        /// call, so each call is one pass over AllFeatures.
        /// </summary>
        public bool isLarebAvailable()
        {
            return AllFeatureNames.Contains("lareb");
        }
    }


}

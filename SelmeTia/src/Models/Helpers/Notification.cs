/*
 * Describes one notification as a JSON object, with Json.NET keys set by the attributes. Repeat
 * and Type are written both as enums and, through the get-only ParsedRepeat and ParsedType, as
 * their enum names.
 */
using System;
using System.Collections.Generic;
using SelmeTia.Models.Intakes;
using Newtonsoft.Json;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public struct Notification
        {
            [JsonProperty(PropertyName = "title")]
            public String Title;

            [JsonProperty(PropertyName = "message")]
            public String Message;

            [JsonProperty(PropertyName = "detailMessage")]
            public List<String> DetailMessages;

            [JsonProperty(PropertyName = "summary")]
            public String Summary;

            [JsonProperty(PropertyName = "date")]
            public DateTime Date;

            /// <summary>
            /// Without JsonProperty, Json.NET still writes these public fields, under their own
            /// names Hour and Minute.
            /// </summary>
            public int? Hour;

            public int? Minute;

            [JsonProperty(PropertyName = "icon")]
            public IconType Icon;

            [JsonProperty(PropertyName = "repeat")]
            public NotificationRepeat Repeat;

            /// <summary>
            /// Because it is get-only, Json.NET writes it but skips it when reading. An undefined
            /// Repeat value appears as its number.
            /// </summary>
            [JsonProperty(PropertyName = "repeatString")]
            public String ParsedRepeat
            {
                get { return Repeat.ToString(); }
            }

            [JsonProperty(PropertyName = "type")]
            public NotificationType Type;

            [JsonProperty(PropertyName = "objectId")]
            public int ObjectId;

            [JsonProperty(PropertyName = "objectGuid")]
            public String ObjectGuid;

            [JsonProperty(PropertyName = "typeString")]
            public String ParsedType
            {
                get { return Type.ToString(); }
            }

            [JsonProperty(PropertyName = "mustExact")]
            public bool MustExact;

            /// <summary>
            /// Nullable, so a notification without a position writes location as null.
            /// </summary>
            [JsonProperty(PropertyName = "location")]
            public Location? Location;

            [JsonProperty(PropertyName = "showsNotification")]
            public bool IsSilent;

            [JsonProperty(PropertyName = "postTriggerAction")]
            public int PostTriggerAction;

            [JsonProperty(PropertyName = "intervalInMinutes")]
            public int IntervalInMinutes;

            [JsonProperty(PropertyName = "analyticsCategory")]
            public string AnalyticsCategory;

            [JsonProperty(PropertyName = "analyticsTag")]
            public string AnalyticsTag;

            /// <summary>
            /// Public and without an attribute, so it is serialized under the name OriginalDate.
            /// </summary>
            public DateTime? OriginalDate;
        }
    }
}

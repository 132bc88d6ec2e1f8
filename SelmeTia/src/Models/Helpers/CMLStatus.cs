/*
 * Holds the last date and time reported under the JSON key lastDateTime.
 */
using System;
using Newtonsoft.Json;

namespace SelmeTia.Models.Helpers
{
    public class CMLStatus
    {

        [JsonProperty(PropertyName = "lastDateTime")]
        public DateTime LastDateTime { get; set; }

    }
}

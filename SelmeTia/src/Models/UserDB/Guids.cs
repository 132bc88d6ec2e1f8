/*
 * JSON wrapper holding a single array of GUID strings under the key guids.
 */
using System;
using Newtonsoft.Json;

namespace SelmeTia.Models.UserDB
{
    public class Guids
    {
        [JsonProperty(PropertyName = "guids")]
        public String[] guids { get; set; }
    }
}

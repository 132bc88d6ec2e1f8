/*
 * Wraps an API response whose "results" array deserializes into a typed list, empty by default.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelmeTia.Models.Helpers
{
    public class MedApiResult<T>
    {
        public MedApiResult()
        {
            ResultList = new List<T>();
        }

        [JsonProperty(PropertyName = "results")]
        public List<T> ResultList { get; set; }
    }
}

/*
 * Wraps items under the "results" key. The constructor's empty list stays in place when a response
 * lacks that key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public class PKBApiResult<T>
        {
            public PKBApiResult()
            {
                ResultList = new List<T>();
            }

            [JsonProperty(PropertyName = "results")]
            public List<T> ResultList { get; set; }
        }
    }
}

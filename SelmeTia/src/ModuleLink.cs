/*
 * Pairs a name with a URL, read from or written to JSON under "name" and "url".
 */
using Newtonsoft.Json;

namespace SelmeTia
{
    public class ModuleLink
    {
        #region Declarations
        [JsonProperty(PropertyName = "name")]
        public string Name;
        [JsonProperty(PropertyName = "url")]
        public string Url;
        #endregion

        public ModuleLink()
        {
        }
    }
}

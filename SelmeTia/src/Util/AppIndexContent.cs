/*
 * Bundles type, URL, name, description, keywords and string-to-string-array values as plain public
 * fields.
 */
using System.Collections.Generic;

namespace SelmeTia.Util
{
    public struct AppIndexContent
    {
        public string Type;
        public string URL;
        public string Name;
        public string Description;
        public Dictionary<string, string[]> Values;
        public string[] Keywords;
    }
}

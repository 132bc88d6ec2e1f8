/*
 * Base for report sections: subclasses supply a title and a subtitle, both kept out of JSON, and
 * ToString returns the title.
 */
using Newtonsoft.Json;

namespace SelmeTia.Models.Helpers.Report
{
    public abstract class ReportObject
    {
        [JsonIgnore]
        public abstract string Title { get; }
        [JsonIgnore]
        public abstract string SubTitle { get; }

        public override string ToString()
        {
            return Title;
        }
    }
}

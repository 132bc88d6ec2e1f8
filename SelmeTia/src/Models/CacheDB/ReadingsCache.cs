/*
 * Cache row type that adds a single json string to the shared cache base.
 */
using SQLite;

namespace SelmeTia.Models.CacheDB
{
    public class ReadingsCache : Base<ReadingsCache>
    {
        public string json { get; set; }
    }
}

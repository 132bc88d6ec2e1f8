/*
 * Cache row type whose storage and queries all come from the generic cache Base.
 */
namespace SelmeTia.Models.CacheDB
{
    public class MediaCache : Base<MediaCache>
    {

    }
}

/*
 * Declares no members, so it can serve only to mark key-value stores.
 */
namespace SelmeTia.Models.UserDB
{
    public interface IKeyValueStore
    {
    }
}

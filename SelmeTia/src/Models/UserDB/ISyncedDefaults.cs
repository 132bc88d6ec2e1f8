/*
 * Declares no members, so it can serve only to mark synced defaults.
 */
namespace SelmeTia.Models.UserDB
{
    public interface ISyncedDefaults
    {
    }
}

/*
 * Declares no members, so it can serve only to mark synced tables.
 */
namespace SelmeTia.Models.UserDB
{
    public interface ISynchedTable
    {
    }
}

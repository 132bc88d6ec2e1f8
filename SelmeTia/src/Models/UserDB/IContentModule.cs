/*
 * Declares no members, so it can serve only to mark content modules.
 */
namespace SelmeTia.Models.UserDB
{
    public interface IContentModule
    {
    }
}

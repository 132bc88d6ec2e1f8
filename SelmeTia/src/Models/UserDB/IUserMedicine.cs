/*
 * Declares no members, so it can serve only to mark user medicines.
 */
namespace SelmeTia.Models.UserDB
{
    public interface IUserMedicine
    {
    }
}

/*
 * Declares the IMomentDoses interface, which has no members.
 */
namespace SelmeTia.Models.UserDB.Schedule
{
    public interface IMomentDoses
    {
    }
}

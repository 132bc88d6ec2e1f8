/*
 * Declares the IPersonalInfoPractitioner interface, which has no members.
 */
namespace SelmeTia.Models.UserDB.PersonalInfo
{
    public interface IPersonalInfoPractitioner
    {
    }
}

/*
 * Lists the general attack types, numbered from Absence as 0.
 */
namespace SelmeTia.Models.UserDB
{
    public enum NEF_Attack_GeneralType
    {
        Absence,
        Myoclonisch,
        Clonisch,
        Tonisch,
        Tonisch_clonisch,
        AtoneOfValaanval
    }
}

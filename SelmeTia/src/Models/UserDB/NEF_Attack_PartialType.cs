/*
 * Lists the partial attack types, numbered from Simple as 0.
 */
namespace SelmeTia.Models.UserDB
{
    public enum NEF_Attack_PartialType
    {
        Simple,
        Complex,
        BecameGeneral
    }
}

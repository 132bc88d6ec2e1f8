/*
 * Sex in an adverse-effect report; Male, its only member, is value 0.
 */
namespace SelmeTia.Models.AdverseEffect
{
    public enum Sex
    {
        Male
    }
}

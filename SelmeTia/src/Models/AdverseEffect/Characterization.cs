/*
 * Adverse-effect characterization; Interacting is its only member, value 0.
 */
namespace SelmeTia.Models.AdverseEffect
{
    public enum Characterization
    {
        Interacting
    }
}

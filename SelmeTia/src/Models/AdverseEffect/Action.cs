/*
 * Dose change after an adverse effect; in this namespace it hides System.Action.
 */
namespace SelmeTia.Models.AdverseEffect
{
    public enum Action
    {
        Unknown,
        Stopped,
        DoseReduced,
        DoseIncreased,
        NoChange,
        NotApplicable
    }
}

/*
 * How an adverse effect ended; Unknown, value 0, is the default.
 */
namespace SelmeTia.Models.AdverseEffect
{
    public enum Outcome
    {
        Unknown,
        Recovered,
        Recovering,
        NotRecovered,
        RecoveredWithEffects
    }
}

/*
 * Two confidence levels; Soft is an alias with the same value as Weak.
 */
namespace SelmeTia.Util
{
    public enum DynamicLinkMatchConfidence
    {
        Strong,
        Weak,
        Soft = Weak
    }
}

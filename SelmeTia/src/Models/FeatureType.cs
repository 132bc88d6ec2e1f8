/*
 * Kind of a feature; Unknown is value 0, the default.
 */
namespace SelmeTia.Models
{
    public enum FeatureType
    {
        Unknown,
        Module
    }
}

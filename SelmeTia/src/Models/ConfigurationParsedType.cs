/*
 * The type a configuration value is parsed to; None is value 0.
 */
namespace SelmeTia.Models
{
    public enum ConfigurationParsedType
    {
        None,
        String,
        Int,
        Bool
    }
}

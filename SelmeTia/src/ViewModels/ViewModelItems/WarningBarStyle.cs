/*
 * Colour styles for a warning bar; Yellow is the default.
 */
namespace SelmeTia.ViewModels.ViewModelItems
{
    public enum WarningBarStyle
    {
        Yellow,
        Red,
        Peach,
        DarkTeal
    }
}

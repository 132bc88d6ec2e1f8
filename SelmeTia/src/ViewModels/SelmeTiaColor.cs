/*
 * Named app colours for view models. The members carry only sequential values from zero, with no
 * colour data.
 */
namespace SelmeTia.ViewModels
{
    public enum SelmeTiaColor
    {
        MediumGrey, OffBlack, Teal, LightGrey, White,
        DarkTeal, LightTeal, Purple, Coral, Peach,
        LightCoral, Black, DarkGrey, RedAccent, GreenAccent,
        AmberAccent, SoftGrey, PlatformGrey, Yellow,
        DarkSalmon, Gray50, DischargeLetteringColor
    }
}

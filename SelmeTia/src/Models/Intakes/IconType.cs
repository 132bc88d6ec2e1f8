/*
 * Icon of an intake moment; one-time intakes get Generic, value 0.
 */
namespace SelmeTia.Models.Intakes
{
    public enum IconType
    {
        Generic,
        Rise,
        Breakfast,
        Lunch,
        Dinner,
        Sleep,
        Pill,
        Important,
        Success
    }
}

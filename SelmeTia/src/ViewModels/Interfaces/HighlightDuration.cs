/*
 * How long a scrolled-to item is highlighted; Instantly is an alias of None.
 */
namespace SelmeTia.ViewModels.Interfaces
{
    public enum HighlightDuration
    {
        None, Short, Long,
        Instantly = None
    }
}

/*
 * Scroll targets for IViewDelegate.ScrollTo; Top is the only member.
 */
namespace SelmeTia.ViewModels.Interfaces
{
    public enum ScrollDirection
    {
        Top
    }
}

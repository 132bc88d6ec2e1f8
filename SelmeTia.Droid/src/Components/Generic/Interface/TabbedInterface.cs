namespace SelmeTia.Droid.Components.Generic.Interface
{
    /// <summary>
    /// Marks a fragment that is shown as a page (tab) of a MedTabbedFragment.
    /// </summary>
    public interface TabbedInterface
    {
    }
}

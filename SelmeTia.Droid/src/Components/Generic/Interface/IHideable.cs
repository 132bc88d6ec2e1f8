namespace SelmeTia.Droid.Components.Generic.Interface
{
    /// <summary>
    /// A section fragment that hides itself when its screen has nothing to show in it.
    /// </summary>
    public interface IHideable
    {
        /// <summary>
        /// Hides this section's view when there is nothing to show.
        /// </summary>
        void Hide();
    }
}

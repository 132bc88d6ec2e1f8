using SelmeTia.ViewModels;

namespace SelmeTia.Droid.Components.Generic.Interface
{
    /// <summary>
    /// A fragment that shows one section of a screen's view model.
    /// </summary>
    public interface ISectionFragment<T>
    {
        /// <summary>
        /// Passes the section of the view model that this fragment shows.
        /// </summary>
        void SetSectionData(Section<T> sectionData);
    }
}

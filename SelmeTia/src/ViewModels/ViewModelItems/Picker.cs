/*
 * Holds the list of PickerItem columns a picker shows.
 */
namespace SelmeTia.ViewModels.ViewModelItems
{
    public class Picker
    {
        public readonly PickerItem[] Items;

        public Picker(PickerItem[] items)
        {
            Items = items;
        }
    }
}

/*
 * Notified when the picker item with the given integer identifier changes.
 */
namespace SelmeTia.ViewModels.ViewModelItems
{
    public interface IPickerItemDelegate
    {
        void ItemUpdated(int identifier);
    }
}

/*
 * Holds one picker column: its options, the selected index, and hooks that are told when the
 * selection or the option list changes.
 */
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class PickerItem
    {
        public string[] PossibleOptions { get; private set; }
        private int _selectedItem;
        private readonly Action<int> _itemSelected;

        public Action PossibleItemsUpdated;
        public IPickerItemDelegate Delegate;

        public int SelectedItem 
        {
            get
            {
                return _selectedItem;
            }

            // Only a different index fires _itemSelected.
            set
            {
                if (value == _selectedItem)
                    return;
                _selectedItem = value;
                _itemSelected?.Invoke(value);
            }
        }
        public int Component;

        public PickerItem(string[] possibleOptions, int selectedItem, Action<int> itemSelected)
        {
            PossibleOptions = possibleOptions;
            // Set before _itemSelected is assigned, so construction never fires it. An initial 0
            // equals the field's default and returns early.
            SelectedItem = selectedItem;
            _itemSelected = itemSelected;
        }

        /// <summary>
        /// A new selection is written to the field directly, so _itemSelected is not called.
        /// PossibleItemsUpdated and the Delegate, given Component, are told about the new options.
        /// </summary>
        public void UpdateItems(string[] possibleOptions, int? selectedItem = null)
        {
            PossibleOptions = possibleOptions;
            if (selectedItem.HasValue)
            {
                _selectedItem = selectedItem.Value;
            }
            PossibleItemsUpdated?.Invoke();
            Delegate?.ItemUpdated(Component);
        }
    }
}

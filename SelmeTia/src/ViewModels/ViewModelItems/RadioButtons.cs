/*
 * Holds radio button options and the selected index, and reports selections to a callback.
 */
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class RadioButtons
    {
        public readonly string[] Options;
        private int _selectedItem;
        private readonly Action<int> _selectedItemChanged;

        public int SelectedItem
        {
            get { return _selectedItem; }
            // There is no equality check, so every assignment fires the callback, even with the
            // same index. The constructor writes the field directly and fires nothing.
            set 
            {
                _selectedItem = value;
                _selectedItemChanged?.Invoke(value);
            }
        }

        public RadioButtons(string[] options, int selectedItem, Action<int> selectedItemChanged)
        {
            Options = options;
            _selectedItem = selectedItem;
            _selectedItemChanged = selectedItemChanged;
        }
    }
}

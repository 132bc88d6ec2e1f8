/*
 * Adds a checked flag to an IconText row. The image goes through IconText's platform suffix, and
 * the tap action becomes ItemTapAction.
 */
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class IconTextWithCheckBox : IconText
    {
        public readonly bool IsChecked;

        public IconTextWithCheckBox(string title, string image, bool isChecked, Action itemTapAction, bool active = true) : base(title, image, itemTapAction, active)
        {
            IsChecked = isChecked;
        }
    }
}

/*
 * Checkbox row built on IconText. isInverted picks the body title style and is also stored,
 * together with IsChecked, as readonly fields.
 */
using SelmeTia.Util;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class CheckBoxWithText : IconText
    {
        public readonly bool IsInverted;
        public readonly bool IsChecked;

        public CheckBoxWithText(string title, bool isChecked, System.Action onTap = null, bool isInverted = false)
            : base(title, onTap: onTap, titleStyle: SelmeTiaTextStyle.BodyStyle(isInverted))
        {
            IsChecked = isChecked;
            IsInverted = isInverted;
        }
    }
}

using SelmeTia.Util;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class CheckBoxWithText : IconText
    {
        public readonly bool IsInverted;
        public readonly bool IsChecked;
    }
}

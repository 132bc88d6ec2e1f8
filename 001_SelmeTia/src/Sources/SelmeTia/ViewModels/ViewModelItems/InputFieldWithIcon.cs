using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class InputFieldWithIcon : InputField
    {
        public readonly string Icon;

        public InputFieldWithIcon(string title, string value, string icon, InputFieldType type, string placeholder, string errorText = null, Action<string> onTextChanged = null, SelmeTiaTextStyle textStyle = null, int? maxDigits = null)
            : base(title, value, type, placeholder, errorText, onTextChanged, null, maxDigits)
        {
            Icon = icon;
            TextStyle = textStyle;
        }
    }
}

/*
 * Adds an icon to an InputField; emptyText becomes the title.
 */
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class InputFieldWithIcon : InputField
    {
        public readonly string Icon;

        public InputFieldWithIcon(string emptyText, string initialText, string icon, InputFieldType inputFieldType, string placeholder, string errorText = null, Action<string> updatedCallback = null, SelmeTiaTextStyle style = null, int? maxDigits = null)
            : base(emptyText, initialText, inputFieldType, placeholder, errorText, updatedCallback, null, maxDigits)
        {
            Icon = icon;
            if (style != null) TextStyle = style;
        }
    }
}

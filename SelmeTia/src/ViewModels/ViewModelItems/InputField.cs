/*
 * Holds a labelled text field's value, type, placeholder, error text, style and digit limit, and
 * reports value changes to a callback.
 */
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class InputField
    {
        public readonly Text Title;
        private string _value;
        public readonly InputFieldType Type;
        public readonly string Placeholder;
        public string ErrorText;
        private readonly Action<string> _onTextChanged;
        public SelmeTiaTextStyle TextStyle;
        public readonly int? MaxDigits;

        public string Value
        {
            get { return _value; }
            // There is no callback when the value is unchanged, or when old and new both count as
            // null or empty by IsNullOrEmpty, so a change from null to "" is not reported.
            set
            {
                if (_value == value)
                    return;
                if (_value.IsNullOrEmpty() && value.IsNullOrEmpty())
                    return;
                _value = value;
                _onTextChanged?.Invoke(value);
            }
        }

        public InputField(string title, string value, InputFieldType type, string placeholder = null, string errorText = null, Action<string> onTextChanged = null, SelmeTiaTextStyle textStyle = null, int? maxDigits = null)
        {
            Title = new Text(title);
            // Assigned through the setter before _onTextChanged is set, so the initial value never
            // triggers the callback.
            Value = value;
            Type = type;
            Placeholder = placeholder;
            ErrorText = errorText;
            _onTextChanged = onTextChanged;
            TextStyle = textStyle ?? SelmeTiaTextStyle.InputFieldStyle();
            MaxDigits = maxDigits;
        }
    }
}

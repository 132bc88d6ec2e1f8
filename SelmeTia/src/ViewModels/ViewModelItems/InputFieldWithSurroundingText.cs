/*
 * Input field flanked by text on both sides. InputField gets null first, then the value, type,
 * callback and style, while the pre and post texts share one surroundingTextStyle, null by
 * default.
 */
namespace SelmeTia.ViewModels.ViewModelItems
{
    public class InputFieldWithSurroundingText : InputField
    {
        public readonly Text PreText;
        public readonly Text PostText;

        public InputFieldWithSurroundingText(string preText, string postText, string value, InputFieldType type, System.Action<string> onTextChanged = null, SelmeTiaTextStyle surroundingTextStyle = null, SelmeTiaTextStyle textStyle = null)
            : base(null, value, type, onTextChanged: onTextChanged, textStyle: textStyle)
        {
            PreText = new Text(preText, surroundingTextStyle);
            PostText = new Text(postText, surroundingTextStyle);
        }
    }
}

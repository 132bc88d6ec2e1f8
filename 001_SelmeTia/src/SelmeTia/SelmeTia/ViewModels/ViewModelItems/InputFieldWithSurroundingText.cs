namespace SelmeTia.ViewModels.ViewModelItems
{
    public class InputFieldWithSurroundingText : InputField
    {
        public readonly Text PreText;
        public readonly Text PostText;
    }
}

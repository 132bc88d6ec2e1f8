namespace SelmeTia.ViewModels.ViewModelItems
{
    public enum InputFieldType
    {
        Text, Numeric, Phone, Email, Secret, Otp
    }
}

/*
 * Input field kinds; Password and PhoneNumber alias Secret and Phone.
 */
namespace SelmeTia.ViewModels.ViewModelItems
{
    public enum InputFieldType
    {
        Text, Numeric, Phone, Email, Secret, Otp,
        Number, Decimal, Name, PersonInitials,
        Password = Secret, PhoneNumber = Phone
    }
}

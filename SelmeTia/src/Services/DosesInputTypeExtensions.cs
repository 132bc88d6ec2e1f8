/*
 * Turns a doses input choice into the Dutch option text the user picks from, one fixed text per
 * known member.
 */
namespace SelmeTia.Services
{
    public static class DosesInputTypeExtensions
    {
        // The option texts of the doses choice; PrescriptionResources only holds the explanations.
        public static string ToReadableString(this DosesInputType type)
        {
            switch (type)
            {
                case DosesInputType.Constant:
                    return "Elke keer dezelfde dosis";
                case DosesInputType.Variable:
                    return "Wisselende dosis per moment";
                case DosesInputType.AtIntake:
                    return "Dosis invullen bij inname";
                case DosesInputType.OnSchedule:
                    return "Dosis volgens schema";
                // Any other value, such as a member without a case here, shows its enum name
                // instead of a Dutch text.
                default:
                    return type.ToString();
            }
        }
    }
}

/*
 * How the medicine in an adverse-effect report was given; Unknown is 0, and Other covers unlisted
 * routes.
 */
namespace SelmeTia.Models.AdverseEffect
{
    public enum Route
    {
        Unknown,
        Oral,
        Cutaneous,
        Epidural,
        IntraArticular,
        Intramuscular,
        Intravenous,
        Nasal,
        Ophthalmic,
        Rectal,
        Respiratory,
        Subcutaneous,
        Sublingual,
        Transdermal,
        Vaginal,
        Other
    }
}

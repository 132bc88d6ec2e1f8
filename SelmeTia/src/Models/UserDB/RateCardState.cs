/*
 * Declares the RateCardState enum, which has no named values.
 */
namespace SelmeTia.Models.UserDB
{
    public enum RateCardState
    {
    }
}

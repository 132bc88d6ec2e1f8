/*
 * Declares no members, so it can serve only as a type for feeling-score entries.
 */
namespace SelmeTia.Models.UserDB.FeelingScore
{
    public interface IFeelingScoreEntry
    {
    }
}

/*
 * Kind of backup timeline entry; Feeling, value 0, is its only member.
 */
namespace SelmeTia.Models.UserDB
{
    public enum BackupTimeLineEntryType
    {
        Feeling
    }
}

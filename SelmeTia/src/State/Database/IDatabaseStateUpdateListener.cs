/*
 * Callback interface that is handed the new DatabaseState after an update.
 */
namespace SelmeTia.State.Database
{
    public interface IDatabaseStateUpdateListener
    {
        void DatabaseUpdated(DatabaseState newState);
    }
}

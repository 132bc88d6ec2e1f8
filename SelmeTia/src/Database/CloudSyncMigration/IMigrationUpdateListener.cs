/*
 * Callbacks for a migration's start, its progress by step and item, and its completion.
 */
namespace SelmeTia.Database.CloudSyncMigration
{
    public interface IMigrationUpdateListener
    {
        void MigrationStarted();

        void UpdateMigrationProgress(int currentStep, int totalSteps, int currentItem, int totalItems);

        void MigrationCompleted();
    }
}

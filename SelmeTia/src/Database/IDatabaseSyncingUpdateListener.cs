/*
 * Callbacks for the start, operation-count progress, completion and failure of a database sync; a
 * failure names the tables that failed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelmeTia.Database
{
    public interface IDatabaseSyncingUpdateListener
    {
        void SyncStarted();

        void SyncProgressUpdated(long currentOperation, long totalOperations);

        void SyncCompleted();

        /// <returns>Whether the sync should be restarted</returns>
        Task<bool> SyncFailed(List<string> failedTables);
    }
}

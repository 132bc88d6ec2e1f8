/*
 * Empty common base for the offline and online states holding pulled data.
 */
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;

using SelmeTia.Api;

namespace SelmeTia.State.Database
{
    public abstract class DataPulledState : DatabaseState
    {
    }
}

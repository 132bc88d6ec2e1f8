/*
 * Callback interface that is handed the new AppState on a change.
 */
using SelmeTia.State.Database;

namespace SelmeTia.State.App
{
    public interface IAppStateUpdateListener
    {
        void AppStateChanged(AppState newState);
    }
}

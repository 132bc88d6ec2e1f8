/*
 * App state held while the database pulls data. It listens for database changes and moves to
 * RunningState once the data is pulled.
 */
using System.Threading.Tasks;
using SelmeTia.State.Database;

namespace SelmeTia.State.App
{
    public class PullingDataState : AppState, IDatabaseStateUpdateListener
    {
        public override Task LoadApp()
        {
            return Task.CompletedTask;
        }

        public override Task UpdateApp()
        {
            return Task.CompletedTask;
        }

        protected override void Start()
        {
        }

        void IDatabaseStateUpdateListener.DatabaseUpdated(DatabaseState newState)
        {
            // The Current check ignores notifications that arrive after the app has already left
            // this state.
            if (newState is DataPulledState && Current is PullingDataState)
            {
                SetNewState(new RunningState());
            }
        }
    }
}

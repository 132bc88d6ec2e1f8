using System;
using Android.OS;
using Android.Support.V7.App;
using SelmeTia.Database;
using SelmeTia.State.Database;

namespace SelmeTia.Droid.Components.Generic.Activities
{
    /// <summary>
    /// Base of every activity of the app: knows whether the activity is in the foreground and whether the
    /// user database is connected, and tells its listeners when the connection changes.
    /// </summary>
    public abstract class BaseActivity : AppCompatActivity, IDatabaseStateUpdateListener
    {
        /// <summary>
        /// True between OnResume and OnPause.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// True while the user database is connected (the database state machine is past its disconnected state).
        /// </summary>
        public bool IsDatabaseConnected { get; private set; }

        /// <summary>
        /// Raised on the main thread when the database connects (true) or disconnects (false).
        /// </summary>
        public event Action<bool> DatabaseConnectionChanged;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Reads the state at creation, so IsDatabaseConnected is right before the first update
            // arrives.
            IsDatabaseConnected = IsConnected(DatabaseManager.State);
            DatabaseState.UpdateListeners += this;
        }

        protected override void OnResume()
        {
            base.OnResume();

            IsActive = true;
            // Re-reads the state on every resume. UpdateConnection raises the event only when the
            // value differs from the stored one.
            UpdateConnection(IsConnected(DatabaseManager.State));
        }

        protected override void OnPause()
        {
            IsActive = false;

            base.OnPause();
        }

        protected override void OnDestroy()
        {
            DatabaseState.UpdateListeners -= this;

            base.OnDestroy();
        }

        /// <summary>
        /// Called when the data of the account has been pulled: the screens load their data again.
        /// </summary>
        public void PullDataCompleted()
        {
            // Raises true even when the connection was already known, so listeners reload after a
            // pull. Nothing is raised while disconnected.
            IsDatabaseConnected = IsConnected(DatabaseManager.State);
            if (IsDatabaseConnected)
            {
                DatabaseConnectionChanged?.Invoke(true);
            }
        }

        void IDatabaseStateUpdateListener.DatabaseUpdated(DatabaseState newState)
        {
            // The state is evaluated on the calling thread; only the flag update and the event
            // move to the UI thread.
            var connected = IsConnected(newState);
            RunOnUiThread(() => UpdateConnection(connected));
        }

        private void UpdateConnection(bool connected)
        {
            // A repeated state raises no event.
            if (connected == IsDatabaseConnected)
            {
                return;
            }

            IsDatabaseConnected = connected;
            DatabaseConnectionChanged?.Invoke(connected);
        }

        private static bool IsConnected(DatabaseState state)
        {
            // A null state counts as disconnected.
            return state != null && !(state is DisconnectedState);
        }
    }
}

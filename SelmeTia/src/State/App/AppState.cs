/*
 * Keeps one app-wide current state and moves between states through SetNewState, which carries the
 * app version forward, starts the new state and then tells the weakly held listeners. Initialize
 * must run before any state uses its helpers, because it hands the injected helpers both to this
 * class and to the database and account state classes. Lock and ReloadApp are the public ways to
 * switch states, and ReloadApp then awaits UpdateApp before LoadApp.
 */
using System.Threading;
using System.Threading.Tasks;

using SelmeTia.Database;
using SelmeTia.State.Account;

namespace SelmeTia.State.App
{
    public abstract class AppState
    {
        public static AppState Current { get; private set; } = new LoadingState();

        public static WeakListenerCollection<IAppStateUpdateListener> UpdateListeners =
            new WeakListenerCollection<IAppStateUpdateListener>();

        protected static IDatabaseConnectionHelper DatabaseConnectionHelper;
        protected static IAccountStateHelper        AccountStateHelper;

        public string AppVersion { get; protected set; }

        protected static IAppStateHelper AppStateHelper { get; set; }

        public static void Initialize(IAppStateHelper appStateHelper,
                                      IAccountStateHelper accountStateHelper,
                                      IDatabaseConnectionHelper databaseConnectionHelper)
        {
            AppStateHelper = appStateHelper;

            DatabaseConnectionHelper = databaseConnectionHelper;
            // Initialize also sets the static helpers of DatabaseState and AccountState, so it has
            // to run before those states need them.
            Database.DatabaseState.ConnectionHelper = databaseConnectionHelper;

            AccountStateHelper = accountStateHelper;
            Account.AccountState.AccountStateHelper = accountStateHelper;
        }

        protected void SetNewState(AppState state)
        {
            // The check compares against Current, not this instance, so switching to the type
            // already active is a no-op: a second Lock while locked changes nothing and notifies
            // no one.
            if (Current.GetType() == state.GetType())
                return;
            state.AppVersion = AppVersion;
            // Current is set before Start, so Start and any listener already see the new state as
            // current.
            Current          = state;
            state.Start();
            UpdateListeners.NotifiyListeners(l => l.AppStateChanged(state));
        }

        public void Lock()
        {
            if (!(Current is LockedState))
                SetNewState(new LockedState());
        }

        public async Task ReloadApp()
        {
            // A call made while loading returns at once without reloading.
            if (Current is LoadingState)
            {
                return;
            }
            SetNewState(new LoadingState());
            // UpdateApp finishes before LoadApp starts, and both are called on whatever Current is
            // after the switch.
            await Current.UpdateApp();
            await Current.LoadApp();
        }

        protected abstract void Start();

        public abstract Task LoadApp();
        public abstract Task UpdateApp();
    }
}

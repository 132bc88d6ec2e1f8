/*
 * App state entered when the account is revoked. Load and update do nothing, and entering it logs
 * the user out of the database.
 */
using System.Threading.Tasks;
using SelmeTia.Database;

namespace SelmeTia.State.App
{
    public class LockedState : AppState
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
            DatabaseManager.State.LogoutUser();
        }
    }
}

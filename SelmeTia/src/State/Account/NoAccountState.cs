/*
 * Initial account state that picks the real one. LoadUser fetches the stored credentials, then
 * moves to the revoked, full or anonymous state, depending on the username and the lock flag.
 */
using System.Threading.Tasks;
using SelmeTia.Api;
using SelmeTia.DI;
using SelmeTia.Models.UserDB;

namespace SelmeTia.State.Account
{
    public class NoAccountState : AccountState
    {
        public override void LoadUser()
        {
            MedApi.UserGetter(MedApi.API_BASE_HOST);

            // Assigning the stored guid also writes it back to the helper before the next state is
            // chosen.
            UserGuid = AccountStateHelper.LastUserGuid;

            if (MedApi.Username?.IsValidEmail() == true)
            {
                if (LocalDefaults.Instance.IsLocked)
                {
                    SetNewState(new RevokedLoginState());
                }
                else
                {
                    SetNewState(new SelmeTiaAccountState());
                }
            }
            else
            {
                // A missing username clears the refresh token. A non-empty username that is not an
                // email keeps it and still leads to the anonymous state.
                if (MedApi.Username.IsNullOrEmpty())
                {
                    Container.Resolve<ICurrentApiUser>().RefreshToken = null;
                }

                SetNewState(new AnonymousState());
            }
        }

        protected override void Start()
        {
        }

        public override Task LoginUser()
        {
            return Task.CompletedTask;
        }

        public override void LogoutUser()
        {
            // Logging out from here goes straight to the revoked state, whose Start locks the app.
            SetNewState(new RevokedLoginState());
        }
    }
}

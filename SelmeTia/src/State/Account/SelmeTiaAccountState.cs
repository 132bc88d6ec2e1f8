/*
 * Account state for a user whose username is a valid email while the app is not locked. Login
 * requests a token, and logout moves to the revoked state.
 */
using System;
using System.Threading.Tasks;
using SelmeTia.Api;
using SelmeTia.State.App;

namespace SelmeTia.State.Account
{
    public class SelmeTiaAccountState : AccountState
    {
        public override void LoadUser()
        {
        }

        public override async Task LoginUser()
        {
            try
            {
                await MedApi.GetUserToken();
            }
            catch (Exception e)
            {
                // Failures are recorded and logged, so they don't fault the returned task.
                LastException = e;

                Logger.Log($"Logging in to selmetia account failed with exception: {e}");
            }
        }

        protected override void Start()
        {
        }

        public override void LogoutUser()
        {
            SetNewState(new RevokedLoginState());
        }
    }
}

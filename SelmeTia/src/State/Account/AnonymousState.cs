/*
 * Account state for a user whose username is not a valid email. Only LoginUser does work: it
 * requests a token and records any failure instead of throwing.
 */
using System;
using System.Threading.Tasks;
using SelmeTia.Api;

namespace SelmeTia.State.Account
{
    public class AnonymousState : AccountState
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
                // Kept so callers can inspect the failure after the returned task completes
                // normally.
                LastException = e;

                Logger.Log($"Logging in to anonymous account failed with exception: {e}");
            }
        }

        protected override void Start()
        {
        }

        public override void LogoutUser()
        {
        }
    }
}

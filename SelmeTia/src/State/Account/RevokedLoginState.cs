/*
 * Final account state: entering it locks the app, logout does nothing, and loading or logging in
 * throws NotSupportedException.
 */
using System;
using System.Threading.Tasks;
using SelmeTia.State.App;

namespace SelmeTia.State.Account
{
    public class RevokedLoginState : AccountState
    {
        public override void LoadUser()
        {
            throw new NotSupportedException();
        }

        public override Task LoginUser()
        {
            throw new NotSupportedException();
        }

        public override void LogoutUser()
        {
        }

        protected override void Start()
        {
            // Runs on entry through SetNewState.
            AppState.Current.Lock();
        }
    }
}

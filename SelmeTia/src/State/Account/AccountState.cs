/*
 * Base of the account state machine: Current holds the active state, and SetNewState swaps it,
 * copies the user guid across and then calls the new state's Start. The guid is cached per
 * instance, with fallbacks to the helper's stored guid and then to the access token.
 */
using System;
using System.Threading.Tasks;
using SelmeTia.Api;
using SelmeTia.DI;
using SelmeTia.State.App;

namespace SelmeTia.State.Account
{
    public abstract class AccountState
    {
        public static AccountState Current = new NoAccountState();

        public static IAccountStateHelper AccountStateHelper { protected get; set; }

        string _userGuid;
        public string UserGuid
        {
            get
            {
                // A cached value wins; otherwise the helper's stored guid is cached. A guid read
                // from the token is returned but not cached, and any failure there yields null.
                _userGuid = _userGuid ?? AccountStateHelper.LastUserGuid;

                string userGuid = _userGuid;

                if (userGuid == null)
                {
                    try
                    {
                        userGuid = MedApi.GetUserGuidFromAccessToken();
                    }
                    catch
                    {
                    }
                }

                return userGuid;
            }
            set
            {
                AccountStateHelper.LastUserGuid = value;

                // Moving from one known guid to a different one restarts the account flow. The
                // first assignment, or one with the same value, only caches it.
                if (!_userGuid.IsNullOrEmpty() && _userGuid != value)
                {
                    SetNewState(new NoAccountState());

                    // SetNewState copied the old guid, so the new state's cache is overwritten
                    // with the incoming one before LoadUser runs in the background.
                    Current._userGuid = value;

                    Task.Run(() =>
                    {
                        Current.LoadUser();
                    });
                }
                else
                {
                    _userGuid = value;
                }
            }
        }

        public void ResetUserGuid()
        {
            // A non-empty marker, so the next assignment of any real guid takes the restart branch
            // above.
            _userGuid = "isResetting";
        }

        public static Exception LastException;

        protected void SetNewState(AccountState state)
        {
            state._userGuid = UserGuid;

            Current = state;

            state.Start();
        }

        protected abstract void Start();
        public abstract void LoadUser();
        public abstract Task LoginUser();
        public abstract void LogoutUser();
    }
}

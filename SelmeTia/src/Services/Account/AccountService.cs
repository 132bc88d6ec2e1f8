/*
 * Answers account questions for the signed-in user. Account details are fetched from the API once
 * and then served from a cache. Login state and username come from the injected current API user.
 */
using SelmeTia.Api;
using System;
using System.Threading.Tasks;

namespace SelmeTia.Services.Account
{
    public class AccountService : IAccountService
    {
        readonly IMedApi _api;

        /// <summary>
        /// Set after the first successful fetch and never cleared here, so later calls skip the
        /// API.
        /// </summary>
        private AccountInfo _lastKnownAccountInfo;

        readonly ICurrentApiUser _currentUser;

        public AccountService(IMedApi api, ICurrentApiUser currentApiUser)
        {
            _api = api;
            _currentUser = currentApiUser;
        }

        public async Task<AccountInfo> GetAccountInfo()
        {
            try
            {
                if (_lastKnownAccountInfo != null)
                {
                    return _lastKnownAccountInfo;
                }
                _lastKnownAccountInfo = await _api.GetAccountInfo();
                return _lastKnownAccountInfo;
            }
            catch (Exception)
            {
                // A failure returns null and leaves the cache empty, so the next call tries again.
                return null;
            }
        }

        public bool IsLoggedIn()
        {
            // Logged in means the stored username passes the email check.
            return _currentUser.Username.IsValidEmail();
        }

        public string GetUsername()
        {
            return _currentUser.Username;
        }
    }
}

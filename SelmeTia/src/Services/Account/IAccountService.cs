using SelmeTia.Api;
using SelmeTia.Services;
using SelmeTia.State.Account;
using SelmeTia.Util;
using System.Threading.Tasks;
using SelmeTia.State.App;
using static SelmeTia.Services.DependencyInitializer;

namespace SelmeTia.Services.Account
{
    /// <summary>
    /// Only GetAccountInfo is asynchronous; IsLoggedIn and GetUsername return at once, so callers
    /// can check them without awaiting.
    /// </summary>
    public interface IAccountService
    {
        /// <summary>
        /// Gets the account information for the currently logged in user account
        /// </summary>
        /// <returns></returns>
        Task<AccountInfo> GetAccountInfo();

        /// <summary>
        /// Checks if the account has valid credentials
        /// </summary>
        /// <returns></returns>
        bool IsLoggedIn();

        /// <summary>
        /// Gets the username of the currently logged in user
        /// </summary>
        /// <returns></returns>
        string GetUsername();
    }
}

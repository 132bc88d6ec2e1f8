/*
 * Declares app-level state: the installed version and platform, a hook for configuring an
 * HttpClientHandler, an API status check against Features, and storage of credentials per host and
 * of a refresh token as a JSON string.
 */
using Newtonsoft.Json;
using SelmeTia.Api;
using SelmeTia.Util;
using System.Net.Http;
using System.Net.Http.Headers;
using static SelmeTia.Services.DependencyInitializer;
using SelmeTia.Models;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.UserDB;
using SelmeTia.State.Database;

namespace SelmeTia.State.App
{
    public interface IAppStateHelper
    {
        /// <summary>
        /// ApplicationVersion i.e. XX.XX.XX
        /// </summary>
        string InstalledAppVersion { get; }

        Platform Platform { get; }

        void HandlerModifier(HttpClientHandler handler);

        void CheckApiStatus(Features features);

        void RequestUserCredentials(string host);

        void StoreUserCredentials(string username, string password, string host);

        void StoreRefreshToken(string refreshTokenJson);

        string RequestRefreshToken();

        void SetUserCredentials(UserCredentials userCredentials, string host);

        UserCredentials GetUserCredentials(string host);
    }

    /// <summary>
    /// Plain username and password pair that SetUserCredentials takes and GetUserCredentials
    /// returns for a host.
    /// </summary>
    public struct UserCredentials
    {
        public string Username;
        public string Password;
    }
}

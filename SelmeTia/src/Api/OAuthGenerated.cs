/*
 * Declares the state an API caller keeps: user and client access tokens, the stored credentials, a
 * refresh token, and a hook called on token expiry.
 */
using System.Net.Http;

namespace SelmeTia.Api
{
    public interface ICurrentApiUser
    {
        MedApi.OauthTokenInfo UserAccessToken { get; set; }
        MedApi.OauthTokenInfo ClientAccessToken { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        string RefreshToken { get; set; }

        void AccessTokenExpired();
    }
}

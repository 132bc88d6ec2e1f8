namespace SelmeTia.Api
{
    public class CurrentApiUser : ICurrentApiUser
    {
        // A Token needed to authorize all requests to the API
        public MedApi.OauthTokenInfo UserAccessToken { get; set; }
        public MedApi.OauthTokenInfo ClientAccessToken { get; set; }

        // Registration credentials
        public string Username { get; set; }
        public string Password { get; set; }

        // Refresh token
        public string RefreshToken { get; set; }

        /// <summary>
        /// Only the user token is marked expired and the client token is left as is. Nothing
        /// happens when there is no user token yet.
        /// </summary>
        public void AccessTokenExpired()
        {
            UserAccessToken?.Expired();
        }
    }
}

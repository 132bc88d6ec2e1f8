/*
 * Token response fields under their OAuth 2.0 names: the access token and its type, the lifetime
 * in seconds, a refresh token and the granted scope.
 */
using Newtonsoft.Json;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public class PKBApiTokenResponse
        {
            [JsonProperty(PropertyName = "access_token")]
            public string AccessToken { get; set; }

            [JsonProperty(PropertyName = "token_type")]
            public string TokenType { get; set; }

            [JsonProperty(PropertyName = "expires_in")]
            public int ExpiresIn { get; set; }

            [JsonProperty(PropertyName = "refresh_token")]
            public string RefreshToken { get; set; }

            [JsonProperty(PropertyName = "scope")]
            public string Scope { get; set; }
        }
    }
}

/*
 * Maps the JSON account object to settable properties through Newtonsoft.Json. The snake_case keys
 * shown are used in JSON, while code uses the property names.
 */
using Newtonsoft.Json;

namespace SelmeTia.Api
{
    public class Account
	{
	    [JsonProperty(PropertyName = "username")]
	    public string UserName { get; set; }

	    [JsonProperty(PropertyName = "password")]
		public string Password { get; set; }

	    [JsonProperty(PropertyName = "guid")]
		public string Guid { get; set; }

        /// <summary>
        /// The timestamps stay raw strings, and no date parsing happens here.
        /// </summary>
        [JsonProperty(PropertyName = "updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty(PropertyName = "created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty(PropertyName = "onboarding_deck_guid")]
        public string OnboardingDeckGuid { get; set; }
    }
}

/*
 * Holds the email, jwt, guid and forum-enrolment flag that Newtonsoft.Json reads from or writes to
 * JSON under the keys shown.
 */
using Newtonsoft.Json;

namespace SelmeTia.Api {
	public class AccountInfo {
		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("jwt")]
		public string Jwt { get; set; }

		[JsonProperty(PropertyName = "guid")]
		public string Guid { get; set; }

		[JsonProperty(PropertyName = "enrolled_for_forum")]
		public bool IsEnrolledForForum { get; set; }
	}
}

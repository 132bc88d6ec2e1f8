/*
 * Carries a one-time password and a password as JSON fields to verify a backup.
 */
using Newtonsoft.Json;

namespace SelmeTia
{
    public class BackupVerify
    {

        #region Declarations
        [JsonProperty(PropertyName = "oneTimePassword")]
        public string OneTimePassword;
        [JsonProperty(PropertyName = "password")]
        public string Password;
        #endregion

        public BackupVerify()
        {
        }
    }
}

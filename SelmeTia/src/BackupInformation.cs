/*
 * Carries a phone number and password as JSON for a backup request; a null password is left out of
 * the output.
 */
using System;
using Newtonsoft.Json;

namespace SelmeTia
{
    public class BackupInformation
    {
        #region Declarations
        [JsonProperty(PropertyName = "phoneNumber")]
        public String PhoneNumber;
        [JsonProperty(PropertyName = "password", NullValueHandling = NullValueHandling.Ignore)]
        public String Password;
        #endregion

        public BackupInformation()
        {
        }
    }
}

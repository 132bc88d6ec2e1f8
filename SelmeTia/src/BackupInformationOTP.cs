/*
 * Holds phone number, password and one-time password under camel-case JSON keys; a null password
 * is still written here, as JSON null.
 */
using System;
using Newtonsoft.Json;

namespace SelmeTia
{
    public class BackupInformationOTP
    {
        #region Declarations
        [JsonProperty(PropertyName = "phoneNumber")]
        public String PhoneNumber;
        [JsonProperty(PropertyName = "password")]
        public String Password;
        [JsonProperty(PropertyName = "oneTimePassword")]
        public String OneTimePassword;
        #endregion

        public BackupInformationOTP()
        {
        }
    }
}

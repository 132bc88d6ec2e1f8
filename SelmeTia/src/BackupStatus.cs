/*
 * Maps a backup status response for this device and another device, each a status string and a
 * last-backup time. Two computed properties turn each string into a BackupStatusType.
 */
using System;
using Newtonsoft.Json;

namespace SelmeTia
{
    public class BackupStatus
    {

        #region Declarations
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("lastBackupDateTime")]
        public DateTime LastBackupDateTime { get; set; }
        [JsonProperty("otherDeviceStatus")]
        public string OtherDeviceStatus { get; set; }
        [JsonProperty("lastOtherDeviceBackupDateTime")]
        public DateTime OtherDeviceLastBackupDateTime { get; set; }
        #endregion

        public BackupStatusType ParsedStatus
        {
            get
            {
                // Matching is exact and case-sensitive, so "Enabled" or "ENABLED" falls through to
                // Unknown. Status must be non-null, because Equals is called on it.
                if (Status.Equals("enabled"))
                    return BackupStatusType.Enabled;
                if (Status.Equals("disabled"))
                    return BackupStatusType.Disabled;
                if (Status.Equals("verify"))
                    return BackupStatusType.Verify;
                return BackupStatusType.Unknown;
            }
        }

        public BackupStatusType OtherDeviceParsedStatus
        {
            get
            {
                // Same mapping as ParsedStatus, applied to OtherDeviceStatus, which likewise must
                // be non-null.
                if (OtherDeviceStatus.Equals("enabled"))
                    return BackupStatusType.Enabled;
                if (OtherDeviceStatus.Equals("disabled"))
                    return BackupStatusType.Disabled;
                if (OtherDeviceStatus.Equals("verify"))
                    return BackupStatusType.Verify;
                return BackupStatusType.Unknown;
            }
        }
    }
}

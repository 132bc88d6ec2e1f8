// Stands in for the SelmeTia backend: its stored state, one JSON file (state.json) in the data folder plus
// one file per stored backup blob (backups/<account guid>.bin).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelmeTia.Server
{
    public class AccountRecord
    {
        public string Guid { get; set; }
        public string Username { get; set; }
        public string PasswordHash { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public bool EnrolledForForum { get; set; }
        // Raised by each password login: user tokens issued before it (another phone's) are refused.
        public int TokenGeneration { get; set; }
        public List<string> VerifiedEmails { get; set; } = new List<string>();
        public List<string> VerifiedPhoneNumbers { get; set; } = new List<string>();
        public JsonNode UserInfo { get; set; }
        public List<string> EnabledModules { get; set; } = new List<string>();
        public List<JsonNode> DynamicLinks { get; set; } = new List<JsonNode>();
        public Dictionary<string, JsonNode> Devices { get; set; } = new Dictionary<string, JsonNode>();
        public BackupRecord Backup { get; set; } = new BackupRecord();
    }

    public class BackupRecord
    {
        public string Status { get; set; } = "disabled";
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
        public DateTime LastBackupAt { get; set; }
        public bool HasBlob { get; set; }
    }

    public class RefreshRecord
    {
        public string Account { get; set; }
        public string ClientId { get; set; }
        public DateTime ExpiresAt { get; set; }
    }

    public class CodeRecord
    {
        public string Kind { get; set; }
        public string Account { get; set; }
        public string Target { get; set; }
        public string Code { get; set; }
        public DateTime CreatedAt { get; set; }
        public bool Used { get; set; }
    }

    public class OrderRecord
    {
        public string Guid { get; set; }
        public string Account { get; set; }
        public string PharmacyGuid { get; set; }
        public JsonNode Order { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class StateData
    {
        public string SigningKey { get; set; }
        public long Counter { get; set; }
        public Dictionary<string, AccountRecord> Accounts { get; set; } = new Dictionary<string, AccountRecord>();
        public Dictionary<string, RefreshRecord> RefreshTokens { get; set; } = new Dictionary<string, RefreshRecord>();
        public List<CodeRecord> Codes { get; set; } = new List<CodeRecord>();
        public List<OrderRecord> Orders { get; set; } = new List<OrderRecord>();
        public Dictionary<string, string> QrLogins { get; set; } = new Dictionary<string, string>();
        // "<account guid>/<table>" → id → item
        public Dictionary<string, Dictionary<string, JsonObject>> Tables { get; set; } = new Dictionary<string, Dictionary<string, JsonObject>>();
    }

    public class Store
    {
        public readonly object Gate = new object();
        public readonly StateData Data;
        private readonly string folder;
        private readonly string file;

        public Store(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(Path.Combine(folder, "backups"));
            file = Path.Combine(folder, "state.json");
            Data = File.Exists(file) ? JsonSerializer.Deserialize<StateData>(File.ReadAllText(file)) : new StateData();
            if (Data.SigningKey == null)
            {
                Data.SigningKey = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
                Save();
            }
        }

        public void Save()
        {
            var temp = file + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(Data));
            File.Move(temp, file, true);
        }

        public string BlobPath(string account)
        {
            return Path.Combine(folder, "backups", account + ".bin");
        }
    }
}

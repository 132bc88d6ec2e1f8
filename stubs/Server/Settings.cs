// Stands in for the SelmeTia backend: its settings, from settings.json beside the program and the command line
// (--port, --data, --client-id, --client-secret, --settings FILE).
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelmeTia.Server
{
    public class Settings
    {
        [JsonPropertyName("port")] public int Port { get; set; } = 5443;
        [JsonPropertyName("data")] public string DataFolder { get; set; } = "./data";
        [JsonPropertyName("clientId")] public string ClientId { get; set; }
        [JsonPropertyName("clientSecret")] public string ClientSecret { get; set; }
        [JsonPropertyName("accessTokenSeconds")] public int AccessTokenSeconds { get; set; } = 3600;
        [JsonPropertyName("refreshTokenDays")] public int RefreshTokenDays { get; set; } = 90;
        [JsonPropertyName("codeSeconds")] public int CodeSeconds { get; set; } = 600;
        [JsonPropertyName("codesPerHour")] public int CodesPerHour { get; set; } = 5;
        [JsonPropertyName("orderStepSeconds")] public int OrderStepSeconds { get; set; } = 60;

        public static Settings Load(string[] args)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "settings.json");
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--settings")
                    file = args[i + 1];
            var settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(file));
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": settings.Port = int.Parse(args[i + 1]); break;
                    case "--data": settings.DataFolder = args[i + 1]; break;
                    case "--client-id": settings.ClientId = args[i + 1]; break;
                    case "--client-secret": settings.ClientSecret = args[i + 1]; break;
                    case "--settings": break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            return settings;
        }
    }
}

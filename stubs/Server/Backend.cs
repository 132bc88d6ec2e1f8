// Stands in for the SelmeTia backend: what every endpoint shares (settings, state, seed data, access tokens
// as HS256 JWTs whose `sub` is the account guid, one-time codes sent by the mail/SMS gateway stand-in).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace SelmeTia.Server
{
    public class Seed
    {
        public readonly JsonArray Pharmacies;
        public readonly JsonObject PharmacyServices;
        public readonly JsonArray HealthcareProviders;
        public readonly JsonObject Features;
        public readonly JsonObject LegacyUpdates;
        public readonly JsonArray OrderStatuses;

        public Seed(string folder)
        {
            JsonNode Read(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(folder, name)));
            Pharmacies = Read("pharmacies.json").AsArray();
            PharmacyServices = Read("pharmacy-services.json").AsObject();
            HealthcareProviders = Read("healthcare-providers.json").AsArray();
            Features = Read("features.json").AsObject();
            LegacyUpdates = Read("legacy-updates.json").AsObject();
            OrderStatuses = Read("order-statuses.json").AsArray();
        }
    }

    public class Backend
    {
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNamingPolicy = null, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public readonly Settings Settings;
        public readonly Store Store;
        public readonly Seed Seed;
        public string BaseUrl;

        public Backend(Settings settings, Store store, Seed seed)
        {
            Settings = settings;
            Store = store;
            Seed = seed;
        }

        // Runs one request's work on the state under the lock and stores the state after it.
        public IResult Locked(Func<IResult> work)
        {
            lock (Store.Gate)
            {
                var result = work();
                Store.Save();
                return result;
            }
        }

        // Maps an endpoint of the signed-in user: reads the JSON body (POST, PUT), then runs the work under the lock
        // for the account of the request's user token; 401 without one (the client then renews its token and retries).
        public void MapUser(WebApplication app, string method, string path, Func<HttpContext, JsonObject, AccountRecord, IResult> work)
        {
            app.MapMethods(path, new[] { method }, async (HttpContext context) =>
            {
                var body = method == "POST" || method == "PUT" ? await Body(context.Request) : new JsonObject();
                return Locked(() =>
                {
                    var account = User(context);
                    return account == null ? Results.Unauthorized() : work(context, body, account);
                });
            });
        }

        public static async System.Threading.Tasks.Task<JsonObject> Body(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            return text.Trim().Length == 0 ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject();
        }

        // A query string parameter, or null when it is absent or empty.
        public static string Query(HttpContext context, string name)
        {
            var value = context.Request.Query[name].ToString();
            return value.Length == 0 ? null : value;
        }

        public static DateTime Now => new DateTime(DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond * TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);

        public static string Iso(DateTime time) => time.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

        public static IResult Ok(object value) => Results.Json(value, Json);

        public static IResult Status(int status, object value = null) => value == null ? Results.StatusCode(status) : Results.Json(value, Json, null, status);

        public static string NewGuid() => Guid.NewGuid().ToString();

        private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static byte[] FromBase64Url(string text)
        {
            var s = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }

        private byte[] Sign(string data) => HMACSHA256.HashData(Convert.FromBase64String(Store.Data.SigningKey), Encoding.ASCII.GetBytes(data));

        public string IssueToken(string subject, string type, string scopes)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var payload = new JsonObject
            {
                ["sub"] = subject, ["typ"] = type, ["scopes"] = scopes, ["jti"] = NewGuid(),
                ["iat"] = now, ["exp"] = now + Settings.AccessTokenSeconds
            };
            var account = type == "user" ? Store.Data.Accounts.GetValueOrDefault(subject) : null;
            if (account != null)
                payload["gen"] = account.TokenGeneration;
            var head = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + Base64Url(Encoding.UTF8.GetBytes(payload.ToJsonString()));
            return head + "." + Base64Url(Sign(head));
        }

        // The payload of a valid, unexpired token; null otherwise.
        public JsonObject ReadToken(string token)
        {
            var parts = token?.Split('.');
            if (parts == null || parts.Length != 3)
                return null;
            try
            {
                if (!CryptographicOperations.FixedTimeEquals(FromBase64Url(parts[2]), Sign(parts[0] + "." + parts[1])))
                    return null;
                var payload = JsonNode.Parse(FromBase64Url(parts[1])).AsObject();
                if ((long)payload["exp"] <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                    return null;
                // A user token from before the account's last login (on another phone) is revoked.
                var account = (string)payload["typ"] == "user" ? Store.Data.Accounts.GetValueOrDefault((string)payload["sub"] ?? "") : null;
                return account != null && (int?)payload["gen"] != account.TokenGeneration ? null : payload;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private JsonObject BearerPayload(HttpContext context)
        {
            var header = context.Request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") ? ReadToken(header.Substring(7)) : null;
        }

        // Any valid token: the client's or a user's (the client asks with its user token once it has one).
        public bool HasToken(HttpContext context) => BearerPayload(context) != null;

        // The account of a valid user token, or null (the caller answers 401).
        public AccountRecord User(HttpContext context, string token = null)
        {
            var payload = token == null ? BearerPayload(context) : ReadToken(token);
            if (payload == null || (string)payload["typ"] != "user")
                return null;
            return Store.Data.Accounts.GetValueOrDefault((string)payload["sub"]);
        }

        public static string HashPassword(string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 32));
        }

        public static bool CheckPassword(AccountRecord account, string password)
        {
            if (password == null || account.PasswordHash == null)
                return false;
            var parts = account.PasswordHash.Split(':');
            var hash = Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(parts[0]), 10000, HashAlgorithmName.SHA256, 32);
            return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(parts[1]));
        }

        // Whether the account asked for too many codes of this kind in the last hour (→ 429).
        public bool TooManyCodes(string kind, string account)
        {
            var since = DateTime.UtcNow.AddHours(-1);
            return Store.Data.Codes.Count(c => c.Kind == kind && c.Account == account && c.CreatedAt > since) >= Settings.CodesPerHour;
        }

        // A new one-time code, "sent" by printing it on the console: the mail and SMS gateway's stand-in.
        public string SendCode(string kind, string account, string target)
        {
            var code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            Store.Data.Codes.Add(new CodeRecord { Kind = kind, Account = account, Target = target, Code = code, CreatedAt = DateTime.UtcNow });
            if (kind == "email")
                Console.WriteLine("[mail] " + target + ": bevestig uw e-mailadres met code " + code + ": " + BaseUrl
                    + "account/verify/email?email=" + Uri.EscapeDataString(target) + "&code=" + code);
            else
                Console.WriteLine("[sms] " + target + ": uw SelmeTia-code is " + code);
            return code;
        }

        // Uses up a matching unexpired code; account null matches any account. Returns the code's record or null.
        public CodeRecord UseCode(string kind, string account, string target, string code)
        {
            var since = DateTime.UtcNow.AddSeconds(-Settings.CodeSeconds);
            var match = Store.Data.Codes.LastOrDefault(c => c.Kind == kind && !c.Used && c.Target == target && c.Code == code
                && c.CreatedAt > since && (account == null || c.Account == account));
            if (match != null)
                match.Used = true;
            return match;
        }
    }
}

// Stands in for the SelmeTia backend: the encrypted database backup (one blob per account, tied to a phone
// number; fetching or moving another device's backup needs a one-time password sent to that phone).
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace SelmeTia.Server
{
    public static class BackupEndpoints
    {
        private static string BackupPhone(AccountRecord account) => account.Backup.PhoneNumber ?? account.PhoneNumber;

        public static void Map(WebApplication app, Backend b)
        {
            var data = b.Store.Data;

            // Parameters come in the JSON body or, where the client sends none, in the query string.
            string Field(JsonObject body, HttpContext context, string name) => (string)body[name] ?? Backend.Query(context, name);

            // The account whose backup the phone number and one-time password open, after the password check; or an error.
            (AccountRecord, IResult) Owner(HttpContext context, JsonObject body, AccountRecord account)
            {
                var phone = Field(body, context, "phoneNumber");
                if (b.UseCode("backup", account.Guid, phone, Field(body, context, "oneTimePassword")) == null)
                    return (null, Backend.Status(406, new { error = "invalid_otp" }));
                var owner = BackupPhone(account) == phone && account.Backup.HasBlob ? account
                    : data.Accounts.Values.FirstOrDefault(a => BackupPhone(a) == phone && a.Backup.HasBlob);
                if (owner == null)
                    return (null, Results.NotFound());
                if (owner.Backup.Password != null && owner.Backup.Password != Field(body, context, "password"))
                    return (null, Backend.Status(403, new { error = "invalid_password" }));
                return (owner, null);
            }

            IResult Blob(AccountRecord owner) => Results.File(File.ReadAllBytes(b.Store.BlobPath(owner.Guid)), "application/octet-stream");

            b.MapUser(app, "POST", "/backup/request", (context, body, account) =>
            {
                var phone = Field(body, context, "phoneNumber");
                if (phone == null)
                    return Results.BadRequest();
                if (b.TooManyCodes("backup", account.Guid))
                    return Backend.Status(429);
                b.SendCode("backup", account.Guid, phone);
                return Results.Ok();
            });

            b.MapUser(app, "POST", "/backup/enable", (context, body, account) =>
            {
                var phone = Field(body, context, "phoneNumber");
                if (b.UseCode("backup", account.Guid, phone, Field(body, context, "oneTimePassword")) == null)
                    return Backend.Status(406, new { error = "invalid_otp" });
                account.Backup.Status = "enabled";
                account.Backup.PhoneNumber = phone;
                account.Backup.Password = Field(body, context, "password");
                return Results.Ok();
            });

            b.MapUser(app, "POST", "/backup/verify", (context, body, account) =>
            {
                if (b.UseCode("backup", account.Guid, BackupPhone(account), Field(body, context, "oneTimePassword")) == null)
                    return Backend.Status(406, new { error = "invalid_otp" });
                if (account.Backup.Password != null && account.Backup.Password != Field(body, context, "password"))
                    return Backend.Status(403, new { error = "invalid_password" });
                account.Backup.Status = "enabled";
                return Results.Ok();
            });

            b.MapUser(app, "POST", "/backup/move", (context, body, account) =>
            {
                var (owner, error) = Owner(context, body, account);
                if (owner == null)
                    return error;
                if (owner != account)
                {
                    File.Move(b.Store.BlobPath(owner.Guid), b.Store.BlobPath(account.Guid), true);
                    account.Backup = owner.Backup;
                    account.Backup.Status = "verify";
                    owner.Backup = new BackupRecord();
                }
                return Blob(account);
            });

            b.MapUser(app, "GET", "/backup", (context, body, account) =>
            {
                if (Backend.Query(context, "oneTimePassword") == null)
                    return account.Backup.HasBlob ? Blob(account) : Results.NotFound();
                var (owner, error) = Owner(context, body, account);
                return owner == null ? error : Blob(owner);
            });

            app.MapPut("/backup", async (HttpContext context) =>
            {
                using var buffer = new MemoryStream();
                await context.Request.Body.CopyToAsync(buffer);
                return b.Locked(() =>
                {
                    var account = b.User(context);
                    if (account == null)
                        return Results.Unauthorized();
                    File.WriteAllBytes(b.Store.BlobPath(account.Guid), buffer.ToArray());
                    account.Backup.HasBlob = true;
                    account.Backup.Status = "enabled";
                    account.Backup.PhoneNumber ??= account.PhoneNumber;
                    account.Backup.LastBackupAt = Backend.Now;
                    return Results.Ok();
                });
            });

            b.MapUser(app, "GET", "/backup/status", (context, body, account) => Backend.Ok(new JsonObject
            {
                ["status"] = account.Backup.Status, ["lastBackupDateTime"] = Backend.Iso(account.Backup.LastBackupAt),
                ["otherDeviceStatus"] = account.Backup.HasBlob ? "enabled" : "disabled",
                ["lastOtherDeviceBackupDateTime"] = Backend.Iso(account.Backup.LastBackupAt)
            }));

            b.MapUser(app, "DELETE", "/backup", (context, body, account) =>
            {
                File.Delete(b.Store.BlobPath(account.Guid));
                account.Backup = new BackupRecord();
                return Results.NoContent();
            });
        }
    }
}

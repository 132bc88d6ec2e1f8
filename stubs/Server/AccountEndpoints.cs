// Stands in for the SelmeTia backend: OAuth (client, password and refresh grants), the account, its e-mail
// and phone verification and the QR login (IMedApi's /oauth/* and /account/*).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace SelmeTia.Server
{
    public static class AccountEndpoints
    {
        private static bool Same(string a, string b) => a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static bool EmailVerified(AccountRecord account, string email) => Same(account.Email, email) || account.VerifiedEmails.Any(e => Same(e, email));

        public static void Map(WebApplication app, Backend b)
        {
            var data = b.Store.Data;

            bool ClientOk(JsonObject body) => (string)body["client_id"] == b.Settings.ClientId && (string)body["client_secret"] == b.Settings.ClientSecret;

            IResult UserTokens(AccountRecord account, string clientId, string scopes)
            {
                var refresh = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
                data.RefreshTokens[refresh] = new RefreshRecord { Account = account.Guid, ClientId = clientId, ExpiresAt = DateTime.UtcNow.AddDays(b.Settings.RefreshTokenDays) };
                return Backend.Ok(new JsonObject
                {
                    ["access_token"] = b.IssueToken(account.Guid, "user", scopes ?? ""), ["token_type"] = "bearer",
                    ["expires_in"] = b.Settings.AccessTokenSeconds, ["refresh_token"] = refresh
                });
            }

            app.MapPost("/oauth/client", async (HttpRequest request) =>
            {
                var body = await Backend.Body(request);
                return b.Locked(() =>
                {
                    if ((string)body["grant_type"] != "client_credentials" || !ClientOk(body))
                        return Backend.Status(401, new { error = "invalid_client" });
                    return Backend.Ok(new JsonObject
                    {
                        ["access_token"] = b.IssueToken(b.Settings.ClientId, "client", ""), ["token_type"] = "bearer",
                        ["expires_in"] = b.Settings.AccessTokenSeconds
                    });
                });
            });

            app.MapPost("/oauth/credentials", async (HttpRequest request) =>
            {
                var body = await Backend.Body(request);
                return b.Locked(() =>
                {
                    if ((string)body["grant_type"] != "password" || !ClientOk(body))
                        return Backend.Status(401, new { error = "invalid_client" });
                    var username = (string)body["username"];
                    var account = data.Accounts.Values.FirstOrDefault(a => Same(a.Username, username) || Same(a.Email, username));
                    if (account == null || !Backend.CheckPassword(account, (string)body["password"]))
                        return Backend.Status(401, new { error = "invalid_grant", message = "Onjuiste gebruikersnaam of wachtwoord" });
                    // A registered account with a phone number logs in with a code sent to that phone.
                    if (account.Email != null && account.PhoneNumber != null)
                    {
                        var otp = (string)body["otp"];
                        if (otp == null)
                        {
                            b.SendCode("login", account.Guid, account.PhoneNumber);
                            return Backend.Status(406, new { phone_number = account.PhoneNumber });
                        }
                        if (b.UseCode("login", account.Guid, account.PhoneNumber, otp) == null)
                            return Backend.Status(401, new { error = "invalid_otp" });
                    }
                    // Logging in (on a new phone) logs the account's earlier phones out: their refresh and access tokens are revoked.
                    foreach (var token in data.RefreshTokens.Where(t => t.Value.Account == account.Guid).Select(t => t.Key).ToList())
                        data.RefreshTokens.Remove(token);
                    account.TokenGeneration++;
                    return UserTokens(account, b.Settings.ClientId, (string)body["scopes"]);
                });
            });

            app.MapPost("/oauth/refresh", async (HttpRequest request) =>
            {
                var body = await Backend.Body(request);
                return b.Locked(() =>
                {
                    if ((string)body["grant_type"] != "refresh_token" || !ClientOk(body))
                        return Backend.Status(401, new { error = "invalid_client" });
                    var token = (string)body["refresh_token"] ?? "";
                    var record = data.RefreshTokens.GetValueOrDefault(token);
                    if (record == null || record.ExpiresAt < DateTime.UtcNow || !data.Accounts.ContainsKey(record.Account))
                        return Backend.Status(401, new { error = "invalid_grant" });
                    data.RefreshTokens.Remove(token);
                    return UserTokens(data.Accounts[record.Account], record.ClientId, "");
                });
            });

            app.MapPut("/account/create", (HttpContext context) => b.Locked(() =>
            {
                if (!b.HasToken(context))
                    return Results.Unauthorized();
                var guid = Backend.NewGuid();
                var password = Convert.ToBase64String(RandomNumberGenerator.GetBytes(18));
                var account = new AccountRecord
                {
                    Guid = guid, Username = "anoniem-" + guid, PasswordHash = Backend.HashPassword(password),
                    CreatedAt = Backend.Now, UpdatedAt = Backend.Now
                };
                data.Accounts[guid] = account;
                return Backend.Status(201, new JsonObject
                {
                    ["username"] = account.Username, ["password"] = password, ["guid"] = guid,
                    ["created_at"] = Backend.Iso(account.CreatedAt), ["updated_at"] = Backend.Iso(account.UpdatedAt)
                });
            }));

            b.MapUser(app, "GET", "/account", (context, body, account) =>
            {
                return Backend.Ok(new JsonObject
                {
                    ["email"] = account.Email, ["jwt"] = b.IssueToken(account.Guid, "user", ""), ["guid"] = account.Guid,
                    ["enrolled_for_forum"] = account.EnrolledForForum
                });
            });

            b.MapUser(app, "PUT", "/account/update", (context, body, account) =>
            {
                if (!Backend.CheckPassword(account, (string)body["current_password"]))
                    return Backend.Status(401, new { error = "invalid_credentials" });
                var email = (string)body["email"];
                var phone = (string)body["phone_number"];
                var otp = (string)body["otp"];
                if (email != null && !Same(email, account.Email))
                {
                    if (data.Accounts.Values.Any(a => a != account && Same(a.Email, email)))
                        return Backend.Status(406, new { error = "email_taken" });
                    if (!EmailVerified(account, email))
                        return Backend.Status(403, new { error = "email_not_verified" });
                }
                if (phone != null && phone != account.PhoneNumber && !account.VerifiedPhoneNumbers.Contains(phone)
                    && (otp == null || b.UseCode("phone", account.Guid, phone, otp) == null))
                    return Backend.Status(401, new { error = "invalid_otp" });
                if (email != null)
                    account.Email = account.Username = email;
                if (phone != null)
                    account.PhoneNumber = phone;
                var newPassword = (string)body["new_password"];
                if (!string.IsNullOrEmpty(newPassword))
                    account.PasswordHash = Backend.HashPassword(newPassword);
                account.UpdatedAt = Backend.Now;
                return Results.Ok();
            });

            b.MapUser(app, "POST", "/account/verify/email", (context, body, account) =>
            {
                var email = Backend.Query(context, "email");
                if (email == null || !email.Contains('@'))
                    return Results.BadRequest();
                if (data.Accounts.Values.Any(a => a != account && Same(a.Email, email)))
                    return Backend.Status(406, new { error = "email_taken" });
                if (EmailVerified(account, email))
                    return Results.Ok();
                if (b.TooManyCodes("email", account.Guid))
                    return Backend.Status(429);
                b.SendCode("email", account.Guid, email);
                return Backend.Status(201);
            });

            // With a code: the link in the verification mail. Without: the app asks whether the address is verified yet.
            app.MapGet("/account/verify/email", (HttpContext context) => b.Locked(() =>
            {
                var email = Backend.Query(context, "email");
                var code = Backend.Query(context, "code");
                if (code != null)
                {
                    var used = b.UseCode("email", null, email, code);
                    if (used == null || !data.Accounts.ContainsKey(used.Account))
                        return Backend.Status(406, new { error = "invalid_code" });
                    data.Accounts[used.Account].VerifiedEmails.Add(email);
                    return Results.Ok();
                }
                var account = b.User(context);
                if (account == null)
                    return Results.Unauthorized();
                return EmailVerified(account, email) ? Results.Ok() : Results.NotFound();
            }));

            b.MapUser(app, "POST", "/account/verify/phone", (context, body, account) =>
            {
                var phone = Backend.Query(context, "phone_number");
                if (phone == null)
                    return Results.BadRequest();
                if (b.TooManyCodes("phone", account.Guid))
                    return Backend.Status(429);
                b.SendCode("phone", account.Guid, phone);
                return Backend.Status(201);
            });

            b.MapUser(app, "PUT", "/account/verify/phone", (context, body, account) =>
            {
                var phone = Backend.Query(context, "phone_number");
                if (b.UseCode("phone", account.Guid, phone, Backend.Query(context, "otp")) == null)
                    return Backend.Status(406, new { error = "invalid_otp" });
                account.VerifiedPhoneNumbers.Add(phone);
                return Results.Ok();
            });

            b.MapUser(app, "POST", "/account/qrlogin", (context, body, account) =>
            {
                var secret = Backend.Query(context, "secret");
                if (secret == null)
                    return Results.BadRequest();
                data.QrLogins[secret] = account.Guid;
                return Results.Ok();
            });
        }
    }
}

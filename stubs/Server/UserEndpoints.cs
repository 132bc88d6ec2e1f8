// Stands in for the SelmeTia backend: the user's settings (/users/me, its dynamic links and enabled modules),
// device registration, the feature list, the message center and the Firebase function httpsGetCustomerStatus.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace SelmeTia.Server
{
    public static class UserEndpoints
    {
        public static void Map(WebApplication app, Backend b)
        {
            var data = b.Store.Data;

            b.MapUser(app, "PUT", "/users/me", (context, body, account) =>
            {
                var pharmacy = (string)body["pharmacy"];
                if (pharmacy != null && PharmacyEndpoints.Pharmacy(b, pharmacy) == null)
                    return Results.NotFound();
                account.UserInfo = body;
                return Results.Ok();
            });

            b.MapUser(app, "POST", "/users/me/dynamiclink", (context, body, account) =>
            {
                account.DynamicLinks.Add(body);
                return Results.Ok();
            });

            b.MapUser(app, "PUT", "/users/me/enabled-modules", (context, body, account) =>
            {
                var known = b.Seed.Features["features"].AsArray().Where(f => (string)f["type"] == "module").Select(f => (string)f["name"]).ToList();
                var modules = (body["modules"] as JsonArray ?? new JsonArray()).Select(m => (string)m).ToList();
                if (modules.Any(m => !known.Contains(m)))
                    return Results.BadRequest(new { error = "unknown_module" });
                account.EnabledModules = modules;
                return Results.Ok();
            });

            b.MapUser(app, "POST", "/deviceregistration", (context, body, account) =>
            {
                var token = (string)body["device_token"];
                if (token == null)
                    return Results.BadRequest();
                account.Devices[token] = body;
                return Results.Ok();
            });

            app.MapGet("/features", (HttpContext context) => b.Locked(() =>
                b.HasToken(context) ? Backend.Ok(b.Seed.Features) : Results.Unauthorized()));

            // The message center tells the user each status that the pharmacy reached on one of their orders.
            b.MapUser(app, "GET", "/message-center/new", (context, body, account) =>
            {
                var messages = new JsonArray();
                foreach (var order in data.Orders.Where(o => o.Account == account.Guid).OrderBy(o => o.CreatedAt))
                    foreach (var status in PharmacyEndpoints.ReachedStatuses(b, order))
                    {
                        var pharmacy = PharmacyEndpoints.Pharmacy(b, order.PharmacyGuid);
                        var guid = new System.Guid(MD5.HashData(Encoding.UTF8.GetBytes(order.Guid + "/" + status["id"]))).ToString();
                        messages.Add(new JsonObject
                        {
                            ["guid"] = guid, ["title"] = "Uw bestelling", ["content"] = (string)status["status"],
                            ["created_at"] = (string)status["created_at"], ["updated_at"] = (string)status["created_at"],
                            ["originator"] = order.PharmacyGuid, ["originator_text"] = (string)pharmacy?["name"],
                            ["has_history_order"] = true, ["order_guid"] = order.Guid, ["kind"] = "OrderStatus"
                        });
                    }
                var start = Backend.Query(context, "start_guid");
                var after = messages.ToList().FindIndex(m => (string)m["guid"] == start);
                return Backend.Ok(new JsonArray(messages.Skip(after + 1).Select(m => m.DeepClone()).ToArray()));
            });

            // Nothing removes a message once sent, so no guid is ever reported deleted.
            b.MapUser(app, "GET", "/message-center/deleted", (context, body, account) => Backend.Ok(new JsonArray()));

            // The Firebase function: a customer of a pharmacy once the user chose one; unknown users get no status.
            app.MapGet("/Maintenance-httpsGetCustomerStatus", (HttpContext context) => b.Locked(() =>
            {
                var account = data.Accounts.GetValueOrDefault(Backend.Query(context, "userId") ?? "");
                if (account == null)
                    return Backend.Ok(new JsonObject());
                return Backend.Ok(new JsonObject { ["status"] = account.UserInfo?["pharmacy"] != null ? "customer" : "prospect" });
            }));
        }
    }
}

// Stands in for the SelmeTia backend: pharmacies and their services, medicine orders (their status moves on
// as the pharmacy processes them), the healthcare-provider search and the legacy product/article updates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace SelmeTia.Server
{
    public static class PharmacyEndpoints
    {
        public static JsonNode Pharmacy(Backend b, string guid) => b.Seed.Pharmacies.FirstOrDefault(p => (string)p["guid"] == guid);

        // The order's statuses reached so far: the pharmacy takes one step of the seed's status list per orderStepSeconds.
        public static List<JsonObject> ReachedStatuses(Backend b, OrderRecord order)
        {
            var reached = new List<JsonObject>();
            var statuses = b.Seed.OrderStatuses;
            for (int i = 0; i < statuses.Count; i++)
            {
                var at = order.CreatedAt.AddSeconds(i * b.Settings.OrderStepSeconds);
                if (at > DateTime.UtcNow)
                    break;
                reached.Add(new JsonObject
                {
                    ["_id"] = order.Guid + "-" + (string)statuses[i]["id"], ["id"] = (string)statuses[i]["id"],
                    ["status"] = (string)statuses[i]["status"], ["state"] = "done", ["created_at"] = Backend.Iso(at)
                });
            }
            reached[reached.Count - 1]["state"] = reached.Count == statuses.Count ? "done" : "current";
            return reached;
        }

        private static string Route(HttpContext context) => (string)context.Request.RouteValues["guid"];

        private static bool Matches(JsonNode provider, string field, string filter, bool prefix)
        {
            if (string.IsNullOrEmpty(filter))
                return true;
            var value = (string)provider[field] ?? "";
            return prefix ? value.StartsWith(filter, StringComparison.OrdinalIgnoreCase) : value.Contains(filter, StringComparison.OrdinalIgnoreCase);
        }

        public static void Map(WebApplication app, Backend b)
        {
            var data = b.Store.Data;

            b.MapUser(app, "GET", "/pharmacy", (context, body, account) =>
                Backend.Ok(new JsonArray(b.Seed.Pharmacies.OrderBy(p => (string)p["name"]).Select(p => p.DeepClone()).ToArray())));

            b.MapUser(app, "GET", "/pharmacy/{guid}", (context, body, account) =>
            {
                var pharmacy = Pharmacy(b, Route(context));
                return pharmacy == null ? Results.NotFound() : Backend.Ok(pharmacy);
            });

            b.MapUser(app, "GET", "/pharmacy/{guid}/services", (context, body, account) =>
            {
                var guid = Route(context);
                if (Pharmacy(b, guid) == null)
                    return Results.NotFound();
                return Backend.Ok(b.Seed.PharmacyServices[guid] ?? new JsonArray());
            });

            b.MapUser(app, "POST", "/order", (context, body, account) =>
            {
                var pharmacyGuid = (string)body["orderAt"] ?? (string)account.UserInfo?["pharmacy"];
                if (Pharmacy(b, pharmacyGuid) == null)
                    return Results.NotFound(new { error = "unknown_pharmacy" });
                if ((body["medicines"] as JsonArray)?.Count > 0 != true)
                    return Results.BadRequest(new { error = "no_medicines" });
                var order = new OrderRecord { Guid = Backend.NewGuid(), Account = account.Guid, PharmacyGuid = pharmacyGuid, Order = body, CreatedAt = Backend.Now };
                data.Orders.Add(order);
                return Backend.Status(201, new JsonObject { ["_id"] = order.Guid });
            });

            b.MapUser(app, "GET", "/order", (context, body, account) =>
            {
                var orders = new JsonArray();
                foreach (var order in data.Orders.Where(o => o.Account == account.Guid))
                {
                    var products = new JsonArray();
                    foreach (var medicine in order.Order["medicines"].AsArray())
                        products.Add(new JsonObject
                        {
                            ["name"] = (string)medicine["name"], ["product_guid"] = (string)medicine["productGuid"],
                            ["user_product_guid"] = (string)medicine["userProductGuid"]
                        });
                    orders.Add(new JsonObject
                    {
                        ["_id"] = order.Guid, ["statuses"] = new JsonArray(ReachedStatuses(b, order).ToArray<JsonNode>()),
                        ["possible_statuses"] = new JsonArray(b.Seed.OrderStatuses.Select(s => (JsonNode)new JsonObject { ["id"] = (string)s["id"], ["status"] = (string)s["status"] }).ToArray()),
                        ["pharmacy_guid"] = order.PharmacyGuid, ["pharmacyName"] = (string)Pharmacy(b, order.PharmacyGuid)["name"],
                        ["userInfo"] = order.Order["patient"]?.DeepClone(), ["created_at"] = Backend.Iso(order.CreatedAt), ["products"] = products
                    });
                }
                return Backend.Ok(new JsonObject { ["id"] = account.Guid, ["orders"] = orders });
            });

            b.MapUser(app, "GET", "/healthcare-providers", (context, body, account) =>
            {
                string name = Backend.Query(context, "name"), city = Backend.Query(context, "city"), agb = Backend.Query(context, "agbcode");
                var found = b.Seed.HealthcareProviders.Where(p => Matches(p, "name", name, false) && Matches(p, "city", city, false) && Matches(p, "agbcode", agb, true));
                return Backend.Ok(new JsonArray(found.Select(p => p.DeepClone()).ToArray()));
            });

            // A legacy guid the seed has no update for is answered 406: the app then turns it into an own product.
            IResult Legacy(HttpContext context, string kind)
            {
                var update = b.Seed.LegacyUpdates[kind]?[Route(context)];
                return update == null ? Backend.Status(406, new { error = "unknown_" + kind }) : Backend.Ok(update);
            }

            b.MapUser(app, "GET", "/updates/legacy/product/{guid}", (context, body, account) => Legacy(context, "products"));
            b.MapUser(app, "GET", "/updates/legacy/article/{guid}", (context, body, account) => Legacy(context, "articles"));
        }
    }
}

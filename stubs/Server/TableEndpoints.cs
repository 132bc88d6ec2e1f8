// Stands in for the SelmeTia backend: the Azure Mobile Apps tables of the synced store (/tables/{table}), per
// account from the X-ZUMO-AUTH token, as /work/tools/SYNC_PROTOCOL.md describes: pull with the updatedAt
// filter and paging, insert, update and delete with version checks, deleted rows kept as tombstones.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace SelmeTia.Server
{
    public static class TableEndpoints
    {
        private static readonly string[] SystemColumns = { "id", "createdAt", "updatedAt", "version", "deleted" };

        private static DateTime UpdatedAt(JsonNode item) => DateTime.Parse((string)item["updatedAt"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);

        public static void Map(WebApplication app, Backend b)
        {
            var data = b.Store.Data;

            // The account's rows of a table, or null when the X-ZUMO-AUTH token is missing or invalid.
            Dictionary<string, JsonObject> Rows(HttpContext context, string table)
            {
                var account = b.User(context, context.Request.Headers["X-ZUMO-AUTH"].ToString());
                if (account == null)
                    return null;
                var key = account.Guid + "/" + table;
                if (!data.Tables.ContainsKey(key))
                    data.Tables[key] = new Dictionary<string, JsonObject>();
                return data.Tables[key];
            }

            void Stamp(JsonObject item, bool deleted, DateTime now)
            {
                item["updatedAt"] = Backend.Iso(now);
                item["version"] = Convert.ToBase64String(BitConverter.GetBytes(++data.Counter));
                item["deleted"] = deleted;
            }

            app.MapGet("/tables/{table}", (HttpContext context, string table) => b.Locked(() =>
            {
                var rows = Rows(context, table);
                if (rows == null)
                    return Results.Unauthorized();
                IEnumerable<JsonObject> items = rows.Values;
                if (context.Request.Query["__includeDeleted"] != "true")
                    items = items.Where(i => !(bool)i["deleted"]);
                var filter = context.Request.Query["$filter"].ToString();
                if (filter.Length > 0)
                {
                    // Only a bare updatedAt ge datetimeoffset'…' filter, with or without one pair
                    // of parentheses, is understood here, and any other filter gets 400. An Azure
                    // Mobile Apps table accepts general OData $filter expressions.
                    var since = Regex.Match(filter, @"^\(?updatedAt ge datetimeoffset'([^']+)'\)?$");
                    if (!since.Success)
                        return Results.BadRequest(new { error = "unsupported $filter" });
                    var from = DateTime.Parse(since.Groups[1].Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                    items = items.Where(i => UpdatedAt(i) >= from);
                }
                // $orderby and $select are not read, so rows always come sorted by updatedAt and
                // then id, with every column. An Azure Mobile Apps table applies both options.
                items = items.OrderBy(UpdatedAt).ThenBy(i => (string)i["id"], StringComparer.Ordinal);
                if (int.TryParse(context.Request.Query["$skip"], out var skip))
                    items = items.Skip(skip);
                if (int.TryParse(context.Request.Query["$top"], out var top))
                    items = items.Take(top);
                return Backend.Ok(new JsonArray(items.Select(i => i.DeepClone()).ToArray()));
            }));

            app.MapPost("/tables/{table}", async (HttpContext context, string table) =>
            {
                var body = await Backend.Body(context.Request);
                return b.Locked(() =>
                {
                    var rows = Rows(context, table);
                    if (rows == null)
                        return Results.Unauthorized();
                    var id = (string)body["id"] ?? Backend.NewGuid();
                    if (rows.TryGetValue(id, out var existing))
                        return Backend.Status(409, existing);
                    var item = (JsonObject)body.DeepClone();
                    item["id"] = id;
                    var now = Backend.Now;
                    item["createdAt"] = Backend.Iso(now);
                    Stamp(item, false, now);
                    rows[id] = item;
                    return Backend.Status(201, item);
                });
            });

            // An update or delete of a stored row: 404 for an unknown (or deleted) id, 412 with the server's item
            // when If-Match names another version.
            void MapRow(string method, Func<JsonObject, JsonObject, IResult> work) =>
                app.MapMethods("/tables/{table}/{id}", new[] { method }, async (HttpContext context, string table, string id) =>
                {
                    var body = method == "PATCH" ? await Backend.Body(context.Request) : new JsonObject();
                    return b.Locked(() =>
                    {
                        var rows = Rows(context, table);
                        if (rows == null)
                            return Results.Unauthorized();
                        var item = rows.GetValueOrDefault(id);
                        if (item == null || (bool)item["deleted"])
                            return Results.NotFound();
                        var match = context.Request.Headers.IfMatch.ToString().Trim('"');
                        return match.Length > 0 && match != (string)item["version"] ? Backend.Status(412, item) : work(body, item);
                    });
                });

            MapRow("PATCH", (body, item) =>
            {
                foreach (var (name, value) in body)
                    if (!SystemColumns.Contains(name))
                        item[name] = value?.DeepClone();
                Stamp(item, false, Backend.Now);
                return Backend.Ok(item);
            });

            MapRow("DELETE", (body, item) =>
            {
                Stamp(item, true, Backend.Now);
                return Results.NoContent();
            });
        }
    }
}

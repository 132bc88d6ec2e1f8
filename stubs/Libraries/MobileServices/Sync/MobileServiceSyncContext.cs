// Stands in for the sync context of the Microsoft.Azure.Mobile.Client package (IMobileServiceSyncContext):
// queues local changes in the store's __operations table, pushes them in order and pulls tables page by page
// by updatedAt, in the tables protocol of tools/SYNC_PROTOCOL.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public class MobileServiceSyncContext
    {
        private const int PageSize = 50;

        private const int Pending = 0, Attempted = 1, Failed = 2;

        private readonly MobileServiceClient client;

        private readonly SemaphoreSlim pushing = new SemaphoreSlim(1, 1);

        internal MobileServiceSyncContext(MobileServiceClient client)
        {
            this.client = client;
        }

        internal MobileServiceSQLiteStore Store { get; private set; }

        public long PendingOperations => Store.Query("select count(*) as count from __operations", null)[0].Value<long>("count");

        // Creates the store's tables (and the columns they lack).
        public Task InitializeAsync(MobileServiceSQLiteStore store)
        {
            store.Initialize();
            Store = store;
            return Task.CompletedTask;
        }

        public Task PushAsync(CancellationToken cancellationToken)
        {
            return PushAsync(null, cancellationToken);
        }

        // Writes a local change to its table and queues it, folded into the item's pending operation if there is
        // one: insert then update stays an insert, insert then delete drops both, update then delete is a delete.
        internal Task ApplyAsync(MobileServiceTableOperationKind kind, string tableName, JObject item)
        {
            var id = item.Value<string>("id");
            Store.RunInTransaction(() =>
            {
                var operation = Store.Query("select * from __operations where tableName = @table and itemId = @id", Parameters("@table", tableName, "@id", id)).FirstOrDefault();
                var stored = Store.Lookup(tableName, id);
                if (kind == MobileServiceTableOperationKind.Insert && (operation != null || stored != null))
                {
                    throw new InvalidOperationException($"Insert failed: item '{id}' of table '{tableName}' exists already.");
                }

                string queuedItem = null;
                if (kind == MobileServiceTableOperationKind.Delete)
                {
                    queuedItem = (stored ?? item).ToString(Formatting.None);
                    Store.Delete(tableName, id);
                }
                else
                {
                    Store.Upsert(tableName, new[] { item });
                }

                if (operation == null)
                {
                    var sequence = Store.Query("select ifnull(max(sequence), 0) + 1 as next from __operations", null)[0].Value<long>("next");
                    Store.Upsert("__operations", new[]
                    {
                        new JObject
                        {
                            ["id"] = Guid.NewGuid().ToString(), ["kind"] = (int)kind, ["state"] = Pending, ["tableName"] = tableName, ["tableKind"] = 0,
                            ["itemId"] = id, ["item"] = queuedItem, ["createdAt"] = DateTime.UtcNow, ["sequence"] = sequence, ["version"] = 1
                        }
                    });
                }
                else if (operation.Value<int>("kind") == (int)MobileServiceTableOperationKind.Insert && kind == MobileServiceTableOperationKind.Delete)
                {
                    Store.Delete("__operations", operation.Value<string>("id"));
                }
                else
                {
                    var newKind = kind == MobileServiceTableOperationKind.Delete ? (int)kind : operation.Value<int>("kind");
                    Store.Query("update __operations set kind = @kind, item = @item, state = 0, version = version + 1 where id = @id",
                        Parameters("@kind", newKind, "@item", queuedItem, "@id", operation.Value<string>("id")));
                }
            });
            return Task.CompletedTask;
        }

        // Sends the queued operations (of one table, or all) in sequence order. A success takes the server's item
        // into the local table and drops the operation; a refusal stays queued and is reported; 401 or no network
        // stops the push.
        internal async Task PushAsync(string tableName, CancellationToken cancellationToken)
        {
            await pushing.WaitAsync(cancellationToken);
            try
            {
                var errors = new List<MobileServiceTableOperationError>();
                var status = MobileServicePushStatus.Complete;
                var operations = Store.Query("select * from __operations where @table is null or tableName = @table order by sequence", Parameters("@table", tableName));
                foreach (var operation in operations)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var kind = (MobileServiceTableOperationKind)operation.Value<int>("kind");
                    var table = operation.Value<string>("tableName");
                    var item = kind == MobileServiceTableOperationKind.Delete ? JObject.Parse(operation.Value<string>("item")) : Store.Lookup(table, operation.Value<string>("itemId"));
                    SetState(operation, Attempted);

                    HttpResponseMessage response;
                    try
                    {
                        var method = kind == MobileServiceTableOperationKind.Insert ? HttpMethod.Post : kind == MobileServiceTableOperationKind.Update ? HttpMethod.Patch : HttpMethod.Delete;
                        var path = "tables/" + table + (kind == MobileServiceTableOperationKind.Insert ? "" : "/" + Uri.EscapeDataString(item.Value<string>("id")));
                        response = await client.SendAsync(method, path, item, cancellationToken);
                    }
                    catch (HttpRequestException)
                    {
                        status = MobileServicePushStatus.CancelledByNetworkError;
                        break;
                    }
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        status = MobileServicePushStatus.CancelledByAuthenticationError;
                        break;
                    }

                    var rawResult = await response.Content.ReadAsStringAsync();
                    var result = rawResult.TrimStart().StartsWith("{") ? JsonConvert.DeserializeObject<JObject>(rawResult, MobileServiceClient.WireSettings) : null;
                    if (response.IsSuccessStatusCode)
                    {
                        Completed(operation, kind == MobileServiceTableOperationKind.Delete ? null : result);
                    }
                    else
                    {
                        SetState(operation, Failed);
                        errors.Add(new MobileServiceTableOperationError(Store, operation, response.StatusCode, rawResult, item, result));
                    }
                }

                if (errors.Count > 0 || status != MobileServicePushStatus.Complete)
                {
                    throw new MobileServicePushFailedException(new PushCompletionResult(errors, status));
                }
            }
            finally
            {
                pushing.Release();
            }
        }

        // Pushes the table's pending operations first, then asks the server for the rows changed since the last
        // pull (all rows the first time), 50 at a time; deleted rows are removed, rows with a pending change are kept.
        internal async Task PullAsync(string tableName, string queryId, CancellationToken cancellationToken)
        {
            if (Store.Query("select id from __operations where tableName = @table", Parameters("@table", tableName)).Count > 0)
            {
                await PushAsync(tableName, cancellationToken);
            }

            // The delta token is saved and used even when queryId is null, so every pull after the
            // first asks only for rows changed since then. In the Azure Mobile Apps client, a null
            // queryId turns incremental sync off and every pull fetches all rows.
            var key = "deltaToken|" + tableName + "|" + queryId;
            var deltaToken = Store.Lookup("__config", key)?.Value<string>("value");
            var maxUpdatedAt = deltaToken == null ? (DateTimeOffset?)null : DateTimeOffset.Parse(deltaToken, CultureInfo.InvariantCulture);
            var filter = deltaToken == null ? "" : "$filter=" + Uri.EscapeDataString("(updatedAt ge datetimeoffset'" + deltaToken + "')") + "&";

            for (var skip = 0; ; skip += PageSize)
            {
                var response = await client.SendAsync(HttpMethod.Get, $"tables/{tableName}?{filter}$orderby=updatedAt&$skip={skip}&$top={PageSize}&__includeDeleted=true", null, cancellationToken);
                if (!response.IsSuccessStatusCode)
                {
                    throw new MobileServiceInvalidOperationException($"Pulling table {tableName} failed: {(int)response.StatusCode} {response.StatusCode}.", response);
                }
                var items = JsonConvert.DeserializeObject<JArray>(await response.Content.ReadAsStringAsync(), MobileServiceClient.WireSettings);

                Store.RunInTransaction(() =>
                {
                    var pending = Store.Query("select itemId from __operations where tableName = @table", Parameters("@table", tableName)).Select(o => o.Value<string>("itemId")).ToList();
                    foreach (JObject item in items)
                    {
                        var updatedAt = DateTimeOffset.Parse(item.Value<string>("updatedAt"), CultureInfo.InvariantCulture);
                        if (maxUpdatedAt == null || updatedAt > maxUpdatedAt)
                        {
                            maxUpdatedAt = updatedAt;
                        }
                        var id = item.Value<string>("id");
                        if (pending.Contains(id))
                        {
                            continue;
                        }
                        if (item.Value<bool>("deleted"))
                        {
                            Store.Delete(tableName, id);
                        }
                        else
                        {
                            Store.Upsert(tableName, new[] { item });
                        }
                    }
                });

                if (items.Count < PageSize)
                {
                    break;
                }
            }

            if (maxUpdatedAt != null)
            {
                var value = maxUpdatedAt.Value.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
                Store.Upsert("__config", new[] { new JObject { ["id"] = key, ["value"] = value } });
            }
        }

        // A pushed operation: dropped, with the server's item taken in; if the item changed locally while it was
        // being sent, the change stays queued (as an update) and only the server's system columns are taken.
        private void Completed(JObject operation, JObject result)
        {
            Store.RunInTransaction(() =>
            {
                var current = Store.Lookup("__operations", operation.Value<string>("id"));
                if (current == null)
                {
                    return;
                }
                if (current.Value<long>("version") == operation.Value<long>("version"))
                {
                    Store.Delete("__operations", operation.Value<string>("id"));
                    if (result != null)
                    {
                        Store.Upsert(operation.Value<string>("tableName"), new[] { result });
                    }
                    return;
                }
                if (result != null)
                {
                    var system = new JObject { ["id"] = result["id"], ["createdAt"] = result["createdAt"], ["updatedAt"] = result["updatedAt"], ["version"] = result["version"] };
                    Store.Upsert(operation.Value<string>("tableName"), new[] { system });
                }
                Store.Query("update __operations set state = 0, kind = max(kind, 1) where id = @id", Parameters("@id", operation.Value<string>("id")));
            });
        }

        private void SetState(JObject operation, int state)
        {
            Store.Query("update __operations set state = @state where id = @id", Parameters("@state", state, "@id", operation.Value<string>("id")));
        }

        private static Dictionary<string, object> Parameters(params object[] namesAndValues)
        {
            var parameters = new Dictionary<string, object>();
            for (var i = 0; i < namesAndValues.Length; i += 2)
            {
                parameters[(string)namesAndValues[i]] = namesAndValues[i + 1];
            }
            return parameters;
        }
    }
}

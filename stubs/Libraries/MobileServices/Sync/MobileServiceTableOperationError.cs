// Stands in for Microsoft.WindowsAzure.MobileServices.Sync.MobileServiceTableOperationError (the
// Microsoft.Azure.Mobile.Client package): a queued operation the server refused, and the ways to resolve it.
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public class MobileServiceTableOperationError
    {
        private readonly MobileServiceSQLiteStore store;

        private readonly string operationId;

        internal MobileServiceTableOperationError(MobileServiceSQLiteStore store, JObject operation, HttpStatusCode status, string rawResult, JObject item, JObject result)
        {
            this.store = store;
            operationId = operation.Value<string>("id");
            OperationKind = (MobileServiceTableOperationKind)operation.Value<int>("kind");
            TableName = operation.Value<string>("tableName");
            Status = status;
            RawResult = rawResult;
            Item = item;
            Result = result;
        }

        public HttpStatusCode? Status { get; }

        public MobileServiceTableOperationKind OperationKind { get; }

        public string TableName { get; }

        public string RawResult { get; }

        // The item that was sent.
        public JObject Item { get; }

        // The server's item, when it answered with one.
        public JObject Result { get; }

        public bool Handled { get; set; }

        // Keeps the operation to be pushed again, with the given item.
        public Task UpdateOperationAsync(JObject item)
        {
            store.RunInTransaction(() =>
            {
                store.Query("update __operations set state = 0, version = version + 1, item = @item where id = @id", new Dictionary<string, object>
                {
                    ["@item"] = OperationKind == MobileServiceTableOperationKind.Delete ? item.ToString(Formatting.None) : null,
                    ["@id"] = operationId
                });
                if (OperationKind != MobileServiceTableOperationKind.Delete)
                {
                    store.Upsert(TableName, new[] { item });
                }
            });
            Handled = true;
            return Task.CompletedTask;
        }

        // Drops the operation; the given item becomes the local item.
        public Task CancelAndUpdateItemAsync(JObject item)
        {
            store.RunInTransaction(() =>
            {
                store.Delete("__operations", operationId);
                store.Upsert(TableName, new[] { item });
            });
            Handled = true;
            return Task.CompletedTask;
        }

        // Drops the operation and the local item.
        public Task CancelAndDiscardItemAsync()
        {
            store.RunInTransaction(() =>
            {
                store.Delete("__operations", operationId);
                store.Delete(TableName, Item.Value<string>("id"));
            });
            Handled = true;
            return Task.CompletedTask;
        }
    }
}

// Stands in for Microsoft.WindowsAzure.MobileServices.Sync.IMobileServiceSyncTable (the
// Microsoft.Azure.Mobile.Client package): a table of the offline store. Changes go to the local table and queue
// for PushAsync; PullAsync brings the server's rows in; queries run on the local rows.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public interface IMobileServiceSyncTable<T>
    {
        Task InsertAsync(T instance);

        Task UpdateAsync(T instance);

        Task DeleteAsync(T instance);

        // Fills the instance from its local row.
        Task RefreshAsync(T instance);

        // Pulls the whole table; queryId names the incremental sync state.
        Task PullAsync(string queryId, IMobileServiceTableQuery<T> query, bool pushOtherTables, CancellationToken cancellationToken);

        IMobileServiceTableQuery<T> CreateQuery();

        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);

        IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector);
    }

    internal class MobileServiceSyncTable<T> : IMobileServiceSyncTable<T>
    {
        private readonly MobileServiceClient client;

        private readonly string tableName = MobileServiceClient.TableName(typeof(T));

        internal MobileServiceSyncTable(MobileServiceClient client)
        {
            this.client = client;
        }

        public Task InsertAsync(T instance)
        {
            return client.SyncContext.ApplyAsync(MobileServiceTableOperationKind.Insert, tableName, ToItem(instance));
        }

        public Task UpdateAsync(T instance)
        {
            return client.SyncContext.ApplyAsync(MobileServiceTableOperationKind.Update, tableName, ToItem(instance));
        }

        public Task DeleteAsync(T instance)
        {
            return client.SyncContext.ApplyAsync(MobileServiceTableOperationKind.Delete, tableName, ToItem(instance));
        }

        public Task RefreshAsync(T instance)
        {
            var contract = (JsonObjectContract)client.Serializer.ContractResolver.ResolveContract(instance.GetType());
            var row = client.SyncContext.Store.Lookup(tableName, (string)contract.Properties.GetClosestMatchProperty("id").ValueProvider.GetValue(instance));
            if (row != null)
            {
                using (var reader = row.CreateReader())
                {
                    client.Serializer.Populate(reader, instance);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The query and pushOtherTables arguments are ignored here, so a pull always takes the
        /// whole table. The library's PullAsync instead applies the query's filter and, when
        /// pushOtherTables is true, pushes the other tables' pending changes before pulling.
        /// </summary>
        public Task PullAsync(string queryId, IMobileServiceTableQuery<T> query, bool pushOtherTables, CancellationToken cancellationToken)
        {
            return client.SyncContext.PullAsync(tableName, queryId, cancellationToken);
        }

        public IMobileServiceTableQuery<T> CreateQuery()
        {
            return new MobileServiceTableQuery<T>(() =>
            {
                var serializer = client.Serializer;
                return client.SyncContext.Store.Query($"select * from [{tableName}]", null).Select(row => row.ToObject<T>(serializer));
            });
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            return CreateQuery().Where(predicate);
        }

        public IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector)
        {
            return CreateQuery().OrderByDescending(keySelector);
        }

        private JObject ToItem(T instance)
        {
            return JObject.FromObject(instance, client.Serializer);
        }
    }
}

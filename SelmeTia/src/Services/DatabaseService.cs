/*
 * Provides cached, synchronous and asynchronous access to one offline sync table, backed by a
 * local SQLite store. Reads go through a per-id dictionary cache, so every caller gets the same
 * object instance for a given id, and anything loaded by query or saved by insert is folded into
 * that cache. Each database call checks whether it is running on managed thread 1; if so, it moves
 * the work to a pool thread with Task.Run before blocking on the result. Raw SQL uses '?'
 * placeholders that are rewritten into named parameters. PullAsync syncs the table from the
 * server, then refreshes cached items and reports sync progress.
 */
using SelmeTia.Database;
using SelmeTia.DI;
using SelmeTia.Models.UserDB;
using SelmeTia.State.Database;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace SelmeTia.Services
{

    /// <summary>
    /// Implement IDatabaseService{TObject, TTable, TChildrenEnum}
    /// Special version for an 'Offline Table'
    /// <para>
    /// Caches results
    /// </para>
    /// </summary>
    public class DatabaseService<TObject, TTable, TChildrenEnum> : IDatabaseService<TObject, TTable, TChildrenEnum>
        where TObject : TTable
        where TTable : SynchedBase<TObject, TTable, TChildrenEnum>, new()
        where TChildrenEnum : struct, IComparable, IFormattable
    {
        #region Caching

        /// <summary>
        /// Maps record id to the single shared instance for that id; all reads and writes of it go
        /// through _addToCacheLock.
        /// </summary>
        private readonly Dictionary<string, TObject> _cache = new Dictionary<string, TObject>();
        private readonly object _addToCacheLock = new object();

        /// <summary>
        /// Returns the cached instance if present; otherwise looks the id up in the local store,
        /// and the loaded object goes into the cache. Returns null when the store is unavailable,
        /// the id is null, or the row does not exist.
        /// </summary>
        public TObject Get(string id)
        {
            var database = Db;
            if (database == null) return null;
            if (id == null) return null;
            var cached = TryGetCached(id);
            if (cached == null)
                try
                {
                    #region Try getting from DB

                    JObject result = null;
                    // On thread 1 the lookup runs on a pool thread before the blocking wait, so
                    // the wait does not depend on continuations that need thread 1.
                    if (Thread.CurrentThread.ManagedThreadId == 1)
                    {
                        result = Task.Run(() => database.LookupAsync(TableName, id)).ConfigureAwait(false)
                          .GetAwaiter().GetResult();
                    }
                    else
                    {
                        result = database.LookupAsync(TableName, id)
                          .ConfigureAwait(false).GetAwaiter().GetResult();
                    }

                    // AddToCache returns whichever instance is already cached for the id, so a
                    // concurrent load of the same id still yields one shared object; a null result
                    // is passed through uncached.
                    return AddToCache(id, result?.ToObject<TObject>(SynchedBaseStatics.JsonSerializer));

                    #endregion
                }
                catch (InvalidOperationException)
                {
                    // When it fails to get, it won't return an item, it'll throw an invalid operation exception
                    // There's no way to tell natively if it failed to get or not
                    #region Return default

                    return default;

                    #endregion
                }

            return cached;
        }
        /// <summary>
        /// Async counterpart of Get with the same cache-first order and null rules; it awaits
        /// instead of blocking.
        /// </summary>
        public async Task<TObject> GetAsync(string id)
        {
            var database = Db;
            if (database == null) return null;
            if (id == null) return null;
            var cached = TryGetCached(id);
            if (cached == null)
                try
                {
                    #region Try getting from DB

                    JObject result = null;
                    if (Thread.CurrentThread.ManagedThreadId == 1)
                    {
                        result = await Task.Run(() => database.LookupAsync(TableName, id)).ConfigureAwait(false);
                    }
                    else
                    {
                        result = await database.LookupAsync(TableName, id).ConfigureAwait(false);
                    }
                    return AddToCache(id, result?.ToObject<TObject>(SynchedBaseStatics.JsonSerializer));
                    #endregion
                }
                catch (InvalidOperationException)
                {
                    // When it fails to get, it won't return an item, it'll throw an invalid operation exception
                    // There's no way to tell natively if it failed to get or not
                    #region Return default

                    return default;

                    #endregion
                }

            return cached;
        }
        /// <summary>
        /// Loads every row by first reading all ids and then resolving each one through Get, so
        /// uncached ids cost one lookup each and every result ends up in the cache.
        /// </summary>
        public List<TObject> GetAll()
        {
            var ids = GetAllIDs().ToArray();
            return GetWithIds(ids);
        }
        /// <summary>
        /// Ids that resolve to null (missing rows or failed lookups) are skipped, so the result can
        /// be shorter than ids.
        /// </summary>
        public List<TObject> GetWithIds(params string[] ids)
        {
            var items = new List<TObject>(ids.Length);
            for (var i = 0; i < ids.Length; i++)
                if (Get(ids[i]) is TObject obj)
                    items.Add(obj);
            return items;
        }
        /// <summary>
        /// Reads the single count column through ExecuteScalar; if the store is unavailable the
        /// result is 0.
        /// </summary>
        public int TotalCount => ExecuteScalar<int>($"select count() from {TableName}");
        public void ClearCache()
        {
            lock (_addToCacheLock) _cache.Clear();
        }
        /// <summary>
        /// The query runs and blocks immediately; only the projection to the "id" column is
        /// deferred. An empty list is returned when the store is unavailable.
        /// </summary>
        public IEnumerable<string> GetAllIDs()
        {
            var table = Db;
            if (table == null) return new List<string>();
            if (Thread.CurrentThread.ManagedThreadId != 1)
                return from o in
                           table.ExecuteQueryAsync(TableName, "select id from " + TableName, null)
                               .ConfigureAwait(false).GetAwaiter().GetResult()
                       select o.Value<string>("id");
            return from o in
                       Task.Run(() => table.ExecuteQueryAsync(TableName, $"select id from {TableName}", null))
                           .ConfigureAwait(false).GetAwaiter().GetResult()
                   select o.Value<string>("id");
        }
        /// <summary>
        /// Prefixes queryExtension with a select of the ID column, for example queryExtension
        /// "where Name = ?" becomes "SELECT ID FROM &lt;table&gt; where Name = ?", and maps each
        /// row to its id via IDHolder.
        /// </summary>
        public List<string> QueryIds(string queryExtension, params object[] args)
        {
            return Query<IDHolder>("SELECT ID FROM " + (TableName ?? typeof(TTable).Name) + " " + queryExtension, args)
              .Select(i => i.id).ToList();
        }
        public void Delete(SynchedBase<TObject, TTable, TChildrenEnum> item)
        {
            Delete(item, false);
        }
        /// <summary>
        /// WasDeleted is set before the delete runs, so any later call for the same item returns
        /// early even if this delete throws; such errors are logged rather than rethrown.
        /// skipRemoveFromCache lets a caller keep the instance cached.
        /// </summary>
        public void Delete(SynchedBase<TObject, TTable, TChildrenEnum> item, bool skipRemoveFromCache)
        {
            var table = SaveTable;
            if (table == null) return;
            if (item.WasDeleted) return;
            item.WasDeleted = true;
            try
            {
                if (Thread.CurrentThread.ManagedThreadId != 1)
                {
                    table?.DeleteAsync(item.ToTableType()).ConfigureAwait(false)
                      .GetAwaiter().GetResult();
                }
                else
                {
                    Task.Run(() => table?.DeleteAsync(item.ToTableType())).ConfigureAwait(false)
                      .GetAwaiter().GetResult();
                }

                if (!skipRemoveFromCache)
                    lock (_addToCacheLock)
                    {
                        _cache.Remove(item.Id);
                    }
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.Error, e);
            }

            (DatabaseManager.State as DataPulledOnlineState)?.Push(false);
        }

        public void DeleteAll()
        {
            // Loading through GetAll means every deleted instance is the cached one, so Delete can
            // evict it by id.
            var items = GetAll(); // Loads all into the cache.

            foreach (var item in items)
                try
                {
                    Delete(item);
                }
                catch
                {
                    // Doesn't matter
                }
        }
        #endregion

        #region Querying

        /// <summary>
        /// Typed query over TObject that swaps each row for the cached instance when one exists, so
        /// callers never hold two objects for the same id.
        /// </summary>
        public List<TObject> Query(string sql, params object[] parameterArray)
        {
            var res = Query<TObject>(sql, parameterArray);
            // Fixes references, query gets altered to List<TTable> not List<TObject> sometimes
            for (var i = 0; i < res.Count; i++)
                res[i] = AddToCache(res[i].Id, res[i]);
            return res;
        }

        /// <summary>
        /// Runs raw SQL after rewriting each '?' into a named parameter and maps rows to R. Returns
        /// an empty list if the store is unavailable and null for null sql. An
        /// InvalidOperationException is logged and the query is tried once more; if both attempts
        /// fail the result is null.
        /// </summary>
        public List<R> Query<R>(string sql, params object[] parameterArray)
        {
            var database = Db;
            if (database == null) return new List<R>();
            if (sql == null) return null;
            var retries = 2;

            while (retries-- > 0)
                try
                {
                    // Placeholders are replaced left to right: "a = ? and b = ?" with arguments
                    // (5, "x") becomes "a = @p0 and b = @p1" with @p0 = 5 and @p1 = "x". There
                    // must be at least as many arguments as '?' marks, or the array index throws.
                    var queryIndex = sql.IndexOf('?');
                    var counter = 0;
                    var parameters = new Dictionary<string, object>();
                    while (queryIndex > -1)
                    {
                        var parameterName = "@p" + counter;
                        sql = sql.Remove(queryIndex, 1);
                        sql = sql.Insert(queryIndex, parameterName);
                        parameters[parameterName] = parameterArray[counter];
                        counter++;

                        queryIndex = sql.IndexOf('?');
                    }
                    IList<JObject> result = null;
                    if (Thread.CurrentThread.ManagedThreadId != 1)
                    {
                        result = database.ExecuteQueryAsync(TableName ?? typeof(TObject).Name, sql, parameters)
                          .ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                    else
                    {
                        result = Task.Run(() => database.ExecuteQueryAsync(TableName ?? typeof(TObject).Name, sql, parameters)).ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                    var list = new List<R>();
                    foreach (var item in result)
                    {
                        list.Add(item.ToObject<R>(SynchedBaseStatics.JsonSerializer));
                    }
                    return list;
                }
                catch (InvalidOperationException _e)
                {
                    Logger.Log(_e);
                }

            return null;
        }

        /// <summary>
        /// queryExtension is the text after "where"; its '?' marks bind to parameters in order
        /// through Query.
        /// </summary>
        public List<TObject> Where(string queryExtension, params object[] parameters)
        {
            return Query("select * from " + TableName + " where " + queryExtension, parameters);
        }

        /// <summary>
        /// Runs the predicate through the sync table's LINQ provider and resolves results against
        /// the cache. Any exception is logged and retried once; null is returned if the table is
        /// unavailable or both attempts fail.
        /// </summary>
        public List<TObject> Where(Expression<Func<TObject, bool>> predicate)
        {
            var table = Table;
            if (table == null) return null;

            var retries = 2;

            while (retries-- > 0)
                try
                {
                    List<TObject> result;
                    if (Thread.CurrentThread.ManagedThreadId != 1)
                    {
                        result = table.Where(predicate).ToEnumerableAsync().ConfigureAwait(false).GetAwaiter().GetResult()
                          .ToList();
                    }
                    else
                    {
                        // On thread 1 the query runs inside a separate task so the blocking wait
                        // happens off thread 1, as in the other thread-1 branches.
                        result = Task.Factory
                          .StartNew(() => table.Where(predicate).ToEnumerableAsync().ConfigureAwait(false).GetAwaiter().GetResult(), TaskCreationOptions.PreferFairness)
                          .ConfigureAwait(false).GetAwaiter().GetResult().ToList();
                    }
                    for (var i = 0; i < result.Count; i++)
                        result[i] = AddToCache(result[i].Id, result[i]);
                    return result;
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }

            return null;
        }

        /// <summary>
        /// Appends "limit 1" so at most one row is read.
        /// </summary>
        public TObject FirstOrDefault()
        {
            return Query("select * from " + TableName + " limit 1").FirstOrDefault();
        }

        /// <summary>
        /// query is a where-clause body; "limit 1" is appended after it, so it must not already end
        /// in its own limit.
        /// </summary>
        public TObject FirstOrDefault(string query, params object[] parameters)
        {
            return Where(query + " limit 1", parameters).FirstOrDefault();
        }

        /// <summary>
        /// Checks cached instances first, using the compiled predicate, and only queries the table
        /// when no cached item matches. A database hit is added to the cache, and the shared
        /// instance is returned.
        /// </summary>
        public TObject FirstOrDefault(Expression<Func<TObject, bool>> predicate)
        {
            var retries = 2;

            while (retries-- > 0)
                try
                {
                    var res = _cache.Values.FirstOrDefault(predicate.Compile());
                    if (res != null)
                        return res;
                    var table = Table;
                    if (table == null) return default;
                    List<TObject> result;
                    if (Thread.CurrentThread.ManagedThreadId != 1)
                    {
                        result = table.Where(predicate)
                          .Take(1)
                          .ToEnumerableAsync().ConfigureAwait(false).GetAwaiter().GetResult().ToList();
                    }
                    else
                    {
                        result = Task.Run(() => table.Where(predicate)
                          .Take(1)
                          .ToEnumerableAsync()).ConfigureAwait(false).GetAwaiter().GetResult().ToList();
                    }
                    for (var i = 0; i < result.Count; i++)
                        result[i] = AddToCache(result[i].Id, result[i]);
                    return result.FirstOrDefault();
                }
                catch (InvalidOperationException e)
                {
                    Logger.Log(e);
                }

            return default;
        }

        /// <summary>
        /// Returns the first column of the first row converted to R, or default when the store is
        /// unavailable, sql is null or no rows come back. Placeholders follow the same '?'
        /// rewriting as Query.
        /// </summary>
        public R ExecuteScalar<R>(string sql, params object[] parameterArray)
        {
            var database = Db;
            if (database == null) return default;
            if (sql == null) return default;
            var queryIndex = sql.IndexOf('?');
            var counter = 0;
            var parameters = new Dictionary<string, object>();
            while (queryIndex > -1)
            {
                var parameterName = "@p" + counter;
                sql = sql.Remove(queryIndex, 1);
                sql = sql.Insert(queryIndex, parameterName);
                parameters[parameterName] = parameterArray[counter];
                counter++;

                queryIndex = sql.IndexOf('?');
            }
            IList<JObject> result = null;
            if (Thread.CurrentThread.ManagedThreadId != 1)
            {
                result = database.ExecuteQueryAsync(TableName ?? typeof(TObject).Name, sql, parameters)
                  .ConfigureAwait(false).GetAwaiter().GetResult();
            }
            else
            {
                result = Task.Run(() => database.ExecuteQueryAsync(TableName ?? typeof(TObject).Name, sql, parameters)).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            var first = result.FirstOrDefault();
            if (first == null) return default;
            // Takes the first property of the first row whatever its name, so the column order of
            // the select decides the result.
            return first.Values<JProperty>().ElementAt(0).Value.Value<R>();
        }
        #endregion

        #region Pulling

        /// <summary>
        /// Resolved on each access from the current DatabaseManager state, so the table follows
        /// state changes.
        /// </summary>
        public IMobileServiceSyncTable<TObject> Table => DatabaseManager.State.GetSyncTable<TObject>();

        /// <summary>
        /// Writes go through the TTable-typed sync table while reads use TObject, which lets a
        /// derived object type save into its base table.
        /// </summary>
        private IMobileServiceSyncTable<TTable> SaveTable => DatabaseManager.State.GetSyncTable<TTable>();

        private MobileServiceSQLiteStore Db => DatabaseManager.State.GetSQLiteStore();

        /// <summary>
        /// The name of the table that objects are saved to
        /// Have to use this sometimes when using objects that pull from multiple tables
        /// Example: LateEvent object pulls from EventDB
        /// </summary>
        public string TableName
        {
            // Falls back to the TTable type name when no name has been set.
            get => _tableName ?? typeof(TTable).Name;
            set => _tableName = value;
        }

        /// <summary>
        /// Static, so one value is shared by every instance with the same three type arguments;
        /// setting TableName on one instance changes it for all of them.
        /// </summary>
        protected static string _tableName;

        /// <summary>
        /// Pulls the table from the server and then refreshes every cached instance, logging
        /// failures per item. On failure the table name is added to failedTables. When the server
        /// answers Unauthorized, the stored access token is marked expired and a login is
        /// requested. Progress is reported whether the pull succeeded or failed, but not when
        /// cancellation was requested at entry.
        /// </summary>
        public async Task PullAsync(CancellationToken cancellationToken, List<string> failedTables = null)
        {
            if (cancellationToken.IsCancellationRequested)
                return;

            try
            {
                await Table.PullAsync(TableName ?? typeof(TTable).Name + DatabaseManager.Client.CurrentUser.UserId,
                                  Table.CreateQuery(), false, cancellationToken);

                // Refresh from cache so that current items with a pending sync will be sent through again
                Dictionary<string, TObject> cache;
                // The cache is copied under the lock so the refresh loop iterates a snapshot while
                // other threads keep adding or removing entries.
                lock (_addToCacheLock)
                    cache = new Dictionary<string, TObject>(_cache); // Create new Dictionary<> because it can be changed while iterating.

                await Task.Run(async () =>
                {
                    foreach (var pair in cache)
                    {
                        try
                        {
                            await Table.RefreshAsync(pair.Value);
                        }
                        catch (Exception e)
                        {
                            Logger.Log($"Refreshing instance {pair.Key} of table {TableName ?? typeof(TTable).Name} failed with exception: {e}");
                        }
                    }
                });
            }
            catch (Exception e)
            {
                if (e is MobileServicePushFailedException pEx)
                {
                    var error = new DatabaseManager.ErrorReport
                    {
                        Username = Api.MedApi.Username,
                        Title = "Pull Error",
                        Content = JToken.FromObject(pEx.PushResult)
                    };
                }
                else if (e is MobileServiceInvalidOperationException inval && inval.Response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Without this step an expired token would keep failing every pull; marking it
                    // expired and calling LoginIfNeeded sends the user back to login.
                    var token = Container.Resolve<Api.ICurrentApiUser>().UserAccessToken;

                    if (token != null)
                        token.Expired();

                    //If the token has expired, we'll ask them to login, otherwise they get stuck.
                    DatabaseConnectionController.LoginIfNeeded();
                }

                failedTables?.Add(TableName ?? typeof(TTable).Name);
            }

            // Increments the shared table counter once per pull attempt and passes it with the
            // total to every sync listener.
            DatabaseManager.SyncingUpdateListeners.NotifiyListeners((l) => l.SyncProgressUpdated(++DatabaseManager.CurrentTableSync, DatabaseManager.TotalTables));

        }

        #endregion

        #region Saving

        private TObject TryGetCached(string id)
        {
            lock (_addToCacheLock)
                return _cache.TryGetValue(id, out var item) ? item : null;
        }

        /// <summary>
        /// First instance wins: if the id is already cached, the existing object is returned and
        /// item is discarded, so callers must use the returned value. A null item returns null and
        /// leaves the cache unchanged.
        /// </summary>
        private TObject AddToCache(string ID, TObject item)
        {
            if (item == null)
                return null;

            lock (_addToCacheLock)
            {
                if (!_cache.ContainsKey(ID))
                {
                    _cache.Add(ID, item);
                    return item;
                }

                return _cache[ID];
            }
        }

        /// <summary>
        /// Blocks until the insert or update finishes and returns the item's id.
        /// </summary>
        public string Save(SynchedBase<TObject, TTable, TChildrenEnum> item)
        {
            return Save(item, false).GetAwaiter().GetResult();
        }
        public Task<string> SaveAsync(SynchedBase<TObject, TTable, TChildrenEnum> item)
        {
            return Save(item, true);
        }
        /// <summary>
        /// Assigns an id, then updates if the item was inserted before or inserts it otherwise.
        /// Inserted is set before the database call, so a second Save on the same object always
        /// updates. Only newly inserted items are added to the cache, because updated ones are
        /// assumed to be cached already.
        /// </summary>
        private async Task<string> Save(SynchedBase<TObject, TTable, TChildrenEnum> item, bool async)
        {
            var table = SaveTable;
            if (table == null) return null;
            item.SetId();
            Task databaseTask = null;
            var shouldAddToCache = false;
            if (item.Inserted)
            {
                if (Thread.CurrentThread.ManagedThreadId != 1)
                {
                    databaseTask = table.UpdateAsync(item.ToTableType());
                }
                else
                {
                    databaseTask = Task.Run(() => table.UpdateAsync(item.ToTableType()));
                }
            }
            else
            {
                item.Inserted = true;
                if (Thread.CurrentThread.ManagedThreadId != 1)
                {
                    databaseTask = table.InsertAsync(item.ToTableType());
                }
                else
                {
                    databaseTask = Task.Run(() => table.InsertAsync(item.ToTableType()));
                }
                shouldAddToCache = true;
            }
            // Both paths wait for the write before caching, so a failed insert throws before the
            // item reaches the cache.
            if (async)
            {
                await databaseTask.ConfigureAwait(false);
            }
            else
            {
                databaseTask.ConfigureAwait(false).GetAwaiter().GetResult();
            }

            if (shouldAddToCache)
                lock (_addToCacheLock)
                {
                    AddToCache(item.Id, item as TObject);
                }

            return item.Id;
        }
        #endregion
    }
}

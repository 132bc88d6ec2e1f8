using PCLCrypto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using SelmeTia.Models.UserDB;
using SelmeTia.State.Account;
using Newtonsoft.Json;
using SQLite;
using Microsoft.WindowsAzure.MobileServices.Sync;
using static SelmeTia.Services.DependencyInitializer;

namespace SelmeTia.Services
{
    /// <summary>
    /// Local-database access for one synced item type. TObject must derive from TTable, which must
    /// derive from SynchedBase over the same three types and have a parameterless constructor.
    /// TChildrenEnum is limited to value types that are comparable and formattable, which enums
    /// satisfy.
    /// </summary>
    public interface IDatabaseService<TObject, TTable, TChildrenEnum>
        where TObject : TTable
        where TTable : SynchedBase<TObject, TTable, TChildrenEnum>, new()
        where TChildrenEnum : struct, IComparable, IFormattable
    {
        string TableName { get; set; }

        /// <summary>
        /// Offline sync table of the Azure mobile client for the same item type.
        /// </summary>
        IMobileServiceSyncTable<TObject> Table { get; }

        int TotalCount { get; }

        /// <summary>
        /// Lookup by item id, with an async form below.
        /// </summary>
        TObject Get(string id);

        Task<TObject> GetAsync(string id);

        /// <summary>
        /// Get all items from local database
        /// </summary>
        /// <returns></returns>
        List<TObject> GetAll();

        /// <summary>
        /// Get all item ids from local database
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> GetAllIDs();

        /// <summary>
        /// Finds objects with given ids from local database
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        List<TObject> GetWithIds(params string[] ids);

        /// <summary>
        /// Deletes table and all items contained
        /// </summary>
        void DeleteAll();

        /// <summary>
        /// Clears the cache by replacing it with a new empty cache
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Save to local database
        /// </summary>
        /// <param name="item"></param>
        /// <returns>The current hash of the item is returned</returns>
        string Save(SynchedBase<TObject, TTable, TChildrenEnum> item);

        /// <summary>
        /// Save to local database
        /// </summary>
        /// <param name="item"></param>
        /// <returns>The current hash of the item is returned</returns>
        Task<string> SaveAsync(SynchedBase<TObject, TTable, TChildrenEnum> item);

        /// <summary>
        /// Delete from local database
        /// </summary>
        /// <param name="item"></param>
        void Delete(SynchedBase<TObject, TTable, TChildrenEnum> item);

        void Delete(SynchedBase<TObject, TTable, TChildrenEnum> item, bool skipFromCache);

        /// <summary>
        /// Query and return list of objects
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameterArray"></param>
        /// <returns></returns>
        List<TObject> Query(string sql, params object[] parameterArray);

        /// <summary>
        /// Query and return list of TObject subtypes.
        /// The result will be converted to the returned type
        /// </summary>
        /// <typeparam name="R"></typeparam>
        /// <param name="sql"></param>
        /// <param name="parameterArray"></param>
        /// <returns></returns>
        List<R> Query<R>(string sql, params object[] parameterArray);

        /// <summary>
        /// Returns only items with the given IDs from local database
        /// </summary>
        /// <param name="queryExtension"></param>
        /// <returns></returns>
        List<string> QueryIds(string queryExtension, params object[] args);

        /// <summary>
        /// Returns only items from local database where the given SQL query applies
        /// </summary>
        /// <param name="queryExtension"></param>
        /// <returns></returns>
        List<TObject> Where(string queryExtension, params object[] parameters);

        /// <summary>
        /// Expression form of Where. The string form takes a partial SQL clause instead.
        /// </summary>
        List<TObject> Where(Expression<Func<TObject, bool>> predicate);

        /// <summary>
        /// Find first object in database, or return null if there isn't any.
        /// Loads related items as well (itemtable.FirstOrDefault().someField)
        /// </summary>
        /// <returns></returns>
        TObject FirstOrDefault();

        /// <summary>
        /// query is the part of the statement after the table selection, such as "ElementCount &gt;
        /// 1 order by Date" as ScheduleService passes it, with parameters passed along.
        /// </summary>
        TObject FirstOrDefault(string query, params object[] parameters);

        /// <summary>
        /// Searches local database for the first object that matches the given predicate.
        /// Can have issues with deserializing data due to an error in Sqlite.net-extensions. For deserialization issues use the 
        /// FirstOrDefault(string query, params object[] parameters) method with partial input sql 
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        TObject FirstOrDefault(Expression<Func<TObject, bool>> predicate);

        /// <summary>
        /// Execute scalar (returns specific column value of first object found) sql query
        /// </summary>
        /// <typeparam name="R"></typeparam>
        /// <param name="sql"></param>
        /// <param name="parameterArray"></param>
        /// <returns></returns>
        R ExecuteScalar<R>(string sql, params object[] parameterArray);

        /// <summary>
        /// Syncronise local database with backend
        /// </summary>
        /// <returns></returns>
        Task PullAsync(CancellationToken cancellationToken, List<string> failedTables = null);
    }
}
